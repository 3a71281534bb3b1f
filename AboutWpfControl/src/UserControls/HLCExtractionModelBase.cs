/*
 * Base view model for one extraction rule, holding the check state and title and raising
 * RuleChanged whenever a property change is raised. Subclasses supply value handling through the
 * abstract overrides, and GetResult packages them into a result only while the rule is checked.
 * SetValue and Clear set m_ignoreChanging for their duration, so their property changes raise no
 * RuleChanged. Both methods log and swallow any exception.
 */
using AboutUtil;
using AboutWpfLibrary;
using System;
using System.Collections.Generic;

namespace AboutWpfControl.UserControls
{
    public abstract class HLCExtractionModelBase : ViewModelBase
    {
        /// <summary>
        /// While this is true, property changes still notify bindings but RuleChanged is not
        /// raised; SetValue and Clear reset it in finally.
        /// </summary>
        private bool m_ignoreChanging = false;

        private bool m_isChecked = false;

        private string m_title;

        protected abstract HLCExtractionRule UpdateRule(HLCExtractionRule rule);
        protected abstract HLCExtractionRuleResult GetResultOverride();
        protected abstract void SetValueOverride(List<string> values);
        protected abstract void ClearOverride();
        protected abstract bool IsMatched(string str);

        protected override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            OnRuleChanged();
        }

        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                // チェックをtrue⇒falseにする時だけ
                if (m_isChecked && (value == false))
                {
                    // Unchecking clears the subclass's entered values through ClearOverride.
                    ClearOverride();
                }

                m_isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                RaisePropertyChanged("Title");
            }
        }

        private void OnRuleChanged()
        {
            if (m_ignoreChanging) return;

            if (RuleChanged != null)
            {
                RuleChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler RuleChanged;

        public HLCExtractionRule Rule
        {
            get;
            private set;
        }

        public HLCExtractionRuleResult GetResult()
        {
            // An unchecked rule yields null rather than a result.
            if (IsChecked == false) return null;

            var result = GetResultOverride();
            // The lambda captures this, so later matching uses the model's values at the time of
            // each call, not at the time GetResult ran.
            result.FuncIsMatchedRule = str => this.IsMatched(str);
            // UpdateRule receives the shared Rule object itself, so any values it writes land in
            // that object before it is attached.
            result.Rule = UpdateRule(this.Rule);
            return result;
        }

        public void SetValue(List<String> values)
        {
            try
            {
                m_ignoreChanging = true;
                SetValueOverride(values);
                // Setting values also checks the rule.
                IsChecked = true;
                return;
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("値の登録に失敗しました。 Title:{0} Field:{1} ",
                    Rule.Title, Rule.TargetField),
                    ex,
                    string.Format("{0}.{1}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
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
                IsChecked = false;
                ClearOverride();
                return;
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ",
                    Rule.Title,
                    Rule.TargetField),
                    ex,
                    string.Format("{0}.{1}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }

        public HLCExtractionModelBase(HLCExtractionRule rule)
        {
            // Rule is set before Title. Title's setter raises a property change, which has no
            // RuleChanged subscribers yet at this point. The rule must be non-null because
            // rule.Title is read.
            Rule = rule;
            Title = rule.Title;
        }
    }
}
