/*
 * Lets the user pick extraction values for one rule from a multi-select drop-down, with a title
 * check that turns the rule on or off. The constructor stores the rule and, when the rule has
 * manual selections, loads their texts through LoadItem. LoadItem, Clear and the menu handlers
 * keep ItemsSource and SelectedItems as string-keyed dictionaries. GetResult turns the current
 * state into a rule result, and SetValue restores a saved one. User changes raise RuleChanged
 * through OnRuleChanged, and the m_ignoreChanging flag silences it while code changes the state
 * itself.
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

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionMultiCombo.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCExtractionMultiCombo : UserControl, IHLCExtractionControl
    {
        /// <summary>
        /// While true, OnRuleChanged drops the event. SetValue, Clear and the three menu handlers
        /// set it around their own changes, so each raises at most one RuleChanged afterwards.
        /// </summary>
        private bool m_ignoreChanging = false;
        private HLCExtractionRule m_rule = null;
        /// <summary>
        /// Holds the items from the last LoadItem call so Clear can restore the default selection
        /// without the caller passing the list again.
        /// </summary>
        private Dictionary<string, object> m_lastLoadedItemDic = null; // 前回ロード項目

        #region "イベント"

        /// <summary>
        /// ルール変更時
        /// </summary>
        public event global::System.EventHandler RuleChanged;

        #endregion

        #region "プロパティ"

        /// <summary>
        /// 対象ルール
        /// </summary>
        public HLCExtractionRule Rule
        {
            get { return m_rule; }
        }

        #endregion

        #region "コンストラクタ"

        /// <summary>
        /// Throws when the rule is null; every later method reads m_rule without checking it.
        /// </summary>
        public HLCExtractionMultiCombo(HLCExtractionRule rule)
        {
            // 初期化
            InitializeComponent();

            if (rule == null)
            {
                throw new global::System.Exception("抽出ルールが不正です。");
            }
            checkTitle.Content = rule.Title;
            m_rule = rule;

            // 選択肢の作成
            if (rule.ManualSelections != null && rule.ManualSelections.Count > 0)
            {
                // Only the Text of each manual selection becomes an item, so two selections with
                // the same text end up as one entry in LoadItem.
                var lsSelectItem = new List<string>();
                foreach (var ms in rule.ManualSelections)
                {
                    lsSelectItem.Add(ms.Text);
                }
                LoadItem(lsSelectItem);
            }
        }

        #endregion

        #region "VIEW用プロパティ"

        /// <summary>
        /// 抽出項目名
        /// </summary>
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

        #endregion

        #region "プライベート関数"

        /// <summary>
        /// ルール変更時
        /// </summary>
        private void OnRuleChanged()
        {
            if (m_ignoreChanging)
            {
                return;
            }
            if (null != RuleChanged)
            {
                RuleChanged(this, System.EventArgs.Empty);
            }
        }

        #endregion

        #region "パブリックメソッド"

        /// <summary>
        /// 選択肢
        /// </summary>
        public List<string> SelectionItems
        {
            set
            {
                try
                {
                    // Any exception from LoadItem is swallowed.
                    LoadItem(value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 選択肢読み込み
        /// </summary>
        /// <param name="value"></param>
        private void LoadItem(List<string> value)
        {
            // Both handlers are detached while the source and selection are replaced, so reloading
            // never raises RuleChanged. They are attached again in the reverse order at the end.
            checkTitle.Click -= checkTitle_Click;
            multiCombo.ItemSelectionChanged -= multiCombo_ItemSelectionChanged;

            // Keys are the converted strings (flag false) and are turned back with flag true in
            // GetResult. Keying by them means a duplicate keeps a single entry.
            var mayItems = HLCCommonFunctions.ConvertListBlankToBlankMark(value, false);
            var dic = new Dictionary<string, object>();
            if (mayItems != null)
            {
                foreach (string s in mayItems)
                {
                    // A repeated key in the converted list is kept once.
                    dic[s] = s;
                }
            }
            m_lastLoadedItemDic = dic;
            multiCombo.ItemsSource = dic;

            // Only an unchecked title resets the selection, so reloading a rule the user has
            // switched on keeps their choice. A null IsChecked also keeps it, because only false
            // matches.
            if (checkTitle.IsChecked == false)
            {
                if (m_rule.IsAllSelect)
                {
                    // 全てのチェック状態に戻す
                    multiCombo.SelectedItems = new Dictionary<string, object>(dic);
                }
                else
                { 
                    multiCombo.SelectedItems = new Dictionary<string, object>();
                }
                multiCombo.Text = string.Empty;
            }

            multiCombo.ItemSelectionChanged += multiCombo_ItemSelectionChanged;
            checkTitle.Click += checkTitle_Click;

        }

        /// <summary>
        /// 抽出情報取得
        /// </summary>
        /// <returns></returns>
        public HLCExtractionRuleResult GetResult()
        {
            // An unchecked title means the rule is not applied, and the caller gets null instead
            // of a result.
            if (checkTitle.IsChecked == false)
            {
                return null;
            }

            var result = new HLCExtractionRuleResult();
            result.Rule = this.Rule;
            // 値リストの全件に対するチェック件数
            if (multiCombo.ItemsSource == null)
            {
                // With no items, or with nothing selected, the result carries only the rule, with
                // Values and IsSelectedAllValue left unset.
                return result;
            }
            if (multiCombo.SelectedItems == null || multiCombo.SelectedItems.Count <= 0)
            {
                return result;
            }
            // 全選択チェックされた状態にあった場合は、手動設定値がない 且つ 演算子が「一致」の場合に限り
            //  通常の範囲のある値といて「何もチェックされていない」状態で検索を行う
            if (Rule.ManualSelections == null || Rule.ManualSelections.Count <= 0)
            {
                // The all-selected flag is only worked out for rules without manual selections
                // whose operand is OR. For example, 5 items with 5 selected gives true, and 5 with
                // 4 gives false.
                if (Rule.Operand == ManualSelection.OperandType.OR)
                {
                    result.IsSelectedAllValue = multiCombo.ItemsSource.Count == multiCombo.SelectedItems.Count;
                }
            }

            // 値
            List<string> lsValue = HLCCommonFunctions.ConvertListBlankToBlankMark(multiCombo.SelectedItems.Keys.ToList(), true);
            result.Values = lsValue;

            return result;
        }

        /// <summary>
        /// 抽出値の登録
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(List<string> values)
        {
            try
            {
                // The early return happens before the flag is set, but the finally block still
                // clears it, which does no harm.
                if (values == null || values.Count <= 0)
                {
                    return;
                }
                // NULL値重複によるエラー回避処理
                var lsValues = HLCCommonFunctions.ConvertListBlankToBlankMark(values, false);

                m_ignoreChanging = true;
                // When nothing is loaded yet, the values are dropped and the title stays as it
                // was. dic.Add throws on a repeated converted value, and the catch only logs it.
                if (multiCombo.ItemsSource != null)
                {
                    var dic = new Dictionary<string, object>();
                    foreach (var s in lsValues)
                    {
                        dic.Add(s, s);
                    }
                    multiCombo.SelectedItems = dic;
                    checkTitle.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("値の登録に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }

        /// <summary>
        /// 値のクリア
        /// </summary>
        public void Clear()
        {
            try
            {
                m_ignoreChanging = true;
                // Unchecking first matches the state GetResult reads as "rule off". The selection
                // below is only reset to its default for later use.
                checkTitle.IsChecked = false;

                if (m_lastLoadedItemDic == null)
                {
                    // With nothing loaded the selection is emptied, and Text is not touched.
                    multiCombo.SelectedItems = new Dictionary<string, object>();

                }
                else
                {
                    // 通常のルール表示の場合は、全てにチェック入れる
                    //【手動ルール表示】と【通常ルール表示に演算子が条件一致以外の場合】は、全てチェックを外す。
                    if (m_rule.IsAllSelect)
                    {
                        // 全てのチェック状態に戻す
                        multiCombo.SelectedItems = new Dictionary<string, object>(m_lastLoadedItemDic);
                    }
                    else
                    { 
                        multiCombo.SelectedItems = new Dictionary<string, object>();
                    }
                    multiCombo.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format("値の初期化に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                m_ignoreChanging = false;
            }
        }

        #endregion

        #region "コントロールイベント"

        /// <summary>
        /// ドロップダウン内の項目における選択状態変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void multiCombo_ItemSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // An exception thrown by a RuleChanged subscriber is dropped here, so a failing
                // listener does not break the drop-down.
                OnRuleChanged();
            }
            catch
            {
            }
        }

        #endregion

        #region "メニューイベント"

        /// <summary>
        /// 全てを選択
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuCheckAllOn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // すべてを選択
                m_ignoreChanging = true;
                // Selects every loaded item while events are silenced, then raises exactly one
                // RuleChanged.
                multiCombo.SelectedItems = multiCombo.ItemsSource;
                m_ignoreChanging = false;

                OnRuleChanged();
            }
            catch (Exception ex)
            {
                // There is no finally block here, so the catch has to reset the flag itself or
                // every later RuleChanged would be dropped.
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 全てを外す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuCheckAllOff_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 全て切る
                m_ignoreChanging = true;
                // Empties the selection and raises one RuleChanged afterwards, as the select-all
                // handler does.
                multiCombo.SelectedItems = new Dictionary<string, object>();
                m_ignoreChanging = false;

                OnRuleChanged();
            }
            catch (Exception ex)
            {
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 反転チェック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuCheckReverse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_ignoreChanging = true;
                // With nothing loaded there is nothing to invert. The flag is reset before
                // returning, and no event is raised.
                if (multiCombo.ItemsSource == null)
                {
                    m_ignoreChanging = false;
                    return;
                }
                var dicItemSelected = new Dictionary<string, object>();
                // True when at least one item is selected. A null or empty selection inverts to
                // the full list, not to nothing.
                bool isSelectedChecked = (multiCombo.SelectedItems == null || multiCombo.SelectedItems.Count <= 0) == false;

                // Builds the new selection from the loaded items. For items A, B and C with A
                // selected, the result is B and C. With none selected it is all three, and with
                // all selected it is empty.
                foreach (var kvp in multiCombo.ItemsSource)
                {
                    if ( (isSelectedChecked) == false)
                    {
                        // 何もチェックが付与されていない状態は全てを選択状態にする
                        dicItemSelected.Add(kvp.Key, kvp.Value);
                        continue;
                    }
                    if (multiCombo.SelectedItems.ContainsKey(kvp.Key) == false)
                    {
                        dicItemSelected.Add(kvp.Key, kvp.Value);
                        continue;
                    }
                }
                multiCombo.SelectedItems = dicItemSelected;

                m_ignoreChanging = false;

                OnRuleChanged();
            }
            catch (Exception ex)
            {
                m_ignoreChanging = false;
                LogWriter.WriteException(string.Format("チェック状態の変更に失敗しました。 Title:{0} Field:{1} ", checkTitle.Content, m_rule.TargetField), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                CustomMessageBox.Show("チェック状態の変更に失敗しました。" + Environment.NewLine + ex.Message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 抽出コントローラーのチェックが押下された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkTitle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecking runs Clear and then raises RuleChanged.
                if (checkTitle.IsChecked == false)
                {
                    Clear();
                }
                else if (multiCombo.SelectedItems == null || multiCombo.SelectedItems.Count <= 0)
                {
                    // Checking the title with nothing selected raises no event, because the filter
                    // has no values yet. Checking it with a selection raises RuleChanged.
                    return;
                }
                OnRuleChanged();
            }
            catch
            {
            }
        }

        #endregion
    }
}
