/*
 * A WPF control for one extraction condition: a check box showing the rule's title beside a combo
 * box of choices. The constructor requires a rule and, when the rule has manual selections, fills
 * the combo with their display texts; otherwise the caller fills it through SelectionItems. User
 * actions raise RuleChanged: picking an item ticks the box, and unticking clears the choice.
 * Changes made from code (SelectionItems, SetValue, Clear) run under m_ignoreChanging, so they
 * raise nothing. GetResult turns the ticked choice back into an HLCExtractionRuleResult tied to
 * the same rule.
 */
using AboutWpfControl.Workers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionCombo.xaml の相互作用ロジック: 選択肢からひとつを選ぶ抽出条件
    /// (HLCExtractionText と同じ作りで、入力欄がコンボボックス)
    /// </summary>
    public partial class HLCExtractionCombo : UserControl, IHLCExtractionControl
    {
        /// <summary>
        /// While true, OnRuleChanged raises nothing, so values set from code do not fire
        /// RuleChanged.
        /// </summary>
        bool m_ignoreChanging = false;
        public event EventHandler RuleChanged;
        HLCExtractionRule m_rule;

        void OnRuleChanged()
        {
            // Checked first, so a change made while SelectionItems, SetValue or Clear holds the
            // flag is dropped, not queued.
            if (m_ignoreChanging)
                return;

            if (RuleChanged != null)
            {
                RuleChanged(this, EventArgs.Empty);
            }
        }

        public HLCExtractionRule Rule
        {
            get { return m_rule; }
        }

        public HLCExtractionCombo(HLCExtractionRule rule)
        {
            InitializeComponent();

            // A null rule throws after InitializeComponent; Rule is never null afterwards, which
            // the logging in SetValue and Clear relies on when it reads Rule.TargetField.
            if (rule == null)
            {
                throw new Exception("抽出ルールが不正です。");
            }
            this.checkTitle.Content = rule.Title;
            m_rule = rule;

            // 手動の選択肢があればその表示名を選択肢にする。なければ SelectionItems で渡される。
            if (rule.ManualSelections != null && rule.ManualSelections.Count > 0)
            {
                // Display texts keep the order of ManualSelections, and duplicates are kept.
                var items = new List<string>();
                foreach (var ms in rule.ManualSelections)
                {
                    items.Add(ms.Text);
                }
                // Assigned through the property, so the blank-mark conversion and the change
                // suppression both apply.
                this.SelectionItems = items;
            }
        }

        public string Title
        {
            get { return this.checkTitle.Content as string; }
            set { this.checkTitle.Content = value; }
        }

        /// <summary>
        /// 選択肢 (空の値は空白マークで表示する)
        /// </summary>
        public List<string> SelectionItems
        {
            set
            {
                try
                {
                    // Replacing ItemsSource can change the selection and fire SelectionChanged;
                    // the flag keeps that from ticking the box or raising RuleChanged, and finally
                    // clears it even if the conversion throws.
                    m_ignoreChanging = true;
                    this.combo.ItemsSource = HLCCommonFunctions.ConvertListBlankToBlankMark(value, false);
                }
                finally
                {
                    m_ignoreChanging = false;
                }
            }
        }

        private void checkTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsChecked counts as ticked through ?? true. Unticking calls Clear, which
                // raises nothing, so the single RuleChanged below is the only notice; ticking with
                // nothing chosen raises nothing, since there is no condition yet.
                if ((this.checkTitle.IsChecked ?? true) == false)
                    Clear();
                else if (this.combo.SelectedItem == null)
                    return;

                OnRuleChanged();
            }
            catch
            {
            }
        }

        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skips changes made from code and selections that become null, such as the one
                // Clear makes.
                if (m_ignoreChanging || this.combo.SelectedItem == null)
                    return;
                // 選択したら条件を有効にする
                this.checkTitle.IsChecked = true;
                // Raised after the tick, so a handler that calls GetResult already sees the box
                // ticked.
                OnRuleChanged();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when the box is unchecked or nothing is selected.
        /// </summary>
        public HLCExtractionRuleResult GetResult()
        {
            if ((this.checkTitle.IsChecked ?? true) == false)
                return null;

            // An item that is not a string yields null here and so no result.
            var selected = this.combo.SelectedItem as string;
            if (selected == null)
                return null;

            HLCExtractionRuleResult result = new HLCExtractionRuleResult();
            // Uses ConvertStrBlankToBlankMark with true, the opposite flag to the one
            // SelectionItems and SetValue use.
            result.Value = HLCCommonFunctions.ConvertStrBlankToBlankMark(selected, true);
            result.Rule = this.Rule;
            return result;
        }

        /// <summary>
        /// Only the first entry is used; a null or empty list leaves the selection unchanged.
        /// </summary>
        public void SetValue(List<string> values)
        {
            try
            {
                // Returns before the flag is touched, so a null or empty list changes nothing.
                if (values == null || values.Count <= 0)
                    return;
                m_ignoreChanging = true;
                // The value is converted the same way the items were, so it can match a displayed
                // item; if it matches none, the combo has no selection and the next line unticks
                // the box.
                this.combo.SelectedItem = HLCCommonFunctions.ConvertStrBlankToBlankMark(values[0], false);
                this.checkTitle.IsChecked = this.combo.SelectedItem != null;
            }
            catch (Exception ex)
            {
                // The failure is logged with the title and target field and not rethrown.
                AboutUtil.LogWriter.WriteException(
                    String.Format("値の登録に失敗しました。 Title:{0} Field:{1} ", this.checkTitle.Content, Rule.TargetField),
                    ex,
                    String.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                                  System.Reflection.MethodInfo.GetCurrentMethod().Name));
            }
            finally
            {
                // Cleared in finally, so an exception does not leave RuleChanged silenced.
                m_ignoreChanging = false;
            }
        }

        public void Clear()
        {
            try
            {
                // Both steps run under the flag, so Clear raises nothing; checkTitle_Click raises
                // RuleChanged itself after calling it.
                m_ignoreChanging = true;
                this.checkTitle.IsChecked = false;
                this.combo.SelectedItem = null;
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(
                    String.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ", this.checkTitle.Content, Rule.TargetField),
                    ex,
                    String.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                                  System.Reflection.MethodInfo.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }
    }
}
