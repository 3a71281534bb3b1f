/*
 * Builds a configurable search panel and turns what the user enters into search requests. Load
 * stores the host plugin and module, reads the panel settings through the host's ConfigManager,
 * then creates one input control per configured input, places the search button, and shows up to
 * three library pickers when the host is an IAboutPluginPackage. Query joins the input controls'
 * own query pieces into one parenthesized AND expression. A search click raises
 * StartQueryWithPackage with a package of the chosen libraries when the host is a package, and
 * StartQuery otherwise. SearchViewerList fills the viewer menu, ActiveViewerModule selects an item
 * in it, and ChangeActiveSearchViewerEvent reports the selected item.
 */
using AboutContainer;
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Dialogs;
using AboutWpfControl.UserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl
{
    public partial class HLCSearchBox : UserControl, IAboutContainerSearchBox, IAboutContainerSearchBoxExtended
    {
        #region メンバ変数

        private Dictionary<string, object> m_parameters;
        /// <summary>
        /// Host set by Load. LoadConfig reads settings through it, and whether it is an
        /// IAboutPluginPackage decides both the library pickers in LoadElements and which event a
        /// search click raises.
        /// </summary>
        private IAboutPlugin m_application = null;
        private PluginModule m_pluginModule = null;

        // 検索ボックスの設定
        private HLCSearchBoxSetting m_searchBoxSetting = null;
        
        // 検索メニューの表示用機能一覧
        private List<PluginModuleSetting> m_searchViewerList = null;

        // 検索メニューの表示対象となる現在アクティブな機能
        private PluginModule m_activeSearchViewer = null;
        
        #endregion

        public HLCSearchBox()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// 検索式の文字列を取得する
        /// </summary>
        /// <returns></returns>
        private string GetQueryString()
        {
            // Walks the wrapInput children in display order. Children that are not
            // ISearchBoxInputControl, such as the search button in compact layout, are skipped.
            string expression = string.Empty;
            
            foreach (UIElement childElement in this.wrapInput.Children)
            {
                ISearchBoxInputControl inputControl = childElement as ISearchBoxInputControl;
                if (inputControl == null)
                {
                    continue;
                }

                string component = inputControl.GetQuery();

                // The separator goes in only between two non-empty pieces, so empty pieces leave
                // no dangling AND: pieces "", "A=1", "B=2" give "A=1 AND B=2".
                if (expression.Length > 0 && component.Length > 0)
                {
                    expression += " AND ";
                }

                expression += component;
            }

            if (expression.Length > 0)
            {
                // Wraps unless the text already starts with ( and ends with ): "A=1 AND B=2"
                // becomes "(A=1 AND B=2)", while a single piece "(A=1)" is kept as is. An empty
                // expression stays an empty string rather than becoming "()".
                if (!expression.StartsWith("(") || !expression.EndsWith(")"))
                {
                    expression = string.Format("({0})", expression);
                }
            }

            return expression;
        }

        /// <summary>
        /// 初期設定を行う
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="app"></param>
        /// <param name="pluginModule"></param>
        public void Load(object parent, IAboutPlugin app, PluginModule pluginModule)
        {
            // Order matters: both fields must be set before LoadConfig, which reads the settings
            // through m_application. LoadConfig must also run before LoadElements, which reads
            // m_searchBoxSetting straight away. Exceptions from LoadConfig reach the caller of
            // Load.
            this.m_application = app;
            this.m_pluginModule = pluginModule;

            this.LoadConfig();

            this.LoadElements();
        }

        /// <summary>
        /// 設定ファイル読み込み
        /// </summary>
        private void LoadConfig()
        {
            // With no host the method returns without loading anything, and m_searchBoxSetting
            // keeps its previous value.
            if (this.m_application == null)
            {
                return;
            }

            // This default file name is used when there is no module or its Config is empty;
            // otherwise the module's Config names the file.
            string configFile = "hlcsearchbox-settings.txt";

            // プラグインの設定ファイルを読み込む
            if (this.m_pluginModule != null &&
                !string.IsNullOrEmpty(this.m_pluginModule.Config))
            {
                configFile = this.m_pluginModule.Config;
            }

            // ファイルの存在をチェック
            if (this.m_application.ConfigManager.Exists(configFile))
            {
                // ファイルを読み込み
                try
                {
                    // Any deserialization error is rethrown as a new exception whose message names
                    // the file and carries only the inner message text. A missing file throws as
                    // well.
                    this.m_searchBoxSetting = (HLCSearchBoxSetting)this.m_application.ConfigManager.Deserialize(typeof(HLCSearchBoxSetting), configFile);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("検索ボックス用設定ファイル {0} の読込みに失敗しました。\r\n{1}",
                        configFile, ex.Message));
                }
            }
            // ファイルが無い場合はエラー
            else
            {
                throw new Exception(string.Format("検索ボックス用設定ファイル {0} が見つかりません。", configFile));
            }
        }

        /// <summary>
        /// コントロールの追加を行う
        /// </summary>
        private void LoadElements()
        {
            // 入力部クリア
            this.wrapInput.Children.Clear();

            // 詳細検索タイトル
            this.textDetailTitle.Text = this.m_searchBoxSetting.Title;

            // 検索対象タイトル
            if (!string.IsNullOrEmpty(this.m_searchBoxSetting.TargetTitle))
            {
                // The target title keeps its XAML text when the setting is null or empty. The
                // button label and the viewer menu title below follow the same rule.
                this.textTargetTitle.Text = this.m_searchBoxSetting.TargetTitle;
            }
            
            // 入力部
            if (this.m_searchBoxSetting.InputSettings == null ||
                this.m_searchBoxSetting.InputSettings.Count <= 0)
            {
                // With no configured inputs the input area is collapsed. The compact layout below
                // makes it visible again so it can hold the search button.
                this.wrapInput.Visibility = Visibility.Collapsed;
            }
            else
            {
                foreach (SearchBoxInputSetting inputSetting in this.m_searchBoxSetting.InputSettings)
                {
                    // 表示コントロールを追加
                    UserControl control = this.CreateSearchBoxInputControl(inputSetting);
                    // CreateSearchBoxInputControl returns null for input types it does not know,
                    // and those inputs are skipped, so they add nothing to Query.
                    if (control != null)
                    {
                        control.Margin = new Thickness(4);

                        ISearchBoxInputControl inputControl = control as ISearchBoxInputControl;
                        if (inputControl == null)
                        {
                            return;
                        }
                        // Each control gets its own setting before it is added, and the order in
                        // which controls are added sets the order of the pieces in Query.
                        inputControl.LoadControl(inputSetting);

                        this.wrapInput.Children.Add(control);
                    }
                }
            }

            // 検索ボタン
            Button buttonSearch = this.Resources["searchButtonResource"] as Button;
            // The search button is a single instance taken from the control's resources and added
            // to whichever panel the layout picks.
            if (buttonSearch == null)
            {
                return;
            }

            // 検索ボタンのラベルを変更
            if (!string.IsNullOrEmpty(this.m_searchBoxSetting.SearchButtonText))
            {
                StackPanel panel = buttonSearch.Content as StackPanel;
                // The label is expected as the second child of the button's StackPanel content.
                // Any other content shape leaves the label unchanged.
                if (panel != null && panel.Children.Count > 1)
                {
                    TextBlock textLabel = panel.Children[1] as TextBlock;
                    if (textLabel != null)
                    {
                        textLabel.Text = this.m_searchBoxSetting.SearchButtonText;
                    }
                }
            }

            // 検索ボタンの大きさを変更
            if (this.m_searchBoxSetting.SearchButtonWidth != null)
            {
                // Width is nullable in the setting; null keeps the width the button has in the
                // resource.
                buttonSearch.Width = this.m_searchBoxSetting.SearchButtonWidth.Value;
            }

            // ワイドUIにする場合
            if (this.m_searchBoxSetting == null || !this.m_searchBoxSetting.CompactLayoutOption)
            {
                // The wide layout (CompactLayoutOption false) puts the button in its own grid. The
                // compact layout hides that grid and appends the button to wrapInput after the
                // input controls, so it comes last.
                this.gridSearchBox.Visibility = Visibility.Visible;
                this.gridSearchBox.Children.Add(buttonSearch);
            }
            // コンパクトUIにする場合
            else
            {
                this.gridSearchBox.Visibility = Visibility.Collapsed;
                this.wrapInput.Visibility = Visibility.Visible;

                buttonSearch.Margin = new Thickness(4);
                this.wrapInput.Children.Add(buttonSearch);
            }

            // LibraryObjectsを参照する場合
            if (this.m_application is IAboutPluginPackage)
            {
                // stackLib holds the pickers themselves, while borderLib is shown only when there
                // are also inputs to separate them from.
                this.stackLib.Visibility = Visibility.Visible;
                // 検索対象コントロールの表示条件を若干修正
                this.borderLib.Visibility = this.m_searchBoxSetting.InputSettings == null ||
                    this.m_searchBoxSetting.InputSettings.Count <= 0 ? Visibility.Collapsed : Visibility.Visible;

                IAboutPluginPackage package = this.m_application as IAboutPluginPackage;

                // ライブラリ1
                this.comboLib1.ItemsSource = package.Applications;

                // Any error from selecting the first library is swallowed. comboLib2 and comboLib3
                // get no initial selection, so they count toward a search only after the user
                // picks an item.
                try
                {
                    this.comboLib1.SelectedIndex = 0;
                }
                catch { }


                // 台数指定無し or 2台以上
                bool infinity = (this.m_searchBoxSetting.LibraryCount == 0);

                // ライブラリ2
                if (infinity || this.m_searchBoxSetting.LibraryCount >= 2)
                {
                    // LibraryCount 0 means no limit and shows all three pickers; otherwise the
                    // count caps them. For example, 1 collapses pickers 2 and 3, 2 collapses only
                    // picker 3, and 3 or more keeps all three.
                    this.comboLib2.ItemsSource = package.Applications;
                }
                else
                {
                    this.comboLib2.Visibility = Visibility.Collapsed;
                }

                // ライブラリ3
                if (infinity || this.m_searchBoxSetting.LibraryCount >= 3)
                {
                    this.comboLib3.ItemsSource = package.Applications;
                }
                else
                {
                    this.comboLib3.Visibility = Visibility.Collapsed;
                }

                // 対象ライブラリ選択肢を非表示にする場合
                if (this.m_searchBoxSetting.HideLibrarySelection)
                {
                    // This collapses the whole stack but not the individual combos, so
                    // buttonSearch_Click still reads them, and comboLib1 keeps its first item.
                    this.stackLib.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.stackLib.Visibility = Visibility.Collapsed;
                this.borderLib.Visibility = Visibility.Collapsed;
            }

            // 検索メニューの表示
            if (this.m_searchBoxSetting == null ||
                this.m_searchBoxSetting.SearchViewerMenu == null)
            {
                // No SearchViewerMenu setting hides the viewer menu. Its items are supplied
                // separately through SearchViewerList.
                this.stackSearchViewer.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.stackSearchViewer.Visibility = Visibility.Visible;

                // タイトルを設定
                if (!string.IsNullOrEmpty(this.m_searchBoxSetting.SearchViewerMenu.Text))
                {
                    this.textSearchViewerTitle.Text = this.m_searchBoxSetting.SearchViewerMenu.Text;
                }

                // 幅を設定
                if (this.m_searchBoxSetting.SearchViewerMenu.Width != null)
                {
                    this.comboSearchViewer.Width = this.m_searchBoxSetting.SearchViewerMenu.Width.Value;
                }
            }
        }

        /// <summary>
        /// コントロール作成
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private UserControl CreateSearchBoxInputControl(SearchBoxInputSetting setting)
        {
            UserControl control = null;

            // Maps each known input type to its control; any other value returns null.
            switch (setting.InputType)
            {
                case SearchBoxInputType.Text:
                    control = new SearchBoxTextControl();
                    break;
                case SearchBoxInputType.ComboBox:
                    control = new SearchBoxComboBoxControl();
                    break;
                case SearchBoxInputType.MultiComboBox:
                    control = new SearchBoxMultiComboBoxControl();
                    break;
                default:
                    control = null;
                    break;
            }

            return control;
        }

        /// <summary>
        /// 検索処理の開始
        /// </summary>
        public event EventHandler StartQuery;

        /// <summary>
        /// 検索開始イベントを起動する
        /// </summary>
        private void OnStartQuery()
        {
            // The event is raised only when there are subscribers, so with none a click on a
            // non-package host does nothing.
            if (this.StartQuery != null)
            {
                this.StartQuery(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 次へ
        /// </summary>
        public event EventHandler StartQueryNext;
        
        /// <summary>
        /// 前へ
        /// </summary>
        public event EventHandler StartQueryPrev;
        
        /// <summary>
        /// 検索状況移動ボタン表示有無
        /// </summary>
        /// <param name="vibible"></param>
        public void SetQueryMoveState(bool vibible)
        {
        }

        /// <summary>
        /// 検索条件
        /// </summary>
        public string Query
        {
            get
            {
                // Computed on every read from the current contents of the input controls, so it
                // reflects edits made since the last search.
                return this.GetQueryString();
            }
        }

        /// <summary>
        /// パラメータ
        /// </summary>
        public Dictionary<string, object> Parameters
        {
            get
            {
                return this.m_parameters;
            }
        }

        /// <summary>
        /// 検索処理の開始イベント
        /// </summary>
        public event StartQueryWithPackageEventHandler StartQueryWithPackage;

        /// <summary>
        /// 検索処理開始イベントを起動する
        /// </summary>
        private void OnStartQueryWithPackage(IAboutPluginPackage package)
        {
            if (this.StartQueryWithPackage != null)
            {
                this.StartQueryWithPackage(this, package);
            }
        }

        /// <summary>
        /// 検索ボタンのクリックイベント
        /// このイベントの場合は一旦画面非表示としない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            // パッケージの場合にはライブラリ検索が行われたことに書き換える
            if (this.m_application is IAboutPluginPackage)
            {
                // 疑似パッケージを作成し対象とするライブラリのみ格納する
                PseudoPluginPackage package = new PseudoPluginPackage();

                // comboLib1 counts whenever it has a selection. comboLib2 and comboLib3 must also
                // be Visible, so pickers collapsed by LibraryCount are ignored. Selected plugins
                // are added in picker order, 1 then 2 then 3.
                if (this.comboLib1.SelectedIndex >= 0)
                {
                    package.AddApplication(this.comboLib1.SelectedItem as IAboutPlugin);
                }

                if (this.comboLib2.Visibility == Visibility.Visible &&
                    this.comboLib2.SelectedIndex >= 0)
                {
                    package.AddApplication(this.comboLib2.SelectedItem as IAboutPlugin);
                }

                if (this.comboLib3.Visibility == Visibility.Visible &&
                    this.comboLib3.SelectedIndex >= 0)
                {
                    package.AddApplication(this.comboLib3.SelectedItem as IAboutPlugin);
                }

                // 作成したパッケージを検索開始イベントで渡す
                // 元となるライブラリは分からないので本処理で指定しておく必要がある (テーブル名などはここから引っ張られる)
                package.BaseApplication = this.m_application;
                package.Load(this.m_application.AppPath);

                // BaseApplication is set and the package is loaded from the host's AppPath before
                // the event fires, so handlers receive a loaded package. With no picker selected,
                // the package is still sent with no applications added.
                this.OnStartQueryWithPackage(package);
            }
            else
            {
                this.OnStartQuery();
            }
        }
        
        /// <summary>
        /// 検索メニューの表示用機能一覧
        /// </summary>
        public List<PluginModuleSetting> SearchViewerList
        {
            get
            {
                return this.m_searchViewerList;
            }
            set
            {
                // Stores the list and immediately makes it the viewer combo's items. Set it before
                // ActiveViewerModule, because selecting the active item needs ItemsSource.
                this.m_searchViewerList = value;

                // 一覧をセット
                this.SetSearchViewerList(value);
            }
        }

        /// <summary>
        /// 検索メニューの表示用機能一覧をコンボボックスにセット
        /// </summary>
        /// <param name="list"></param>
        private void SetSearchViewerList(List<PluginModuleSetting> list)
        {
            try
            {
                // A failure is logged with this method's type and name and is not rethrown.
                comboSearchViewer.ItemsSource = list;
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("検索ボックスのメニュー表示機能の初期設定に失敗しました。", ex,
                    string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 検索メニューの表示対象となる現在アクティブな機能
        /// </summary>
        public PluginModule ActiveViewerModule
        {
            get
            {
                return this.m_activeSearchViewer;
            }
            set
            {
                // The field is stored even when no matching item is found or the list has not been
                // set yet.
                this.m_activeSearchViewer = value;

                // アクティブアイテムを設定
                this.SetActiveSearchViewer(value);
            }
        }
        
        /// <summary>
        /// メニューコンボボックスにアクティブアイテムを設定
        /// </summary>
        /// <param name="module"></param>
        private void SetActiveSearchViewer(PluginModule module)
        {
            try
            {
                // Returns without selecting anything while the list is not set; the setter has
                // already stored the module.
                if (comboSearchViewer.ItemsSource == null)
                {
                    return;
                }

                System.Collections.Generic.IEnumerable<PluginModuleSetting> items
                    = this.comboSearchViewer.ItemsSource as System.Collections.Generic.IEnumerable<PluginModuleSetting>;

                if (items == null)
                {
                    return;
                }

                foreach (PluginModuleSetting setting in items)
                {
                    // A module with an empty Key matches on Type, otherwise on Key, both compared
                    // case-insensitively under the current culture. For example, Key "Viewer"
                    // matches a setting with Key "viewer" whatever their Types. A null module
                    // throws inside the try and is only logged.
                    bool matched = false;

                    // 型式で一致を確認する
                    matched = string.IsNullOrEmpty(module.Key) ? module.Type.Equals(setting.Type, StringComparison.CurrentCultureIgnoreCase) : module.Key.Equals(setting.Key, StringComparison.CurrentCultureIgnoreCase);

                    // 一致している場合はアクティブアイテムに設定する
                    if (matched)
                    {
                        // Only the first match is selected. Changing SelectedItem fires the
                        // combo's SelectionChanged, so this path can also raise
                        // ChangeActiveSearchViewerEvent.
                        this.comboSearchViewer.SelectedItem = setting;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("検索ボックスのメニュー表示の切替えに失敗しました。", ex,
                    string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 検索メニューの表示対象となる現在アクティブな機能を変更するイベント
        /// </summary>
        public event ChangeActiveSearchViewerEventHandler ChangeActiveSearchViewerEvent;

        /// <summary>
        /// 検索メニューの表示対象となる現在アクティブな機能を変更するイベントを起動する
        /// </summary>
        private void OnChangeActiveSearchViewerEvent(PluginModuleSetting setting)
        {
            if (this.ChangeActiveSearchViewerEvent != null)
            {
                this.ChangeActiveSearchViewerEvent(this, setting);
            }
        }

        /// <summary>
        /// 検索メニュー コンボボックス変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboSearchViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, as when no item is chosen, raises no event.
                if (this.comboSearchViewer.SelectedItem == null)
                {
                    return;
                }

                PluginModuleSetting setting = this.comboSearchViewer.SelectedItem as PluginModuleSetting;
                if (setting == null)
                {
                    return;
                }

                // アクティブな検索表示が指定されたイベントを起動する
                this.OnChangeActiveSearchViewerEvent(setting);
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("メニュー変更時の処理に失敗しました。", ex,
                    string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodBase.GetCurrentMethod().Name));

                // Unlike the other handlers here, a failure is both logged and shown to the user,
                // with the full exception text appended to the message.
                Dialogs.WPFCustomMessageBox.CustomMessageBox.Show("メニュー変更時の処理に失敗しました。" + ex,
                    CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
