/*
 * Lets the user switch one extraction rule on with a title check box and choose one of two radio
 * buttons, and reports the choice as a result whose Value is "1" or "0". User clicks on the check
 * box or either radio raise RuleChanged through OnRuleChanged. SetValue and Clear hold the
 * m_ignoreChanging flag around their own updates, so OnRuleChanged stays silent until they finish.
 * GetResult returns null while the title box is unchecked, which is how an unused rule shows up to
 * callers.
 */
using AboutUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionBinaryRadio.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCExtractionBinaryRadio : UserControl, IHLCExtractionControl
    {
        public event EventHandler RuleChanged;
        /// <summary>
        /// Set only inside SetValue and Clear, and reset in their finally blocks, so it does not
        /// stay true after an exception.
        /// </summary>
        private bool m_ignoreChanging;
        private void OnRuleChanged()
        {
            if (m_ignoreChanging)
            {
                return;
            }
            if (this.RuleChanged != null)
            {
                this.RuleChanged(this, new EventArgs());
            }
        }
        private HLCExtractionRule m_rule;
        public HLCExtractionRule Rule
        {
            get
            {
                return m_rule;
            }
        }

        /// <summary>
        /// The rule must not be null, because its Title is read before it is stored. Click handlers
        /// are attached only after InitializeComponent has created the controls.
        /// </summary>
        public HLCExtractionBinaryRadio(HLCExtractionRule rule)
        {
            InitializeComponent();
            checkTitle.Content = rule.Title;
            m_rule = rule;
            SetEventHandler();
        }
        public string Title
        {
            get
            {
                return checkTitle.Content as string;
            }
            set
            {
                checkTitle.Content = value;
            }
        }
        /// <summary>
        /// イベントハンドラの登録
        /// </summary>
        private void SetEventHandler()
        {
            checkTitle.Click += checkTitle_Click;
            radioExist.Click += radioExist_Click;
            radioNoExist.Click += radioNoExist_Click;
        }

        private void radioNoExist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OnRuleChanged();
            }
            catch
            {
            }
        }

        private void radioExist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OnRuleChanged();
            }
            catch
            {
            }
        }

        private void checkTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecking resets the control through Clear, whose finally has already cleared
                // m_ignoreChanging, so the RuleChanged raised next is not suppressed. Exceptions
                // from either step are swallowed.
                if (checkTitle.IsChecked == false)
                {
                    Clear();
                }
                OnRuleChanged();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only an explicit false counts as off, so a null check state is read as on. Any state
        /// other than radioExist being checked, including neither radio checked, yields "0".
        /// </summary>
        public HLCExtractionRuleResult GetResult()
        {
            if (checkTitle.IsChecked == false)
            {
                return null;
            }
            HLCExtractionRuleResult result = new HLCExtractionRuleResult();
            string val = "0";
            if (radioExist.IsChecked == true)
            {
                val = "1";
            }
            result.Value = val;
            result.Rule = this.Rule;
            return result;
        }
        public void SetValue(List<string> values)
        {
            try
            {
                if (values == null || values.Count <= 0)
                {
                    return;
                }
                m_ignoreChanging = true;
                checkTitle.IsChecked = true;
                // Only the first value is used: "1" selects radioExist, and any other string, such
                // as "0" or an empty string, selects radioNoExist. The title box is checked for
                // any non-empty list.
                string val = values[0] as string;
                if (val == "1")
                {
                    radioExist.IsChecked = true;
                }
                else
                {
                    radioNoExist.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("値の登録に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, Rule.TargetField), ex,
                     string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }
        public void Clear()
        {
            try
            {
                m_ignoreChanging = true;
                checkTitle.IsChecked = false;
                // After a reset the radio pair goes back to radioExist, so re-checking the title
                // without touching the radios gives a result of "1".
                radioExist.IsChecked = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, Rule.TargetField), ex,
                      string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }
    }
}
