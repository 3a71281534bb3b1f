/*
 * Lets the user switch one extraction rule on with a title check box and tick any number of string
 * items in a filterable multi-select combo, returning the ticked keys as the rule's values. Items
 * come from the rule's manual selections in the constructor or through SelectionItems. LoadItem
 * passes them through HLCCommonFunctions.ConvertListBlankToBlankMark before they become the
 * combo's source, and SetValue and GetResult use the same helper so stored values and combo keys
 * meet in one form. m_lastLoadedItemDic keeps the last loaded set so that Clear can rebuild the
 * default selection. Programmatic selection changes are kept from raising RuleChanged either by
 * m_ignoreChanging or, in LoadItem, by detaching the handlers, and the context-menu handlers raise
 * RuleChanged once after their change is complete.
 */
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using AboutWpfControl.Workers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionFilteredMultiCombo.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCExtractionFilteredMultiCombo : UserControl, IHLCExtractionControl
    {
        public event EventHandler RuleChanged;
        /// <summary>
        /// While true, OnRuleChanged returns early. SetValue, Clear and the menu handlers set it
        /// for the span of their updates and reset it on each exit path, including early returns
        /// and catch blocks.
        /// </summary>
        private bool m_ignoreChanging;
        private HLCExtractionRule m_rule;
        public HLCExtractionRule Rule
        {
            get
            {
                return m_rule;
            }
        }
        /// <summary>
        /// Item dictionary built by the most recent LoadItem call that received a non-null list;
        /// null until then. Clear copies it to restore an all-selected default.
        /// </summary>
        private Dictionary<string, Object> m_lastLoadedItemDic;

        /// <summary>
        /// A null rule is rejected with an exception. Manual selection texts are loaded as the
        /// initial items before the combo's view model receives the rule's FilterRule.
        /// </summary>
        public HLCExtractionFilteredMultiCombo(HLCExtractionRule rule)
        {
            InitializeComponent();
            if (rule == null)
            {
                throw new Exception("抽出ルールが不正です。");
            }
            checkTitle.Content = rule.Title;
            m_rule = rule;

            // 登録されているユーザー作成項目を登録しておく
            if (rule.ManualSelections != null && rule.ManualSelections.Count > 0)
            {
                List<string> values = new List<string>();
                foreach (ManualSelection manualSelection in rule.ManualSelections)
                {
                    values.Add(manualSelection.Text);
                }
                LoadItem(values);
            }
            multiCombo.ViewModel.FilterRule = rule.FilterRule;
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

        /// <summary>
        /// Write-only: replaces the item list through LoadItem, and any exception raised while
        /// loading is swallowed.
        /// </summary>
        public List<string> SelectionItems
        {
            set
            {
                try
                {
                    LoadItem(value);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Both handlers are detached first so that replacing ItemsSource and SelectedItems here
        /// does not raise RuleChanged. They are reattached in finally, even when value is null and
        /// the method returns early. Removing each handler before adding it keeps repeated loads
        /// from stacking extra copies of the handlers.
        /// </summary>
        private void LoadItem(List<string> value)
        {
            checkTitle.Click -= checkTitle_Click;
            multiCombo.ItemSelectionChanged -= multiCombo_ItemSelectionChanged;
            try
            {
                if (value == null)
                {
                    return;
                }
                var allData = HLCCommonFunctions.ConvertListBlankToBlankMark(value, false);
                Dictionary<string, Object> datas = new Dictionary<string, Object>();
                foreach (var item in allData)
                {
                    // Key and value are the same string. A repeated key after conversion is kept
                    // once.
                    datas[item] = item;
                }
                m_lastLoadedItemDic = datas;
                multiCombo.ItemsSource = datas;
                // A reload resets the selection only while the rule is switched off: to every item
                // when IsAllSelect is set, otherwise to none. A checked rule keeps its current
                // selection. Each reset passes a new copy of datas, not the cached dictionary
                // itself.
                if (checkTitle.IsChecked == false)
                {
                    if (m_rule.IsAllSelect)
                    {
                        multiCombo.SelectedItems = new Dictionary<string, object>(datas);
                    }
                    else
                    {
                        multiCombo.SelectedItems = new Dictionary<string, object>();
                    }
                }
            }
            finally
            {
                multiCombo.ItemSelectionChanged += multiCombo_ItemSelectionChanged;
                checkTitle.Click += checkTitle_Click;
            }

        }
        private void multiCombo_ItemSelectionChanged(object sender, EventArgs e)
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
                if (checkTitle.IsChecked == false)
                {
                    Clear();
                }
                else
                {
                    // Checking the title while nothing is ticked returns without raising
                    // RuleChanged. Unchecking always clears the control and then raises it.
                    if (multiCombo.SelectedItems == null || multiCombo.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                }
                OnRuleChanged();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns null when the title is unchecked. When it is checked, the result always names
        /// the rule but leaves Values unset if no items are loaded or none are ticked.
        /// </summary>
        public HLCExtractionRuleResult GetResult()
        {
            if (checkTitle.IsChecked == false)
            {
                return null;
            }
            HLCExtractionRuleResult result = new HLCExtractionRuleResult();
            result.Rule = this.Rule;
            if (multiCombo.ItemsSource == null)
            {
                return result;
            }
            if (multiCombo.SelectedItems == null || multiCombo.SelectedItems.Count <= 0)
            {
                return result;
            }
            // IsSelectedAllValue is set only for rules without manual selections whose operand is
            // OR. It compares counts only: 5 items with 5 selected gives true, 4 of 5 gives
            // false.
            if (Rule.ManualSelections == null || Rule.ManualSelections.Count <= 0)
            {
                if (Rule.Operand == ManualSelection.OperandType.OR)
                {
                    result.IsSelectedAllValue = multiCombo.ItemsSource.Count == multiCombo.SelectedItems.Count;
                }
            }
            // Ticked keys go back through the same helper used in LoadItem, with its second
            // argument true instead of false.
            var ret = HLCCommonFunctions.ConvertListBlankToBlankMark(multiCombo.SelectedItems.Keys.ToList(), true);
            result.Values = ret;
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
                // Values are converted the same way LoadItem converts its items, so they compare
                // with the combo's keys in the same form. When no items have been loaded, nothing
                // is selected and the title stays unchecked.
                var allvalues = HLCCommonFunctions.ConvertListBlankToBlankMark(values, false);
                m_ignoreChanging = true;
                if (multiCombo.ItemsSource != null)
                {
                    Dictionary<string, Object> values2 = new Dictionary<string, Object>();
                    foreach (var item in allvalues)
                    {
                        // Unlike the indexer in LoadItem, Add throws on a key that repeats after
                        // conversion. The catch then logs the exception, and the selection and
                        // title are left unchanged.
                        values2.Add(item, item);
                    }
                    multiCombo.SelectedItems = values2;
                    multiCombo.ViewModel.UpdateSelectedNodeText();
                    checkTitle.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("値の登録に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                     string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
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
                // NaN widths return both this control and the combo to WPF automatic sizing.
                this.Width = double.NaN;
                multiCombo.Width = double.NaN;
                m_ignoreChanging = true;
                checkTitle.IsChecked = false;
                // The default selection mirrors an unchecked reload in LoadItem. It is empty if no
                // items were ever loaded; otherwise it is all cached items when IsAllSelect is set
                // and none when it is not.
                if (m_lastLoadedItemDic == null)
                {
                    multiCombo.SelectedItems = new Dictionary<string, Object>();
                }
                else
                {
                    if (m_rule.IsAllSelect)
                    {
                        multiCombo.SelectedItems = new Dictionary<string, Object>(m_lastLoadedItemDic);
                    }
                    else
                    {
                        multiCombo.SelectedItems = new Dictionary<string, Object>();
                    }
                }
                // The text filter is emptied, and the selected-node text is refreshed only after
                // the selection it describes has been replaced.
                multiCombo.ViewModel.Filter = string.Empty;
                multiCombo.ViewModel.UpdateSelectedNodeText();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                     string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }
        private void menuCheckAllOn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_ignoreChanging = true;
                // The flag suppresses any selection-change notification from the combo while the
                // selection is replaced. It is cleared before OnRuleChanged so that the single
                // notification at the end goes out. Each menu handler below follows the same
                // pattern.
                multiCombo.SelectedItems = multiCombo.ItemsSource;
                multiCombo.ViewModel.UpdateSelectedNodeText();
                m_ignoreChanging = false;
                OnRuleChanged();
            }
            catch (Exception ex)
            {
                // On failure the flag is reset before logging and showing the message, so later
                // changes still raise RuleChanged.
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                     string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void menuCheckAllOff_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_ignoreChanging = true;
                multiCombo.SelectedItems = new Dictionary<string, object>();
                multiCombo.ViewModel.UpdateSelectedNodeText();
                m_ignoreChanging = false;
                OnRuleChanged();
            }
            catch (Exception ex)
            {
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                    string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void menuCheckReverse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_ignoreChanging = true;
                // With no items there is nothing to invert, so the flag is reset and no
                // RuleChanged is raised.
                if (multiCombo.ItemsSource == null)
                {
                    m_ignoreChanging = false;
                    return;
                }
                Dictionary<string, Object> values = new Dictionary<string, Object>();
                // When nothing is ticked, or SelectedItems is null, every item becomes ticked;
                // otherwise each item that is not currently ticked does. For items A, B and C with
                // B ticked, the new selection is A and C. Testing isNone first avoids calling
                // ContainsKey on a null selection.
                bool isNone = (multiCombo.SelectedItems == null || multiCombo.SelectedItems.Count <= 0);
                foreach (var item in multiCombo.ItemsSource)
                {
                    if (isNone)
                    {
                        values.Add(item.Key, item.Value);
                    }
                    else
                    {
                        if (!multiCombo.SelectedItems.ContainsKey(item.Key))
                        {
                            values.Add(item.Key, item.Value);
                        }
                    }
                }
                multiCombo.SelectedItems = values;
                multiCombo.ViewModel.UpdateSelectedNodeText();
                m_ignoreChanging = false;
                OnRuleChanged();
            }
            catch (Exception ex)
            {
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                    string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void menuFilteredCheckAllOn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_ignoreChanging = true;
                // The combo decides which nodes count as filtered. This handler only brackets the
                // call with the flag and raises RuleChanged afterwards, and the two handlers that
                // follow do the same.
                multiCombo.CheckAllFilteredNodes();
                multiCombo.ViewModel.UpdateSelectedNodeText();
                m_ignoreChanging = false;
                OnRuleChanged();
            }
            catch (Exception ex)
            {
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                    string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void menuFilteredCheckAllOff_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_ignoreChanging = true;
                multiCombo.UncheckAllFilteredNodes();
                multiCombo.ViewModel.UpdateSelectedNodeText();
                m_ignoreChanging = false;
                OnRuleChanged();
            }
            catch (Exception ex)
            {
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                    string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void menuFilteredCheckReverse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_ignoreChanging = true;
                multiCombo.ReverseAllFilteredNodes();
                multiCombo.ViewModel.UpdateSelectedNodeText();
                m_ignoreChanging = false;
                OnRuleChanged();
            }
            catch (Exception ex)
            {
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex,
                     string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
