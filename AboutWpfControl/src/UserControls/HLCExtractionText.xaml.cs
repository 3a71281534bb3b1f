/*
 * Shows one extraction rule as a check box titled with the rule's title next to a text box, and
 * turns the pair into an HLCExtractionRuleResult when asked. SetValue and Clear write to the
 * controls while m_ignoreChanging is set, so OnRuleChanged raises nothing during those calls. The
 * check box click handler raises RuleChanged after those writes are finished. GetResult yields
 * null unless the box is checked and text is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionText.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCExtractionText : UserControl, IHLCExtractionControl
    {
        /// <summary>
        /// Set while SetValue or Clear write to the controls and reset in their finally blocks.
        /// While it is true, OnRuleChanged drops the event.
        /// </summary>
        bool m_ignoreChanging = false;
        public event EventHandler RuleChanged;
        HLCExtractionRule m_rule;

        void OnRuleChanged()
        {
            if (m_ignoreChanging)
                return;

            if (RuleChanged != null)
            {
                RuleChanged(this, EventArgs.Empty);
            }
        }

        #region public プロパティ

        public HLCExtractionRule Rule
        {
            get { return m_rule; }
        }

        /// <summary>
        /// rule must be non-null, because its Title is read before the rule is stored.
        /// </summary>
        public HLCExtractionText(HLCExtractionRule rule)
        {
            InitializeComponent();

            this.checkTitle.Content = rule.Title;
            m_rule = rule;

        }
        public string Title
        {
            // Returns null when the check box content has been set to something other than a
            // string.
            get { return this.checkTitle.Content as string; }
            set { this.checkTitle.Content = value; }
        }

        #endregion

        private void checkTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsChecked (indeterminate) counts as checked. Unchecking clears the text
                // and raises RuleChanged. Checking with empty text raises nothing, because
                // GetResult would still give null. Any exception is swallowed.
                if ((this.checkTitle.IsChecked ?? true) == false)
                    Clear();
                else
                {
                    if (string.IsNullOrEmpty(this.textValue.Text))
                        return;
                }

                OnRuleChanged();
            }
            catch
            {
            }
        }

        public HLCExtractionRuleResult GetResult()
        {
            // Uses the same null-as-checked rule as the click handler. For example, checked with
            // text "abc" gives Value "abc" and this control's Rule, while unchecked or empty gives
            // null.
            if ((this.checkTitle.IsChecked ?? true) == false)
                return null;

            if (string.IsNullOrEmpty(this.textValue.Text))
                return null;

            HLCExtractionRuleResult result = new HLCExtractionRuleResult();
            result.Value = this.textValue.Text;
            result.Rule = this.Rule;
            return result;
        }

        public void SetValue(List<string> values)
        {
            try
            {
                if (values == null)
                    return;

                // Only the first entry is used, so {"a","b"} puts "a" in the box. The check box
                // state is left as it is.
                if (values.Count <= 0)
                    return;
                m_ignoreChanging = true;

                this.textValue.Text = values[0];
            }
            catch (Exception ex)
            {
                // The failure is logged with the title, the rule's TargetField and this method's
                // qualified name, and is not rethrown.
                AboutUtil.LogWriter.WriteException(
                    String.Format("値の登録に失敗しました。 Title:{0} Field:{1} ",
                                  this.checkTitle.Content, Rule.TargetField),
                    ex,
                    String.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                                  System.Reflection.MethodInfo.GetCurrentMethod().Name));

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
                // Setting IsChecked from code does not raise Click, so checkTitle_Click is not
                // re-entered from here.
                this.checkTitle.IsChecked = false;
                this.textValue.Text = String.Empty;

            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(
                    String.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ",
                                  this.checkTitle.Content, Rule.TargetField),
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
