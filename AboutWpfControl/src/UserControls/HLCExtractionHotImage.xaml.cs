/*
 * Presents one expansion rule as a title check box with three radio buttons, and turns the choice
 * into a rule result. The constructor fixes the rule's target field. GetResult reads the radios
 * only while the check box is ticked. SetValue and Clear write the controls under a suppression
 * flag, so RuleChanged comes only from the click handlers.
 */
using AboutUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Collections.Generic;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// 重要度の展開ルールを表示するコントロールです
    /// </summary>
    public partial class HLCExtractionHotImage : UserControl, IHLCExtractionControl
    {
        /// <summary>
        /// While true, OnRuleChanged raises nothing. SetValue and Clear set it around their own
        /// writes and reset it in finally, so an exception cannot leave events muted.
        /// </summary>
        private bool m_ignoreChanging = false;
        private const string ALERT_PRIORITY_ORDER_COLUMN_NAME = "AlertPriorityOrderColumn";

        public event EventHandler RuleChanged;

        private HLCExtractionRule m_rule;
        /// <summary>
        /// 展開ルールを表すインスタンスを取得します
        /// </summary>
        public HLCExtractionRule Rule { get { return m_rule; } }

        public HLCExtractionHotImage(HLCExtractionRule rule)
        {
            InitializeComponent();
            // A null rule throws here, since its Title is read before anything else.
            this.checkTitle.Content = rule.Title;
            this.m_rule = rule;
            // The rule's target field is overwritten with the fixed column name whatever it held
            // before, so every rule passed to this control targets that column.
            this.m_rule.TargetField = ALERT_PRIORITY_ORDER_COLUMN_NAME;
        }

        /// <summary>
        /// タイトルを取得または設定します
        /// </summary>
        public string Title
        {
            get { return checkTitle.Content as string; }
            set
            {
                checkTitle.Content = value;
            }
        }

        /// <summary>
        /// 設定値を取得します
        /// </summary>
        /// <returns></returns>
        public HLCExtractionRuleResult GetResult()
        {
            // Only an explicit false yields null; a null IsChecked falls through and still builds
            // a result.
            if (checkTitle.IsChecked == false) return null;

            HLCExtractionRuleResult result = new HLCExtractionRuleResult();
            result.Value = GetRadioValue();
            result.Rule = Rule;

            return result;
        }

        /// <summary>
        /// ラジオボタンオジェクとから値を取得します
        /// </summary>
        /// <returns></returns>
        private string GetRadioValue()
        {
            // The first radio maps to the highest value: radio1 gives "3" and radio3 gives "1".
            // SetValue applies the same mapping in reverse.
            if (radio1.IsChecked == true) return "3";
            if (radio2.IsChecked == true) return "2";
            if (radio3.IsChecked == true) return "1";

            return "0"; // どれもチェックなし場合
        }

        // 値にかかわる操作(入力、選択処理)を行った場合
        private void OnRuleChanged()
        {
            if (m_ignoreChanging == true) return;
            if (RuleChanged != null) RuleChanged(this, EventArgs.Empty);
        }

        private void checkTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkTitle.IsChecked == false)
                {
                    // Clear mutes its own writes, so unchecking raises exactly one RuleChanged,
                    // from the next line.
                    Clear();
                }
                OnRuleChanged();
            }
            catch { }
        }

        private void radio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OnRuleChanged();
            }
            catch { }
        }

        /// <summary>
        /// 値を画面へ設定します
        /// </summary>
        /// <param name="values"></param>
        public void SetValue(List<string> values)
        {
            try
            {
                // Null or empty input leaves the controls unchanged and raises nothing.
                if (values == null || values.Count <= 0) return;

                this.m_ignoreChanging = true;

                // Only the first element is read; for example ["2", "3"] selects radio2. A value
                // other than "3", "2" or "1" selects no radio but still ticks the title.
                var item = values[0];
                if (item == "3")
                {
                    radio1.IsChecked = true;
                }
                else if (item == "2")
                {
                    radio2.IsChecked = true;
                }
                else if (item == "1")
                {
                    radio3.IsChecked = true;
                }
                // Ticking the title makes GetResult return a result afterwards. Because the flag
                // is set, this raises no RuleChanged.
                checkTitle.IsChecked = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(String.Format("値の登録に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, Rule.TargetField), ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }

        /// <summary>
        /// 値を初期化します
        /// </summary>
        public void Clear()
        {
            try
            {
                this.m_ignoreChanging = true;
                // Unticking the title means GetResult returns null until the box is ticked again
                // or SetValue runs.
                checkTitle.IsChecked = false;
                radio1.IsChecked = false;
                radio2.IsChecked = false;
                radio3.IsChecked = false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(String.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, Rule.TargetField), ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }
    }
}
