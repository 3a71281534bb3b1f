/*
 * Provides the extraction-condition panel. Load takes a setting, the host application and the
 * linked fields; it builds one child control per lead rule in stackRules and one GroupBox of
 * controls per action rule in stackActionRules. It then reads the saved named conditions from the
 * application's ConfigManager and lists those that fit the current application. Choice lists are
 * filled later by LoadExtractionSelectionItems and LoadActionExtractionSelectionItems: they
 * compute values from DataRows, on a worker task for partial updates, and bind them on the UI
 * thread. Child edits raise ExtractionRuleChanged or ActionExtractionRuleChanged at once, or only
 * through the extract button when ExtractByButton is set. Saved conditions can be saved, deleted,
 * exported and imported, and Load must run before any of these.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using AboutWpfControl.Dialogs;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System.Data;
using System.Reflection;
using AboutPlugin;
using AboutWpf;
using System.Threading.Tasks;
namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCExtractionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCExtractionControl : UserControl
    {
        /// <summary>
        /// Write-only switch that enables or disables expanderActionItems as a whole, and with it
        /// every action group inside. There is no getter, so a caller that needs the current state
        /// has to track it itself.
        /// </summary>
        public bool ActionItemExpanderEnabled
        {
            set
            {
                // Only the expander's IsEnabled is touched; the lead rule controls in stackRules
                // and the registered-condition list keep their own state.
                this.expanderActionItems.IsEnabled = value;
            }
        }
        /// <summary>
        /// 登録済抽出条件ファイル名
        /// </summary>
        private const string REGISTERED_FILE_NAME = @"hlcview-extraction-settings.txt";
        /// <summary>
        /// 抽出条件設定
        /// </summary>
        private HLCExtractionSetting m_extractionSetting;
        /// <summary>
        /// 保存済抽出条件設定
        /// </summary>
        private HLCRegisteredExtractionSetting m_registeredSetting;
        /// <summary>
        /// 連携項目一覧
        /// </summary>
        private List<HLCBringFieldInfo> m_bringFields;
        /// <summary>
        /// アプリケーション情報
        /// </summary>
        private IAboutPlugin m_activeApplication;
        /// <summary>
        /// 抽出条件が変更された（選択肢数を変更する）
        /// </summary>
        public event EventHandler ExtractionRuleChanged;
        /// <summary>
        /// 行動履歴抽出条件が変更された
        /// </summary>
        public event EventHandler ActionExtractionRuleChanged;
        /// <summary>
        /// 登録済み抽出条件が変更された（登録済抽出条件を選択）
        /// </summary>
        public event EventHandler RegisteredRuleSelectionChanged;

        /// <summary>
        /// 抽出値リストを取得
        /// </summary>
        public List<HLCExtractionRuleResult> ExtractionRuleResult
        {
            get
            {
                // Computed fresh on every read by polling each rule control in stackRules, in
                // panel order, which is the order of setting.ExtractionRules. It reads UI
                // elements, so it must be read on the UI thread. GetResult values are added
                // unfiltered, and elsewhere in this class a null result means no selection, so the
                // list can contain nulls.
                return GetSelectedExtractionRuleResult();
            }
        }
        /// <summary>
        /// 行動履歴抽出値
        /// キー=アプリケーションキー［選択肢情報］
        /// </summary>
        public Dictionary<string, List<HLCExtractionRuleResult>> ActionExtractionRuleResult
        {
            get
            {
                // Rebuilt on every read from the GroupBox children, keyed by each group's AppKey
                // taken from its Tag. Dictionary.Add throws on a duplicate key, so two action
                // rules with the same AppKey make this getter throw.
                return GetSelectedActionExtractionRuleResult();
            }
        }

        /// <summary>
        /// ActionExtractionRuleChangedの通知イベント
        /// </summary>
        private void OnActionExtractionRuleChanged()
        {
            if (this.ActionExtractionRuleChanged != null)
            {
                // Raised synchronously on the caller's thread with empty arguments. Every handler
                // has run before this method returns, which is why buttonExtract_Click can keep
                // the wait cursor up for the whole extraction.
                this.ActionExtractionRuleChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// ExtractionRuleChangedの通知イベント
        /// </summary>
        private void OnExtractionRuleChanged()
        {
            if (this.ExtractionRuleChanged != null)
            {
                // Reached from extraction_RuleChanged when ExtractByButton is false, from the
                // extract button when the action results are unchanged, and from the clear menu.
                this.ExtractionRuleChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// RegisteredRuleSelectionChangedの通知イベント
        /// </summary>
        private void OnRegisteredRuleSelectionChanged()
        {
            if (this.RegisteredRuleSelectionChanged != null)
            {
                // Only signals that a saved condition was picked. The saved values reach the rule
                // controls only when SetSelectedRegisteredRuleToExtractionControls is called.
                this.RegisteredRuleSelectionChanged(this, EventArgs.Empty);
            }
        }
        public HLCExtractionControl()
        {
            // Creates the XAML-declared elements such as stackRules, stackActionRules,
            // listExtractionRule and the expanders. Nothing is populated, and no setting or
            // application is bound, until Load runs.
            InitializeComponent();
        }
        /// <summary>
        /// 保存された抽出条件設定を取得
        /// </summary>
        private void ReadRegisteredSetting()
        {
            // A missing file gives a freshly constructed setting instead of an error. An existing
            // file is deserialized through the same ConfigManager that
            // SaveRegisteredExtractionSetting writes with.
            if (this.m_activeApplication.ConfigManager.Exists(HLCExtractionControl.REGISTERED_FILE_NAME))
            {
                // Needs m_activeApplication to be set already, which is why Load assigns the
                // fields before it calls this method.
                m_registeredSetting = (HLCRegisteredExtractionSetting)this.m_activeApplication.ConfigManager.Deserialize(typeof(HLCRegisteredExtractionSetting), HLCExtractionControl.REGISTERED_FILE_NAME);
            }
            else
            {
                m_registeredSetting = new HLCRegisteredExtractionSetting();
            }
        }

        /// <summary>
        /// 抽出条件を読み込む
        /// </summary>
        /// <param name="setting">抽出条件設定</param>
        /// <param name="viewFields">表示項目情報</param>
        /// <param name="bringFields">連携項目情報</param>
        /// <param name="app">アプリケーション情報</param>
        public void Load(HLCExtractionSetting setting, List<NPFieldInfo> viewFields, List<HLCBringFieldInfo> bringFields, IAboutPlugin app)
        {
            // A null setting makes Load a no-op and leaves any earlier state and controls
            // untouched. A non-null setting with a null app throws instead, and Load has no catch,
            // so that exception reaches the caller.
            if (setting == null)
            {
                return;
            }

            if (app == null)
            {
                throw new Exception("抽出条件が初期化できません。書庫情報が不足しています。");
            }
#region change field display name
            // Every lead rule, and through SelectMany every rule nested in each
            // HLCActionExtractionRule, gets the view-field list it uses to format its field
            // caption. These same rule objects are passed to the control constructors below, so
            // the controls see the assignment.
            foreach (HLCExtractionRule rule in setting.ExtractionRules)
            {
                rule.FormatFields = viewFields;
            }
            // ActionExtractionRules may be null; lead rules are always iterated, so
            // setting.ExtractionRules must be non-null.
            if (setting.ActionExtractionRules != null)
            {
                foreach (HLCExtractionRule rule in setting.ActionExtractionRules.SelectMany(actionRule => actionRule.ExtractionRules))
                {
                    rule.FormatFields = viewFields;
                }
            }
#endregion

            // The fields must be stored before the initialization calls below: they read
            // m_extractionSetting, and the narrowing of saved conditions reads
            // m_activeApplication.
            this.m_extractionSetting = setting;
            this.m_activeApplication = app;
            this.m_bringFields = bringFields;
            if (m_extractionSetting != null)
            {
                // A title is replaced only when the setting supplies a non-empty one; otherwise
                // textLeadTitle and textActionTitle keep the text they already had.
                if (!string.IsNullOrEmpty(m_extractionSetting.LeadExtractionTitle))
                {
                    textLeadTitle.Text = m_extractionSetting.LeadExtractionTitle;
                }
                if (!string.IsNullOrEmpty(m_extractionSetting.ActionExtractionTitle))
                {
                    textActionTitle.Text = m_extractionSetting.ActionExtractionTitle;
                }
            }
            // Order matters here. The controls are built first, then the saved conditions are read
            // and filtered, and then the baseline of action results is taken from the freshly
            // built controls for the first IsChangedActionExtractionRule call.
            this.InitializeControlBySearchType();
            this.InitializeExtractionRuleControl(setting);
            this.InitializeActionExtractionRuleControl(setting);

            this.ReadRegisteredSetting();
            this.LoadRegisteredExtractionRulesWithNarrowDown(m_registeredSetting);

            // Baseline for IsChangedActionExtractionRule: one GetResult value per action control,
            // taken in panel order at load time.
            this.m_lastActionExtractionRuleResultList = this.GetActionExtractionRuleResultList();
            // Pushes viewFields into the rule of each built control, lead and action, and
            // refreshes each caption through IHLCExtractionControlExtension.SetTitle.
            this.UpdateAllExtactionRules(viewFields);
        }

        /// <summary>
        /// 探索方式により使用の有無を制御する
        /// </summary>
        private void InitializeControlBySearchType()
        {
            // With no setting nothing is toggled. Otherwise the extract-button border is shown
            // only when ExtractByButton is true, the same mode in which the rule handlers stop
            // raising events on every edit.
            if (this.m_extractionSetting == null)
            {
                return;
            }
            // ボタン抽出可
            this.borderExtractionButton.Visibility = this.m_extractionSetting.ExtractByButton ?
                Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// アプリケーションに合った登録済み抽出条件を表示
        /// </summary>
        private void LoadRegisteredExtractionRulesWithNarrowDown(HLCRegisteredExtractionSetting registeredSetting)
        {
            // A null setting or rule list returns early and leaves the list box as it was, rather
            // than clearing it.
            if (registeredSetting == null || registeredSetting.Rules == null)
            {
                return;
            }
            var narrowdowns = new List<HLCRegisteredExtractionRule>();
            // Keys of the active application: the member applications' keys for a package, or the
            // single AppKey otherwise.
            List<string> limitedKeys = this.CreateLimitedAppKeys(this.m_activeApplication);
            if (limitedKeys != null)
            {
                foreach (var rule in registeredSetting.Rules)
                {
                    // A rule with null or empty LimitedAppKeys is shared by all applications and
                    // is always kept.
                    if (rule.LimitedAppKeys != null && rule.LimitedAppKeys.Count > 0)
                    {
                        var isMissing = false;
                        // A restricted rule is kept only when its LimitedAppKeys contains every
                        // current key. Example: with current keys {A, B}, rule keys {A, B, C} keep
                        // the rule, while rule keys {A} drop it because B is missing. An empty
                        // current key list keeps every rule.
                        foreach (var key in limitedKeys)
                        {
                            if (!rule.LimitedAppKeys.Contains(key))
                            {
                                isMissing = true;
                                break;
                            }
                        }
                        if (isMissing)
                        {
                            continue;
                        }
                    }
                    narrowdowns.Add(rule);
                }
            }
            // The filtered list, not m_registeredSetting.Rules, becomes the ItemsSource, so the
            // list box can show fewer conditions than are stored. Save, delete and export still
            // work on the full stored list.
            this.LoadRegisteredRules(narrowdowns);
        }

        /// <summary>
        /// 連携項目の有効・無効を切り替える
        /// </summary>
        public void ChangeEnabledBringFieldExtraction(bool isEnabled)
        {
            try
            {
                // Before Load has supplied linked fields there is nothing to match, so the call
                // does nothing.
                if (this.m_bringFields == null)
                {
                    return;
                }
                // Only the top-level lead controls are considered; controls inside the action
                // GroupBoxes are never switched here. Matching is by case-insensitive field name,
                // so all controls on the same linked field change together.
                foreach (UIElement item in this.stackRules.Children)
                {
                    if (item is IHLCExtractionControl)
                    {
                        var control = item as IHLCExtractionControl;
                        if (this.m_bringFields.Any(s => s.Field.Equals(control.Rule.TargetField, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            item.IsEnabled = isEnabled;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The caller gets no signal, and controls switched before
                // the failure stay switched.
                AboutUtil.LogWriter.WriteException("抽出項目のうち、行動履歴との結合列の有効化/無効化に失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 抽出条件項目を個別取得
        /// （非同期で使用するため、戻り値用に実装）
        /// </summary>
        private Dictionary<string, object> GetSelectionItemFunction(DataTable table, bool allUpdate,
            List<HLCExtractionRule> rules, HLCUpdateExtractionRuleType updateType)
        {
            // Maps each TargetField to its choice data: a List<string> for the three combo types,
            // or a value-to-image dictionary for ImageCombo. It reads only fields and rules, no UI
            // elements, which lets the partial-update path run it on a worker task.
            Dictionary<string, object> dicItems = new Dictionary<string, object>();
            // Null here means nothing to apply; SetExtractionRules returns at once when it gets a
            // null dictionary.
            if (this.m_extractionSetting == null)
            {
                return null;
            }

            foreach (HLCExtractionRule rule in rules)
            {
                var bring = false;
                if (this.m_bringFields != null)
                {
                    // A rule counts as linked when its TargetField names one of m_bringFields,
                    // compared case-insensitively. With no linked fields every rule is unlinked,
                    // so OnlyBringField yields an empty dictionary.
                    bring = this.m_bringFields.Any(s => s.Field.Equals(rule.TargetField, StringComparison.CurrentCultureIgnoreCase));
                }
                //Onlyの場合は連携項目、連携以外の場合は連携項目以外
                if (updateType == HLCUpdateExtractionRuleType.OnlyBringField)
                {
                    if (!bring)continue;
                }
                else if (updateType == HLCUpdateExtractionRuleType.ExceptBringField)
                {
                    if (bring)continue;
                }
                
                // Update types other than the two filtered ones let every rule through. HotImage,
                // NumberRange, BinaryRadio and Date rules produce no entry, because their controls
                // take no choice list.
                if (rule.Type == HLCExtractionType.Combo || rule.Type == HLCExtractionType.MultiCombo || rule.Type == HLCExtractionType.FilterMultiCombo)
                {
                    // Combo kinds with ManualSelections keep their fixed choices and get no
                    // computed list. When several rules share a TargetField, the first rule's
                    // ordering and separator settings decide the single list that all of them
                    // receive.
                    if ((rule.ManualSelections == null || rule.ManualSelections.Count <= 0) &&
                        !dicItems.ContainsKey(rule.TargetField))
                    {
                        dicItems.Add(rule.TargetField, GetFieldValueList(table, rule.TargetField, rule));
                    }
                }
                else if (rule.Type == HLCExtractionType.ImageCombo)
                {
                    if (!dicItems.ContainsKey(rule.TargetField))
                    {
                        // allUpdate is passed on as allSelection. A full update lists every image
                        // rule of the linked field, while a partial one lists only values actually
                        // present in the table.
                        dicItems.Add(rule.TargetField, GetImageFieldValueList(table, rule, allUpdate));
                    }
                }
            }
            return dicItems;
        }

        /// <summary>
        /// 保存行動抽出条件項目を個別取得（非同期で使用するため、戻り値用に実装）
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> LoadActionExtractionSelectionItemsFunction(Dictionary<string,HLCTableInfo> tableDictionary, bool allUpdate)
        {
            // Keyed by each action rule's AppKey; each entry is a field-to-choices map built like
            // GetSelectionItemFunction's. Action rules whose AppKey has no table in
            // tableDictionary are skipped and get no entry.
            Dictionary<string, Dictionary<string, object>> dicTables = new Dictionary<string, Dictionary<string, object>>();
            if (this.m_extractionSetting == null)
            {
                return null;
            }
            // No action rules gives null, which SetActionExtractionRules treats as nothing to do.
            if (this.m_extractionSetting.ActionExtractionRules == null ||
                this.m_extractionSetting.ActionExtractionRules.Count <= 0)
            {
                return null;
            }
            foreach (HLCActionExtractionRule rule in this.m_extractionSetting.ActionExtractionRules)
            {
                if (tableDictionary.ContainsKey(rule.AppKey))
                {
                    IEnumerable<DataRow> resultRows = null;
                    // A full update reads every row from BaseDic; a partial one reads the already
                    // narrowed rows from NarrowedDic. Both are flattened across all of their keys
                    // into one sequence.
                    if (allUpdate)
                    {
                        resultRows = tableDictionary[rule.AppKey].BaseDic.SelectMany(s => s.Value);
                    }
                    else
                    {
                        resultRows = tableDictionary[rule.AppKey].NarrowedDic.SelectMany(s => s.Value);
                    }

                    Dictionary<string, object> dicItems = new Dictionary<string, object>();
                    foreach (HLCExtractionRule extRule in rule.ExtractionRules)
                    {
                        if (extRule.Type == HLCExtractionType.Combo || extRule.Type == HLCExtractionType.MultiCombo || extRule.Type == HLCExtractionType.FilterMultiCombo)
                        {
                            if (!dicItems.ContainsKey(extRule.TargetField))
                            {
                                // resultRows is a lazy SelectMany, so each ToArray call enumerates
                                // the dictionary again and takes a fresh snapshot of its rows.
                                dicItems.Add(extRule.TargetField, GetFieldValueList(resultRows.ToArray(), extRule.TargetField, extRule));
                            }
                        }
                        else if (extRule.Type == HLCExtractionType.ImageCombo)
                        {
                            if (!dicItems.ContainsKey(extRule.TargetField))
                            {
                                // Image choices for action rules are always built in partial mode
                                // and list only values found in the rows, whatever allUpdate is.
                                dicItems.Add(extRule.TargetField, GetImageFieldValueList(resultRows.ToArray(), extRule, false));
                            }
                        }
                    }
                    // Add throws when two action rules share an AppKey. The calling task catches
                    // and logs that, and the whole result becomes null.
                    dicTables.Add(rule.AppKey, dicItems);
                }
            }
            return dicTables;
        }

        /// <summary>
        /// 保存行動抽出条件項目を個別取得
        /// </summary>
        public void LoadActionExtractionSelectionItems(Dictionary<string,HLCTableInfo> tableDictionary, bool allUpdate)
        {
            // Computes the choices on a thread-pool task. Exceptions are logged inside the task
            // and become a null result, so the continuation never sees a faulted task, and
            // SetActionExtractionRules ignores null.
            Task<Dictionary<string, Dictionary<string, object>>> task1 = Task<Dictionary<string, Dictionary<string, object>>>.Factory.StartNew(() =>
            {
                try
                {
                    return LoadActionExtractionSelectionItemsFunction(tableDictionary, allUpdate);
                }
                catch (Exception ex)
                {
                    AboutUtil.LogWriter.WriteException("行動履歴抽出条件項目の取得に失敗しました。", ex,
                        String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, 
                            MethodBase.GetCurrentMethod().Name));
                }
                return null;
            });
            // The continuation runs on the caller's synchronization context, so this method must
            // be called from the UI thread, where such a context exists. It returns before the
            // choices are bound, and nothing here waits for them.
            Task task2 = task1.ContinueWith(gettask =>
            {
                // 他スレッドで抽出したデータをメインスレッドでバインドするので
                // TaskScheduler.FromCurrentSynchronizationContext()を引数に設定
                SetActionExtractionRules(gettask.Result, allUpdate);
                return;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// 抽出条件項目を個別取得
        /// </summary>
        public void LoadExtractionSelectionItems(DataTable table,bool allUpdate, HLCUpdateExtractionRuleType updateType)
        {
            // Reads m_extractionSetting without a guard, so Load must have completed with a
            // non-null setting.
            var rule = this.m_extractionSetting.ExtractionRules;
            // A full update computes and binds synchronously on the calling thread. A partial
            // update computes on a worker task and binds later on the UI context, so control
            // values read right after the call may still be the old ones.
            if (allUpdate)
            {
                var dicItems = GetSelectionItemFunction(table, allUpdate, rule, updateType);
                SetExtractionRules(dicItems, allUpdate, stackRules);
            }
            else
            {
                Task<Dictionary<string, object>> task1 = Task<Dictionary<string, object>>.Factory.StartNew(() =>
                {
                    try
                    {
                        return GetSelectionItemFunction(table, allUpdate, rule, updateType);
                    }
                    catch (Exception ex)
                    {
                        AboutUtil.LogWriter.WriteException("抽出条件項目の取得に失敗しました。", ex,
                            String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                MethodBase.GetCurrentMethod().Name));
                    }
                    return null;
                });
                Task task2 = task1.ContinueWith(gettask =>
                {
                    // Null when the computation threw or the setting was missing;
                    // SetExtractionRules then leaves every control unchanged.
                    Dictionary<string, object> dicItems = gettask.Result;
                    // 他スレッドで抽出したデータをメインスレッドでバインドするので
                    // TaskScheduler.FromCurrentSynchronizationContext()を引数に設定
                    this.SetExtractionRules(dicItems, allUpdate, stackRules);
                    return;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// 全Controlのフィールド名表示を更新する
        /// </summary>
        public void UpdateAllExtactionRules(List<NPFieldInfo> fields)
        {
            // Visits the lead controls and then every control in the action groups. Each gets the
            // same field list on its rule before SetTitle recomputes its caption, and null entries
            // are skipped.
            foreach (var item in GetRules())
            {
                if (item != null)
                {
                    item.Rule.FormatFields = fields;
                    IHLCExtractionControlExtension.SetTitle(item);
                }
            }
            foreach (var item in GetActionRules())
            {
                if (item != null)
                {
                    item.Rule.FormatFields = fields;
                    IHLCExtractionControlExtension.SetTitle(item);
                }
            }
        }

        /// <summary>
        /// 抽出条件項目をセットする
        /// </summary>
        private void SetExtractionRules(Dictionary<string,object> dic, bool allUpdate, Panel targetPanel)
        {
            // Receives the whole dictionary from one computation. targetPanel is stackRules for
            // lead rules, or a GroupBox's StackPanel when SetActionExtractionRules forwards one
            // action group.
            if (dic == null)
            {
                return;
            }
            foreach (UIElement item in targetPanel.Children)
            {
                if (item is IHLCExtractionControl)
                {
                    var control = item as IHLCExtractionControl;
                    if (control != null)
                    {
                        // A control that already holds a value keeps its choices on a partial
                        // update. Only a full update, or a control with no result, receives new
                        // choices.
                        var result = control.GetResult();
                        if (allUpdate || result == null) 
                        { 
                            if (control.Rule.Type == HLCExtractionType.Combo)
                            {
                                var combo = item as HLCExtractionCombo;
                                if (combo != null)
                                {
                                    // 初期化確認
                                    if (combo.Rule.ManualSelections == null || combo.Rule.ManualSelections.Count <= 0)
                                    {
                                        if (dic.ContainsKey(control.Rule.TargetField))
                                        {
                                            combo.SelectionItems = dic[control.Rule.TargetField] as List<string>;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    // 値を設定
                                    if(result != null)
                                    {
                                        // Reapplies the previous single selection after
                                        // SelectionItems has been replaced. Only result.Value is
                                        // used for Combo, wrapped in a one-element list.
                                        combo.SetValue(new List<string>() { result.Value });
                                    }
                                }
                            }
                            else if (control.Rule.Type == HLCExtractionType.MultiCombo)
                            {
                                var multi = item as HLCExtractionMultiCombo;
                                if (multi != null)
                                {
                                    // 初期化確認
                                    if (multi.Rule.ManualSelections == null || multi.Rule.ManualSelections.Count <= 0)
                                    {
                                        if (dic.ContainsKey(control.Rule.TargetField))
                                        {
                                            multi.SelectionItems = dic[control.Rule.TargetField] as List<string>;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    // 値を設定
                                    if (result != null && result.Values != null)
                                    {
                                        // MultiCombo restores all previous values from
                                        // result.Values, copied into a new list. A result with
                                        // null Values reapplies nothing.
                                        multi.SetValue(new List<string>(result.Values));
                                    }
                                }
                            }
                            else if (control.Rule.Type == HLCExtractionType.FilterMultiCombo)
                            {
                                var filterMulti = item as HLCExtractionFilteredMultiCombo;
                                if (filterMulti != null)
                                {
                                    // 初期化確認
                                    if (filterMulti.Rule.ManualSelections == null || filterMulti.Rule.ManualSelections.Count <= 0)
                                    {
                                        if (dic.ContainsKey(control.Rule.TargetField))
                                        {
                                            filterMulti.SelectionItems = dic[control.Rule.TargetField] as List<string>;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    // 値を設定
                                    if (result != null && result.Values != null)
                                    {
                                        filterMulti.SetValue(new List<string>(result.Values));
                                    }
                                }
                            }
                            else if (control.Rule.Type == HLCExtractionType.ImageCombo)
                            {
                                var image = item as HLCExtractionImageCombo;
                                // ImageCombo ignores ManualSelections and always takes the
                                // computed dictionary when the field has an entry. With no entry
                                // the control is left exactly as it was.
                                if (image != null && dic.ContainsKey(control.Rule.TargetField))
                                {
                                    // set dictionary
                                    image.SelectionDictionary = dic[control.Rule.TargetField] as Dictionary<string, System.Windows.Media.Imaging.BitmapImage>;

                                    // 値を設定
                                    if (result != null && result.Values != null)
                                    {
                                        image.SetValue(new List<string>(result.Values));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 保存行動抽出条件項目をセットする
        /// </summary>
        private void SetActionExtractionRules(Dictionary<string, Dictionary<string, object>> dic,bool allUpdate)
        {
            if (dic == null)
            {
                return;
            }
            // Each group's Tag holds its HLCActionExtractionRule, whose AppKey selects that
            // group's field map. The group's StackPanel is then filled the same way as stackRules.
            foreach (UIElement item in this.stackActionRules.Children)
            {
                if (item is GroupBox)
                {
                    var groupBox = item as GroupBox;
                    HLCActionExtractionRule rule = groupBox.Tag as HLCActionExtractionRule;
                    if (rule != null && dic.ContainsKey(rule.AppKey))
                    {
                        Dictionary<string, object> itemDic = dic[rule.AppKey];
                        this.SetExtractionRules(itemDic, allUpdate, groupBox.Content as Panel);
                    }
                }
            }
        }
        /// <summary>
        /// 抽出条件Controlを設定する
        /// </summary>
        private void InitializeExtractionRuleControl(HLCExtractionSetting setting)
        {
            // Clearing first means a second Load replaces the lead controls instead of appending
            // to them.
            stackRules.Children.Clear();
            // Lead controls report to extraction_RuleChanged. The setting is passed along so that
            // ImageCombo controls pick up ShowDescriptionAtImage.
            List<IHLCExtractionControl> controls = CreateHLCExtractionControls(setting.ExtractionRules, extraction_RuleChanged, setting);

            foreach (var item in controls)
            {
                var target = item as UIElement;
                if (target != null)
                {
                    stackRules.Children.Add(target);
                }
            }
        }
        /// <summary>
        /// 保存行動抽出条件Controlを設定する
        /// </summary>
        private void InitializeActionExtractionRuleControl(HLCExtractionSetting setting)
        {
            stackActionRules.Children.Clear();
            // With no action rules the whole action area is collapsed and left empty. Otherwise it
            // is shown and one GroupBox is added per action rule, in setting order.
            if (setting == null || setting.ActionExtractionRules == null || setting.ActionExtractionRules.Count <= 0)
            {
                this.gridActionItems.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            this.gridActionItems.Visibility = System.Windows.Visibility.Visible;
            foreach (var rule in setting.ActionExtractionRules)
            {
                GroupBox groupBox = new GroupBox();
                groupBox.Header = rule.Title;
                // The Tag is how later code finds this group's rule and AppKey;
                // SetActionExtractionRules and GetSelectedActionExtractionRuleResult read it back.
                groupBox.Tag = rule;
                groupBox.Margin = new Thickness(4);
                StackPanel stackPanel = new StackPanel();
                // Action controls report to ActionExtraction_RuleChanged. No setting is passed, so
                // their ImageCombo controls keep the default ShowDescription.
                List<IHLCExtractionControl> controls = CreateHLCExtractionControls(rule.ExtractionRules, ActionExtraction_RuleChanged, null);
                foreach (var item in controls)
                {
                    var target = item as UIElement;
                    if (target != null)
                    {
                        stackPanel.Children.Add(target);
                    }
                }
                groupBox.Content = stackPanel;
                this.stackActionRules.Children.Add(groupBox);
            }
            // Sets the row height for the initial expanded state; it becomes a star row only when
            // there are two or more groups.
            this.AdjustmentHeightOfActionExtractionControl(expanded: true);
        }

        /// <summary>
        /// Maps each rule's Type to its control class and wires ruleChanged and a margin. A Type
        /// that matches no case yields no control, so the list can be shorter than rules; otherwise
        /// it follows rule order, which becomes the panel order.
        /// </summary>
        private List<IHLCExtractionControl> CreateHLCExtractionControls(List<HLCExtractionRule> rules, EventHandler ruleChanged, HLCExtractionSetting setting = null)
        {
            var controls = new List<IHLCExtractionControl>();
            foreach (var rule in rules)
            {
                switch (rule.Type)
                {
                    case HLCExtractionType.Combo:
                        HLCExtractionCombo combo = new HLCExtractionCombo(rule);
                        combo.RuleChanged += ruleChanged;
                        combo.Margin = new Thickness(4);
                        controls.Add(combo);
                        break;
                    case HLCExtractionType.HotImage:
                        HLCExtractionHotImage hotimage = new HLCExtractionHotImage(rule);
                        hotimage.RuleChanged += ruleChanged;
                        hotimage.Margin = new Thickness(4);
                        controls.Add(hotimage);
                        break;
                    case HLCExtractionType.NumberRange:
                        HLCExtractionNumberRange range = new HLCExtractionNumberRange(rule);
                        // NumberRange controls also receive the rule's NumberRanges and get a
                        // larger top margin than the other kinds.
                        range.NumberRanges = rule.NumberRanges;
                        range.RuleChanged += ruleChanged;
                        range.Margin = new Thickness(4,8,4,4);
                        controls.Add(range);
                        break;
                    case HLCExtractionType.MultiCombo:
                        HLCExtractionMultiCombo multi = new HLCExtractionMultiCombo(rule);
                        multi.RuleChanged += ruleChanged;
                        multi.Margin = new Thickness(4);
                        controls.Add(multi);
                        break;
                    case HLCExtractionType.ImageCombo:
                        HLCExtractionImageCombo image = new HLCExtractionImageCombo(rule);
                        image.RuleChanged += ruleChanged;
                        image.Margin = new Thickness(4);
                        if (setting != null)
                        {
                            image.ShowDescription = setting.ShowDescriptionAtImage;
                        }
                        controls.Add(image);
                        break;
                    case HLCExtractionType.BinaryRadio:
                        HLCExtractionBinaryRadio binary = new HLCExtractionBinaryRadio(rule);
                        binary.RuleChanged += ruleChanged;
                        binary.Margin = new Thickness(4);
                        controls.Add(binary);
                        break;
                    case HLCExtractionType.Date:
                        HLCExtractionDateRange dateRange = new HLCExtractionDateRange(rule);
                        dateRange.RuleChanged += ruleChanged;
                        dateRange.Margin = new Thickness(4);
                        controls.Add(dateRange);
                        break;
                    case HLCExtractionType.FilterMultiCombo:
                        HLCExtractionFilteredMultiCombo filteredMulti = new HLCExtractionFilteredMultiCombo(rule);
                        filteredMulti.RuleChanged += ruleChanged;
                        filteredMulti.Margin = new Thickness(4);
                        controls.Add(filteredMulti);
                        break;
                }
            }
            return controls;
        }

        /// <summary>
        /// 抽出条件が変更された
        /// </summary>
        private void extraction_RuleChanged(object sender, System.EventArgs e)
        {
            // Deselecting the saved condition raises listExtractionRule_SelectionChanged, which
            // returns early on a null selection, so no registered-rule event fires. Any exception,
            // including one from a null m_extractionSetting, is swallowed silently.
            try
            {
                // 登録済条件のリストボックスを未選択
                if (this.m_registeredSetting != null && this.m_registeredSetting.Rules != null && this.m_registeredSetting.Rules.Count > 0)
                {
                    this.listExtractionRule.SelectedItem = null;
                }

                //　ボタン抽出がFALSEの場合は選択時に抽出する
                if (!this.m_extractionSetting.ExtractByButton)
                {
                    this.OnExtractionRuleChanged();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 保存行動抽出条件が変更された
        /// </summary>
        private void ActionExtraction_RuleChanged(object sender, System.EventArgs e)
        {
            // Follows the same flow as extraction_RuleChanged, but raises
            // ActionExtractionRuleChanged instead. Exceptions are swallowed here too.
            try
            {
                // 登録済条件のリストボックスを未選択
                if (this.m_registeredSetting != null && this.m_registeredSetting.Rules != null && this.m_registeredSetting.Rules.Count > 0)
                {
                    this.listExtractionRule.SelectedItem = null;
                }

                //　ボタン抽出がFALSEの場合は選択時に抽出する
                if (!this.m_extractionSetting.ExtractByButton)
                {
                    this.OnActionExtractionRuleChanged();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 保存行動抽出条件見項目の<アプリ-抽出値>を取得する
        /// </summary>
        private Dictionary<string,List<HLCExtractionRuleResult>> GetSelectedActionExtractionRuleResult()
        {
            Dictionary<string,List<HLCExtractionRuleResult>> exResults = new Dictionary<string,List<HLCExtractionRuleResult>>();
            foreach (UIElement item in this.stackActionRules.Children)
            {
                if (item is GroupBox)
                {
                    GroupBox groupBox = item as GroupBox;
                    HLCActionExtractionRule rule = groupBox.Tag as HLCActionExtractionRule;
                    if (rule != null)
                    {
                        Panel panel = groupBox.Content as Panel;
                        if (panel != null)
                        {
                            List<HLCExtractionRuleResult> results = new List<HLCExtractionRuleResult>();
                            foreach (UIElement target in panel.Children)
                            {
                                if (target is IHLCExtractionControl)
                                {
                                    // Results keep the panel order within each group and may
                                    // include nulls from controls with no selection.
                                    results.Add(((IHLCExtractionControl)target).GetResult());
                                }
                            }
                            exResults.Add(rule.AppKey, results);
                        }
                    }
                }
            }
            return exResults;
        }
        /// <summary>
        /// 選択された抽出値を取得する
        /// </summary>
        private List<HLCExtractionRuleResult> GetSelectedExtractionRuleResult()
        {
            // The order follows stackRules, that is, the setting's rule order minus any rule types
            // that produced no control.
            List<HLCExtractionRuleResult> exResults = new List<HLCExtractionRuleResult>();
            foreach (UIElement item in this.stackRules.Children)
            {
                if (item is IHLCExtractionControl)
                {
                    exResults.Add(((IHLCExtractionControl)item).GetResult());
                }
            }
            return exResults;
        }

        /// <summary>
        /// DataTable overload: a null table returns null; otherwise Select() with no filter passes
        /// every row on.
        /// </summary>
        private Dictionary<string, System.Windows.Media.Imaging.BitmapImage> GetImageFieldValueList(DataTable table, HLCExtractionRule rule, bool allSelection)
        {
            if (table == null)
            {
                return null;
            }
            return GetImageFieldValueList(table.Select(), rule, allSelection);
        }

        /// <summary>
        /// Builds the value-to-image map for an ImageCombo rule from the AlertRule list of its
        /// linked field. No rows or no linked field gives an empty map; an exception gives null.
        /// </summary>
        private Dictionary<string, System.Windows.Media.Imaging.BitmapImage> GetImageFieldValueList(DataRow[] rows, HLCExtractionRule rule, bool allSelection)
        {
            try
            {
                Dictionary<string, System.Windows.Media.Imaging.BitmapImage> dicResult = new Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();
                if (rows == null || rows.Length == 0)
                {
                    return dicResult;
                }

                // Needs m_bringFields; a null list throws here, and the catch below turns that
                // into a null result.
                HLCBringFieldInfo info = this.m_bringFields.Find(s => s.Field.Equals(rule.TargetField, StringComparison.CurrentCultureIgnoreCase));
                if (info == null)
                {
                    return dicResult;
                }

                // Full mode has one entry per AlertRule plus DefaultMatchedValue with no image. A
                // duplicate MatchedValue, or one equal to DefaultMatchedValue, makes Add throw,
                // and the result becomes null.
                if (allSelection)
                {
                    foreach (AlertRule alert in info.MatchingRules)
                    {
                        dicResult.Add(alert.MatchedValue, alert.AlertImage);
                    }
                    dicResult.Add(info.DefaultMatchedValue, null);
                }
                else
                {
                    // Partial mode takes the distinct values of ImageSubstituteTargetField in the
                    // rows and keeps only those equal to DefaultMatchedValue or to some
                    // AlertRule's MatchedValue. Example: values {x, y, z} with default y and an
                    // alert for x give {x: image, y: none}, and z is dropped.
                    List<string> selectedValue = GetFieldValueList(rows, rule.ImageSubstituteTargetField, rule);
                    if (selectedValue == null)
                    {
                        // The rows were already checked as non-empty, so a null here comes from a
                        // failure inside GetFieldValueList, and it is passed on as null.
                        return null;
                    }
                    // 選択状態行のみ抽出
                    foreach (var textValue in selectedValue)
                    {
                        if (info.DefaultMatchedValue == textValue)
                        {
                            dicResult.Add(textValue, null);
                        }
                        else
                        {
                            var alert = info.MatchingRules.Find(s => s.MatchedValue == textValue);
                            if (alert != null)
                            {
                                dicResult.Add(textValue, alert.AlertImage);
                            }
                        }
                    }
                }

                return dicResult;
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("抽出条件の選択肢取得に失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return null;
            }
        }

        /// <summary>
        /// table must be non-null; Select() with no filter returns every row.
        /// </summary>
        private List<string> GetFieldValueList(DataTable table, string field, HLCExtractionRule rule)
        {
            DataRow[] rows = table.Select();
            return GetFieldValueList(rows, field, rule);
        }

        /// <summary>
        /// テーブルデータから抽出条件指定項目の値リストを取得する
        /// </summary>
        private List<string> GetFieldValueList(DataRow[] targetRows, string field, HLCExtractionRule rule)
        {
            try
            {
                // Null or empty input gives null, not an empty list. SetExtractionRules then
                // assigns that null as the control's SelectionItems.
                if ( targetRows == null || targetRows.Count() <= 0)
                {
                    return null;
                }

                // 単一
                if (string.IsNullOrEmpty(rule.SeparatorOption))
                {
                    // Single mode: each cell becomes a string (a null reference becomes empty, and
                    // DBNull's ToString is also empty) and duplicates are removed in first-seen
                    // order. Unlike split mode, values are not trimmed here.
                    List<object> rowValues = targetRows.Select(n => n[field]).ToList();
                    List<String> stringValues = rowValues.ConvertAll(delegate(object o) { return (o == null) ? string.Empty : o.ToString(); }).Distinct().ToList();
                    // Sorting uses the default string comparer. Example: cells {b, a, b} give {b,
                    // a} unsorted, {a, b} ascending and {b, a} descending.
                    if (rule.OrderType == HLCExtractionOrderType.Descending)
                    {
                        return stringValues.OrderByDescending(s => s).ToList();
                    }
                    if (rule.OrderType == HLCExtractionOrderType.Ascending)
                    {
                        return stringValues.OrderBy(s => s).ToList();
                    }
                    return stringValues;
                }

                // 分割
                List<string> valueList = new List<string>();
                // Split mode: each cell is split on the whole SeparatorOption string, and empty
                // pieces are kept. Null, DBNull and empty cells each contribute one empty string.
                foreach (var row in targetRows)
                {
                    var val = row[field];
                    if (val == null || val == DBNull.Value)
                    {
                        valueList.Add(string.Empty);
                    }
                    else
                    {
                        var text = val.ToString();
                        if (string.IsNullOrEmpty(text))
                        {
                            valueList.Add(string.Empty);
                        }
                        else
                        {
                            var splitstring = text.Split(new string[] { rule.SeparatorOption }, StringSplitOptions.None);
                            if (splitstring != null && splitstring.Length > 0)
                            {
                                valueList.AddRange(splitstring);
                            }
                        }
                    }
                }
                // Pieces are trimmed before duplicates are removed, so " A" and "A" merge. Example
                // with separator ",": cells "A, B" and "B," give pieces A, " B", B and "", which
                // end up as {A, B, ""} unsorted.
                if (rule.OrderType == HLCExtractionOrderType.Descending)
                {
                    return valueList.ConvertAll(s => s.Trim()).Distinct().OrderByDescending(s => s).ToList();
                }
                else if (rule.OrderType == HLCExtractionOrderType.Ascending)
                {
                    return valueList.ConvertAll(s => s.Trim()).Distinct().OrderBy(s => s).ToList();
                }
                return valueList.ConvertAll(s => s.Trim()).Distinct().ToList();
            }
            catch (Exception ex)
            {
                // A missing column or any other error is logged and gives null.
                AboutUtil.LogWriter.WriteException("抽出条件の選択肢取得に失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return null;
            }
        }

        /// <summary>
        /// オプションボタンクリック
        /// </summary>
        private void buttonSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the options context menu just below the settings button; errors are
                // swallowed.
                contextMenuExtraction.PlacementTarget = (UIElement)buttonSetting;
                contextMenuExtraction.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenuExtraction.IsOpen = true;
            }
            catch
            {
            }
        }
        /// <summary>
        /// 抽出条件を保存
        /// </summary>
        private void menuExtractionSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked starts true. If it is still checked on OK, the saved rule gets no
                // LimitedAppKeys and is therefore listed for every application.
                SimpleTextAndCheckDialog dialog = new SimpleTextAndCheckDialog();
                dialog.WindowTitle = "抽出条件の保存";
                dialog.InputTitle = "条件名";
                dialog.Description = "保存する抽出条件の名前を入力してください。";
                dialog.IsCheckEmptyInput = true;
                dialog.IsChecked = true;
                dialog.CheckTitle = "全キャンペーンで共通して使用する";
                dialog.MaxLength = 30;
                dialog.Owner = Window.GetWindow(this);
                if (dialog.ShowDialog() == true)
                {
                    var name = dialog.InputString;

                    HLCRegisteredExtractionRule saveRule = null;
                    if (this.m_registeredSetting.Rules != null)
                    {
                        // Names match case-insensitively, so saving "Sales" over an existing
                        // "sales" overwrites it after confirmation, and the stored name keeps its
                        // old casing.
                        saveRule = this.m_registeredSetting.Rules.Find(s => s.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
                        if (saveRule != null && CustomMessageBox.Show(string.Format("{0} は既に登録されています。\r\n上書きしますか？", name), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    AboutUtil.LogWriter.Write(AboutUtil.LogLevel.INFO, string.Format("抽出条件[{0}]の保存開始", name), String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,MethodBase.GetCurrentMethod().Name));
                    var isNew = false;
                    // 新規作成
                    if (saveRule == null)
                    {
                        saveRule = new HLCRegisteredExtractionRule();
                        saveRule.Name = name;
                        isNew = true;
                    }
                    // 条件
                    saveRule.RuleValues = this.GetExtractionValues();
                    if (dialog.IsChecked)
                    {
                        saveRule.LimitedAppKeys = null;
                    }
                    else
                    {
                        // Unchecked means the rule is tied to exactly the current key set, so the
                        // narrowing lists it only where all of those keys are present.
                        saveRule.LimitedAppKeys = this.CreateLimitedAppKeys(this.m_activeApplication);
                    }
                    // 追加
                    if (isNew)
                    {
                        // Adding a new name needs m_registeredSetting.Rules to exist; an
                        // overwritten rule is already in the list and is changed in place.
                        this.m_registeredSetting.Rules.Add(saveRule);
                    }
                    // 保存
                    this.SaveRegisteredExtractionSetting();
                    // 再読込
                    this.LoadRegisteredExtractionRulesWithNarrowDown(this.m_registeredSetting);
                    try
                    {
                        // Selecting the saved rule raises listExtractionRule_SelectionChanged and
                        // thereby RegisteredRuleSelectionChanged. Any error from that selection is
                        // ignored.
                        listExtractionRule.SelectedItem = saveRule;
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("抽出条件の保存に失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("抽出条件の保存に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 抽出条件の対象アプリケーションキー一覧を作成
        /// </summary>
        private List<string> CreateLimitedAppKeys(IAboutPlugin app)
        {
            // A package gives its member applications' keys in order, and anything else gives the
            // single AppKey. A package with no applications gives an empty list, which keeps every
            // saved rule during narrowing.
            List<string> keys = new List<string>();

            if (app is IAboutPluginPackage)
            {
                var package = this.m_activeApplication as IAboutPluginPackage;
                if (package != null && package.Applications != null)
                {
                    foreach (IAboutPlugin plugin in package.Applications)
                    {
                        keys.Add(plugin.AppKey);
                    }
                }
            }
            else
            {
                keys.Add(this.m_activeApplication.AppKey);
            }
            return keys;
        }

        /// <summary>
        /// 登録済み抽出条件を一覧に反映
        /// </summary>
        private void LoadRegisteredRules(List<HLCRegisteredExtractionRule> rules)
        {
            // ItemsSource is reset before the new list is attached, which drops the previous
            // selection. The resulting null-selection change raises no event.
            this.listExtractionRule.ItemsSource = null;
            this.listExtractionRule.ItemsSource = rules;
            if (rules != null)
            {
                // The registered-condition area is shown only when at least one condition fits the
                // current application; a null list leaves its visibility as it was.
                this.ChangeVisibilityRegisteredRuleControl(rules.Count > 0 ? true : false);
            }
        }
        /// <summary>
        /// 保存された抽出条件設定をファイルに保存
        /// </summary>
        private void SaveRegisteredExtractionSetting()
        {
            // Each missing prerequisite throws. Every caller in this class wraps the call in its
            // own try/catch to log and show the error.
            if (this.m_activeApplication == null)
            {
                throw new Exception("書庫情報が準備されていません。");
            }
            if (this.m_activeApplication.ConfigManager == null)
            {
                throw new Exception("書庫設定情報が準備されていません。");
            }
            if (this.m_registeredSetting == null)
            {
                throw new Exception("設定情報が見つかりません。");
            }
            // Overwrites the file with every stored rule, including those that narrowing hides for
            // this application.
            this.m_activeApplication.ConfigManager.Serialize(typeof(HLCRegisteredExtractionSetting), REGISTERED_FILE_NAME, this.m_registeredSetting);
        }

        /// <summary>
        /// 登録された条件を作成する
        /// </summary>
        private List<HLCRegisteredExtractionValue> GetExtractionValues()
        {
            List<HLCRegisteredExtractionValue> values = new List<HLCRegisteredExtractionValue>();
            // Controls with a null result are left out, so applying this condition later leaves
            // those controls in their cleared state.
            foreach (var item in this.GetRules())
            {
                HLCExtractionRuleResult result = item.GetResult();
                if (result != null)
                {
                    HLCRegisteredExtractionValue value = this.CreateRegisteredExtractionValue(result);
                    values.Add(value);
                }
            }
            // Action values are appended after the lead values. When the condition is reapplied
            // they are matched back by RuleKey, not by position.
            if (this.m_extractionSetting.ActionExtractionRules != null && this.m_extractionSetting.ActionExtractionRules.Count > 0)
            {
                foreach (var item in this.GetActionRules())
                {
                    HLCExtractionRuleResult result = item.GetResult();
                    if (result != null)
                    {
                        HLCRegisteredExtractionValue value = this.CreateRegisteredExtractionValue(result);
                        values.Add(value);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Lazily yields each rule control in stackRules in panel order; the panel is read during
        /// enumeration, not copied.
        /// </summary>
        private IEnumerable<IHLCExtractionControl> GetRules()
        {
            foreach (UIElement item in this.stackRules.Children)
            {
                if (item is IHLCExtractionControl)
                {
                    var control = item as IHLCExtractionControl;
                    yield return control;
                }
            }
        }

        /// <summary>
        /// Lazily flattens the action area: for each GroupBox whose content is a Panel, it yields
        /// that panel's rule controls in order.
        /// </summary>
        private IEnumerable<IHLCExtractionControl> GetActionRules()
        {
            foreach (UIElement item in this.stackActionRules.Children)
            {
                if (item is GroupBox)
                {
                    GroupBox groupBox = item as GroupBox;
                    Panel panel = groupBox.Content as Panel;
                    if (panel != null)
                    {
                        foreach (UIElement target in panel.Children)
                        {
                            if (target is IHLCExtractionControl)
                            {
                                var control = target as IHLCExtractionControl;
                                yield return control;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 抽出条件対象から登録用抽出条件値を作成する
        /// </summary>
        private HLCRegisteredExtractionValue CreateRegisteredExtractionValue(HLCExtractionRuleResult result)
        {
            // RuleKey ties the value back to a control when the condition is reapplied; how Values
            // is laid out depends on Type.
            HLCRegisteredExtractionValue value = new HLCRegisteredExtractionValue();
            value.RuleKey = result.Rule.RuleKey;
            value.Values = new List<string>();
            switch (result.Rule.Type)
            {
                case HLCExtractionType.Combo:
                    value.Values.Add(result.Value);
                    break;
                case HLCExtractionType.HotImage:
                    value.Values.Add(result.Value);
                    break;
                // NumberRange stores start, then end, as strings; a null range stores no values.
                case HLCExtractionType.NumberRange:
                    if (result.NumberRange != null)
                    {
                        value.Values.Add(result.NumberRange.StartValue.ToString());
                        value.Values.Add(result.NumberRange.EndValue.ToString());
                    }
                    break;
                case HLCExtractionType.MultiCombo:
                case HLCExtractionType.FilterMultiCombo:
                    if (result.Values != null)
                    {
                        value.Values.AddRange(result.Values);
                    }
                    break;
                case HLCExtractionType.ImageCombo:
                    value.Values.Add(result.Value);
                    break;
                case HLCExtractionType.BinaryRadio:
                    value.Values.Add(result.Value);
                    break;
                // Date values come from the rule's own DateRule, not from the result's values.
                // BeforeDate, then AfterDate, is added, and each only when it has a value.
                case HLCExtractionType.Date:
                    if (result.Rule.DateRule != null)
                    {
                        if (result.Rule.DateRule.BeforeDate.HasValue)
                        {
                            value.Values.Add(result.Rule.DateRule.BeforeDate.Value.ToString());
                        }
                        if (result.Rule.DateRule.AfterDate.HasValue)
                        {
                            value.Values.Add(result.Rule.DateRule.AfterDate.Value.ToString());
                        }
                    }
                    break;
            }
            return value;
        }
        /// <summary>
        /// 抽出条件をAboutDocumentに変換する
        /// </summary>
        private List<IAboutDocument> CreateAboutDocuments(List<HLCRegisteredExtractionRule> rules)
        {
            // Wraps each saved rule's name in a document with one stored, non-analyzed "rule"
            // field, which the export dialog lists and later returns through doc.Get. A null list
            // gives an empty list.
            List<IAboutDocument> documents = new List<IAboutDocument>();
            if (rules == null)
            {
                return documents;
            }
            foreach (HLCRegisteredExtractionRule rule in rules)
            {
                FileSystemDocument document = new FileSystemDocument();
                document.Add(new FileSystemField("rule", rule.Name, DocumentField.FieldStore.All, DocumentField.FieldIndex.NotAnalyzed));
                documents.Add(document);
            }
            return documents;
        }

        /// <summary>
        /// 抽出条件をエクスポート
        /// </summary>
        private void menuExtractionExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 抽出条件選択
                var dialog = new AboutWpfControl.Dialogs.ListItemSelectionDialog();
                dialog.Width = 300;
                dialog.Height = 300;
                dialog.WindowTitle = "抽出条件の選択";
                dialog.Description = "エクスポートする抽出条件を選択してください。";
                dialog.Columns = new List<AboutPlugin.ColumnItem>() { 
                    new AboutPlugin.ColumnItem() { Name = "rule", Text = "抽出条件" }
                };
                // Offers every stored rule, including ones hidden for this application by
                // narrowing.
                dialog.Docs = this.CreateAboutDocuments(this.m_registeredSetting.Rules);
                dialog.buttonOK.Content = "エクスポート";
                var owner = Window.GetWindow(this);
                if (owner != null)
                {
                    dialog.Owner = owner;
                }
                // Continues only on OK with a non-null selection. An empty selection still writes
                // a file with no rules if a path is chosen.
                if (dialog.ShowDialog() == true && dialog.SelectedDocs != null)
                {
                    // 選択された抽出条件
                    var saveDialog = new System.Windows.Forms.SaveFileDialog();
                    saveDialog.FileName = "抽出条件";
                    saveDialog.Filter = "XMLファイル(*.xml)|*.xml|すべてのファイル(*.*)|*.*";
                    saveDialog.FilterIndex = 0;
                    saveDialog.Title = "保存先を選択してください";
                    saveDialog.RestoreDirectory = true;
                    if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        var saveSetting = new HLCRegisteredExtractionSetting();
                        saveSetting.Rules = new List<HLCRegisteredExtractionRule>();
                        foreach (var doc in dialog.SelectedDocs)
                        {
                            var name = doc.Get("rule");
                            // Selected names are matched back to stored rules by exact name, and a
                            // name no longer found is skipped.
                            var rule = this.m_registeredSetting.Rules.Find(s => s.Name == name);
                            if (rule != null)
                            {
                                saveSetting.Rules.Add(rule);
                            }
                        }

                        // The file is written through the application's ConfigManager with the
                        // chosen full path as its name, so its format is whatever that manager
                        // serializes; the dialog filter suggests .xml.
                        this.m_activeApplication.ConfigManager.Serialize(typeof(HLCRegisteredExtractionSetting), saveDialog.FileName, saveSetting);
                        ShowNormalMessage("抽出条件をエクスポートしました。");
                    }
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("抽出条件のエクスポートに失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("抽出条件のエクスポートに失敗しました。", ex);
            }
        }
        /// <summary>
        /// 抽出条件をインポート
        /// </summary>
        private void menuExtractionImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openDialog = new System.Windows.Forms.OpenFileDialog();
                openDialog.Title = "インポートする抽出条件ファイルを選択してください。";
                openDialog.RestoreDirectory = true;
                openDialog.CheckFileExists = true;
                openDialog.CheckPathExists = true;
                openDialog.Filter = "XMLファイル(*.xml)|*.xml|すべてのファイル(*.*)|*.*";
                openDialog.FilterIndex = 0;
                if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Reads the file with the same ConfigManager deserializer that export uses. A
                    // null result or missing Rules is reported to the user as a wrong file format.
                    var settings = (HLCRegisteredExtractionSetting)this.m_activeApplication.ConfigManager.Deserialize(typeof(HLCRegisteredExtractionSetting), openDialog.FileName);
                    if (settings == null || settings.Rules == null)
                    {
                        ShowNormalMessage("ファイルが読み込めませんでした。\r\nファイル形式が正しくありません。");
                        return;
                    }

                    // 同一名の抽出条件が既に登録されていないかチェック
                    var tmpName = string.Empty;
                    // Gathers the names that already exist, compared case-insensitively, into one
                    // comma-separated string for a single confirmation. Example: importing A, B
                    // and C while a and C exist shows "A, C".
                    foreach (var rule in settings.Rules)
                    {
                        if (this.m_registeredSetting.Rules.Exists(s => s.Name.Equals(rule.Name, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            if (tmpName.Length > 0)
                            {
                                tmpName += ", ";
                            }
                            tmpName += rule.Name;
                        }
                    }
                    if (tmpName.Length > 0)
                    {
                        // Answering No cancels the whole import, including the rules with new
                        // names.
                        if (CustomMessageBox.Show(string.Format("以下の抽出条件は既に存在しています。設定を上書きしますか？\r\n\r\n{0}", tmpName), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    // 抽出条件の追加（上書き）
                    foreach (var rule in settings.Rules)
                    {
                        // New names are appended as they are, keeping their LimitedAppKeys.
                        // Existing ones keep their stored name and take the imported values and
                        // keys. When two rules in the file share a name, the second overwrites the
                        // first, which was just added.
                        var saveRule = this.m_registeredSetting.Rules.Find(s => s.Name.Equals(rule.Name, StringComparison.CurrentCultureIgnoreCase));
                        if (saveRule == null)
                        {
                            this.m_registeredSetting.Rules.Add(rule);
                        }
                        else
                        {
                            saveRule.RuleValues = rule.RuleValues;
                            saveRule.LimitedAppKeys = rule.LimitedAppKeys;
                        }
                    }
                    // 保存して再描画
                    this.SaveRegisteredExtractionSetting();
                    this.LoadRegisteredExtractionRulesWithNarrowDown(this.m_registeredSetting);

                    ShowNormalMessage("抽出条件をインポートしました。");
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("抽出条件のインポートに失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("抽出条件のインポートに失敗しました。", ex);
            }
        }
        /// <summary>
        /// 登録されている抽出条件の選択
        /// </summary>
        private void listExtractionRule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Deselection, including the one caused by rule edits and list rebuilds, raises
                // nothing.
                if (this.listExtractionRule.SelectedItem == null)
                {
                    return;
                }
                this.OnRegisteredRuleSelectionChanged();
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("保存された抽出条件の選択処理に失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 抽出条件を解除する（追加抽出項目は解除しない）
        /// </summary>
        private void ClearExtractionRuleSelection()
        {
            // Clears the lead controls first, then every control in each action group.
            foreach (UIElement item in this.stackRules.Children)
            {
                if (item is IHLCExtractionControl)
                {
                    var control = item as IHLCExtractionControl;
                    control.Clear();
                }
            }

            foreach (UIElement item in this.stackActionRules.Children)
            {
                if (item is GroupBox)
                {
                    GroupBox groupBox = item as GroupBox;
                    Panel panel = groupBox.Content as Panel;
                    if (panel != null)
                    {
                        foreach (UIElement target in panel.Children)
                        {
                            if (target is IHLCExtractionControl)
                            {
                                var control = target as IHLCExtractionControl;
                                control.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the results of all action controls in panel order, nulls included. Unlike
        /// GetSelectedActionExtractionRuleResult it does no grouping by AppKey, and the change
        /// check compares this flat list.
        /// </summary>
        private List<HLCExtractionRuleResult> GetActionExtractionRuleResultList()
        {
            List<HLCExtractionRuleResult> results = new List<HLCExtractionRuleResult>();
            foreach (UIElement item in stackActionRules.Children)
            {
                if (item is GroupBox)
                {
                    GroupBox groupBox = item as GroupBox;
                    var panel = groupBox.Content as Panel;
                    if (panel != null)
                    {
                        foreach (UIElement target in panel.Children)
                        {
                            if (target is IHLCExtractionControl)
                            {
                                IHLCExtractionControl control = target as IHLCExtractionControl;
                                HLCExtractionRuleResult value = control.GetResult();
                                results.Add(value);
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// 保存行動抽出条件Rulesに変化があるか判別した結果の保存フィールド
        /// </summary>
        private List<HLCExtractionRuleResult> m_lastActionExtractionRuleResultList = new List<HLCExtractionRuleResult>();
        /// <summary>
        /// 保存行動抽出条件の設定値に変化があったかをチェックする。
        /// 前回チェックから変化があればTrue。
        /// </summary>
        private bool IsChangedActionExtractionRule() 
        {
            // An empty baseline or a different count counts as a change and replaces the baseline.
            // With no action controls both lists stay empty, so every call returns true.
            List<HLCExtractionRuleResult> results = this.GetActionExtractionRuleResultList();
            if (this.m_lastActionExtractionRuleResultList.Count == 0 ||
                this.m_lastActionExtractionRuleResultList.Count != results.Count)
            {
                this.m_lastActionExtractionRuleResultList = results;
                return true;
            }
            // Otherwise entries are compared pairwise in panel order with !=. That is reference
            // equality unless HLCExtractionRuleResult overloads the operator. The first mismatch
            // replaces the baseline and reports a change.
            for (int i = 0; i < this.m_lastActionExtractionRuleResultList.Count; i++)
            {
                if (this.m_lastActionExtractionRuleResultList[i] != results[i])
                {
                    this.m_lastActionExtractionRuleResultList = results;
                    return true;
                }
            }
            // Unchanged results leave the baseline as it is.
            return false;
        }

        /// <summary>
        /// 登録済抽出条件を抽出条件Controlに反映させる
        /// </summary>
        public void SetSelectedRegisteredRuleToExtractionControls()
        {
            // 抽出条件Controlを未選択状態に
            this.ClearExtractionRuleSelection();
            // Controls are cleared first, so with no selection the method leaves everything
            // cleared and returns.
            if (this.listExtractionRule.SelectedItem == null)
            {
                return;
            }
            HLCRegisteredExtractionRule rule = this.listExtractionRule.SelectedItem as HLCRegisteredExtractionRule;
            if (rule == null || rule.RuleValues == null)
            {
                // A selected item that is not a registered rule, or that has no values, throws, so
                // callers must catch.
                throw new Exception("抽出条件が設定されていません。");
            }
            // Each saved value goes to the lead control with the same RuleKey and, if there is
            // none, to a matching action control. A value whose RuleKey matches no control is
            // dropped silently.
            foreach (HLCRegisteredExtractionValue value in rule.RuleValues)
            {
                var flg = false;
                foreach (UIElement item in this.stackRules.Children)
                {
                    if (item is IHLCExtractionControl)
                    {
                        var control = item as IHLCExtractionControl;
                        if (control.Rule.RuleKey == value.RuleKey)
                        {
                            control.SetValue(value.Values);
                            flg = true;
                            break;
                        }
                    }
                }

                if (!flg)
                {
                    foreach (UIElement item in this.stackActionRules.Children)
                    {
                        if (item is GroupBox)
                        {
                            GroupBox groupBox = item as GroupBox;
                            Panel panel = groupBox.Content as Panel;
                            if (panel != null)
                            {
                                foreach (UIElement target in panel.Children)
                                {
                                    if (target is IHLCExtractionControl)
                                    {
                                        var control = target as IHLCExtractionControl;
                                        if (control.Rule.RuleKey == value.RuleKey)
                                        {
                                            control.SetValue(value.Values);
                                            flg = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 登録済抽出条件Controlの表示を制御
        /// </summary>
        private void ChangeVisibilityRegisteredRuleControl(bool show)
        {
            // Collapsed rather than Hidden, so the grid takes no layout space when no saved
            // condition fits.
            if (show)
            {
                this.gridRegisteredExtractions.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridRegisteredExtractions.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        private void ShowNormalMessage(string message)
        {
            try
            {
                // Message-box failures are logged and swallowed, so a display error never escapes
                // the handler that called this.
                CustomMessageBox.Show(message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("メッセージ表示エラー", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// エラーメッセージ表示
        /// </summary>
        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                // The exception's own message follows after a blank line. A null ex throws inside
                // the try and is logged instead of shown.
                CustomMessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception exception)
            {
                AboutUtil.LogWriter.WriteException("メッセージ表示エラー", exception, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 抽出条件を削除する
        /// </summary>
        private void menuDeleteRule_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs a selection and a stored rule list. The rule is removed by reference from
                // the full stored list, saved, and the filtered list is rebuilt, which drops the
                // selection.
                if (this.listExtractionRule.SelectedItem == null)
                {
                    return;
                }
                if (this.m_registeredSetting == null || this.m_registeredSetting.Rules == null)
                {
                    return;
                }
                HLCRegisteredExtractionRule rule = this.listExtractionRule.SelectedItem as HLCRegisteredExtractionRule;

                if (rule == null)
                {
                    return;
                }
                // Any answer other than No continues; with YesNo buttons that means Yes.
                if (CustomMessageBox.Show(string.Format("抽出条件[{0}]を削除します。\r\nよろしいですか？", rule.Name), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                this.m_registeredSetting.Rules.Remove(rule);
                this.SaveRegisteredExtractionSetting();
                this.LoadRegisteredExtractionRulesWithNarrowDown(this.m_registeredSetting);

            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("抽出条件の削除に失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("抽出条件の削除に失敗しました。", ex);
            }

        }

        /// <summary>
        /// 抽出条件をクリアする
        /// </summary>
        private void menuExtractionClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing also drops the registered selection. In on-change mode only
                // ExtractionRuleChanged is raised, even though the action controls were cleared as
                // well.
                this.ClearExtractionRuleSelection();
                // クリアすると登録済条件の選択値が解除される
                this.listExtractionRule.SelectedItem = null;
                //　ボタン抽出がFALSEの場合は選択時に抽出する
                if (!this.m_extractionSetting.ExtractByButton)
                {
                    this.OnExtractionRuleChanged();
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("抽出条件のクリアに失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("抽出条件のクリアに失敗しました。", ex);
            }
            
        }

        #region Change rowdefinition actionstackrules
        /// <summary>
        /// 抽出条件が展開されたら、抽出条件の高さを調整する
        /// </summary>
        private void expanderExtractionItems_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When expanded, the lead item row takes two star shares of the remaining height,
                // against one star for the action row when that row is a star row.
                this.rowDefinitionItems.Height = new GridLength(2, GridUnitType.Star);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 抽出条件が集約されたら、抽出条件の高さを調整する
        /// </summary>
        private void expanderExtractionItems_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                // Auto sizes the row to its content, which is the collapsed header; with Auto the
                // numeric value has no effect.
                this.rowDefinitionItems.Height = new GridLength(2, GridUnitType.Auto);
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// 抽出ボタンクリック
        /// </summary>
        private void buttonExtract_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does nothing unless button extraction is configured, the same mode in which the
                // extract-button border is visible.
                if (this.m_extractionSetting == null || !this.m_extractionSetting.ExtractByButton)
                {
                    return;
                }

                // The wait cursor covers the synchronous event handlers and is always reset in
                // finally, including after an error.
                Mouse.OverrideCursor = Cursors.Wait;
                // Only one event fires per click: ActionExtractionRuleChanged when the action
                // results differ from the last check, otherwise ExtractionRuleChanged. With no
                // action controls the check reports a change every time, so the action event is
                // the one raised.
                if (this.IsChangedActionExtractionRule())
                {
                    this.OnActionExtractionRuleChanged();
                }
                else
                {
                    this.OnExtractionRuleChanged();
                }
                return;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                AboutUtil.LogWriter.WriteException("抽出の実行に失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                this.ShowErrorMessage("抽出の実行に失敗しました。", ex);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region Change rowdefinition extractionstackrules
        /// <summary>
        /// 行動履歴抽出条件が展開されたら、行動履歴抽出条件の高さを調整する
        /// </summary>
        private void expanderActionItems_Expanded(object sender, RoutedEventArgs e)
        {
            // Called with true on expand, false on collapse; the height rule itself is in
            // AdjustmentHeightOfActionExtractionControl.
            AdjustmentHeightOfActionExtractionControl(expanded: true);
        }

        /// <summary>
        /// 行動履歴抽出条件が集約されたら、行動履歴抽出条件の高さを調整する
        /// </summary>
        private void expanderActionItems_Collapsed(object sender, RoutedEventArgs e)
        {
            AdjustmentHeightOfActionExtractionControl(expanded: false);

        }
        #endregion

        /// <summary>
        /// The action row is Auto when collapsed or when there are at most one group, and one star
        /// share with two or more groups expanded. Example: lead expanded and three groups expanded
        /// split the star space 2:1. Errors are swallowed.
        /// </summary>
        private void AdjustmentHeightOfActionExtractionControl(bool expanded)
        {
            try
            {
                if (m_extractionSetting == null || m_extractionSetting.ActionExtractionRules == null)
                {
                    return;
                }
                if (m_extractionSetting.ActionExtractionRules.Count <= 1 ||
                    expanded == false)
                {
                    rowDefinitionActionItems.Height = new GridLength(1, GridUnitType.Auto);
                }
                else
                {
                    rowDefinitionActionItems.Height = new GridLength(1, GridUnitType.Star);
                }
            }
            catch
            {
            }
        }

    }
}
