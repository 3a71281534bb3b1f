using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AboutWpf;
using AboutPlugin;

namespace AboutWpfControl {
    /// <summary>
    /// テーブル情報を提供するクラス
    /// </summary>
    public class HLCTableInfo {
        /// <summary>
        /// 項目群情報
        /// </summary>
        public HLCBringFieldInfo BringFieldInfo { get; set; }
        /// <summary>
        /// 呼び出し元プラグイン
        /// </summary>
        public IAboutPlugin Application { get; set; }
        /// <summary>
        /// 関連資料表示用データを格納するディクショナリ
        /// </summary>
        public Dictionary<string, List<DataRow>> BaseDic { get; set; }
        /// <summary>
        /// 関連資料表示用データで絞り込みをしているディクショナリ
        /// </summary>
        public Dictionary<string, List<DataRow>> NarrowedDic { get; set; }
        /// <summary>
        /// 対象とするテーブル
        /// </summary>
        public DataTable BaseTable { get; set; }
        /// <summary>
        /// 検索機能をラッピングした AboutSearcher
        /// </summary>
        public IAboutSearcher Searcher { get; set; }
        /// <summary>
        /// Index情報で抽出するかの判定フラグ
        /// </summary>
        public bool UseIndexOfDocument { get; set; }
        /// <summary>
        /// Plain flag; the shown code sets no default, so it is false unless it is set.
        /// </summary>
        public bool IsExpand { get; set; }
    }

    /// <summary>
    /// 文書への登録を行うコマンドの情報
    /// </summary>
    public class HLCDocumentCommand {
        /// <summary>
        /// Serialized as a public field, not a property. XmlSerializer handles both the same way.
        /// </summary>
        public PluginModule Module;
        /// <summary>
        /// 実行ファイル
        /// </summary>
        public string Path;
        /// <summary>
        /// 実行ファイルの試行環境の向け先プロファイル
        /// </summary>
        public string Profile;
        /// <summary>
        /// 実行するコマンドリスト
        /// </summary>
        public List<HLCCommandItem> Commands;
    }
    /// <summary>
    /// 固定文面を扱うプラグインを実行する設定
    /// </summary>
    public class HLCPluginCommand {
        /// <summary>
        /// コマンドキーの名前
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 実行ファイルのパス
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// プラグイン作成モードかの判定
        /// </summary>
        public bool CreateMode { get; set; }
        /// <summary>
        /// 実行前に実行状態を表示するかどうかの判定
        /// </summary>
        public bool ShowCheckMessage { get; set; }
    }
    /// <summary>
    /// 文書へ登録するコマンドの情報
    /// </summary>
    public class HLCCommandItem {
        /// <summary>
        /// Each item pairs a commander with an optional publisher setting and the text used in its
        /// dialog.
        /// </summary>
        public string Commander { get; set; }
        public HLCPublisherSetting Publisher { get; set; }
        public string DialogDescription { get; set; }
        public string DialogContentLabel { get; set; }
    }
    /// <summary>
    /// 「発行」の際に用いる設定の情報
    /// </summary>
    public class HLCPublisherSetting {
        /// <summary>
        /// Name and Arg are plain strings; nothing in this file parses Arg.
        /// </summary>
        public string Name { get; set; }
        public string Arg { get; set; }
    }
    /// <summary>
    /// ビューを扱うためのアプリケーション設定
    /// </summary>
    public class HLCViewSetting {
        /// <summary>
        /// ユーザー設定ダイアログボタンなどの共通ボタンの表示設定情報
        /// </summary>
        public List<CommandButton> Commands { get; set; }
        /// <summary>
        /// 表示ビューで実行する文書用コマンドの情報
        /// </summary>
        public HLCDocumentCommand DocumentCommand { get; set; }
        /// <summary>
        /// 表示ビューで実行する固定文面ビュープラグイン用コマンドの情報
        /// </summary>
        public List<HLCPluginCommand> PluginCommands { get; set; }
        /// <summary>
        /// リードリスト・アクションリストをマルチライン表示するかの判定フラグ
        /// </summary>
        public bool IsListMultiLine { get; set; }
        /// <summary>
        /// リードリスト・アクションリストで表示する項目群の設定
        /// </summary>
        public HLCFieldSetting FieldSetting { get; set; }
        /// <summary>
        /// 抽出指定をする項目群の設定
        /// </summary>
        public HLCExtractionSetting ExtractionSetting { get; set; }
        /// <summary>
        /// アクション情報の AppKey リスト
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("AppKey")]
        public List<String> ActionAppKeys { get; set; }
        /// <summary>
        /// When this list has at least one entry, it takes precedence over ActionAppKeys in
        /// JudgeActionLibrary.
        /// </summary>
        public List<HLCLibraryInfo> ActionLibraryInfo { get; set; }
        /// <summary>
        /// リード情報の AppKey リスト
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("AppKey")]
        public List<String> LeadAppKeys { get; set; }
        /// <summary>
        /// When this list has at least one entry, it takes precedence over LeadAppKeys in
        /// JudgeLeadLibrary.
        /// </summary>
        public List<HLCLibraryInfo> LeadLibraryInfo { get; set; }
        /// <summary>
        /// 開始時に詳細枠を非表示にするかの判定フラグ
        /// </summary>
        public bool HideDetailGridOnStart { get; set; }
        /// <summary>
        /// コマンドボタンに挿入するセパレーターを表示するかの判定フラグ
        /// </summary>
        public bool IsVisibleCommandButtonSeparator { get; set; }
        /// <summary>
        /// アクションとの紐付け時にリードリストを１行だけにするかの判定フラグ
        /// </summary>
        public bool SingleLeadAtActionList { get; set; }
        /// <summary>
        /// テキストファイルにコピーを行うことを禁止するかの判定フラグ
        /// </summary>
        public bool IsDisabledClipboardCopy { get; set; }
        /// <summary>
        /// アクションからリードを探すことを許容するかの判定フラグ
        /// </summary>
        public bool CanExtractionFromAction { get; set; }
        /// <summary>
        /// A non-empty ActionLibraryInfo fully replaces ActionAppKeys; the two lists are never
        /// merged. A key listed only in ActionAppKeys is ignored once any ActionLibraryInfo entry
        /// exists. Keys are compared with ordinal, case-sensitive equality. Returns false when both
        /// lists are null or empty.
        /// </summary>
        public bool JudgeActionLibrary(string appKey) {
            if (ActionLibraryInfo != null && ActionLibraryInfo.Count > 0) {
                // Exists returns false when no entry matches.
                return ActionLibraryInfo.Exists((s) => s.AppKey == appKey);
            } else {
                return ActionAppKeys != null && ActionAppKeys.Contains(appKey);
            }
        }
        /// <summary>
        /// Same precedence as JudgeActionLibrary: a non-empty LeadLibraryInfo hides LeadAppKeys
        /// completely.
        /// </summary>
        public bool JudgeLeadLibrary(string appKey) {
            if (LeadLibraryInfo != null && LeadLibraryInfo.Count > 0) {
                return LeadLibraryInfo.Exists((s) => s.AppKey == appKey);
            } else {
                // The null check stops Contains from throwing when only LeadLibraryInfo is absent
                // and LeadAppKeys was never given in the XML.
                return LeadAppKeys != null && LeadAppKeys.Contains(appKey);
            }
        }
        /// <summary>
        /// Only HLCLibraryInfo entries carry UseDocumentIndex, so a library configured only through
        /// LeadAppKeys always yields false here. When the same AppKey appears more than once, Find
        /// returns the first entry and its flag wins.
        /// </summary>
        public bool JudgeLeadLibraryUsingDocumentIndex(string appKey) {
            if (LeadLibraryInfo == null || LeadLibraryInfo.Count <= 0) {
                return false;
            }
            // Find returns null when no entry matches, which the next check handles.
            var data = LeadLibraryInfo.Find((s) => s.AppKey == appKey);
            if (data == null) {
                return false;
            }
            return data.UseDocumentIndex;
        }
        /// <summary>
        /// Action-side counterpart of JudgeLeadLibraryUsingDocumentIndex, with the same rules:
        /// false when the list is null or empty or has no match, and the first duplicate wins.
        /// </summary>
        public bool JudgeActionLibraryUsingDocumentIndex(string appKey) {
            if (ActionLibraryInfo == null || ActionLibraryInfo.Count <= 0) {
                return false;
            }
            var data = ActionLibraryInfo.Find((s) => s.AppKey == appKey);
            if (data == null) {
                return false;
            }
            return data.UseDocumentIndex;
        }
    }
    /// <summary>
    /// ユーザーごとにカスタマイズ設定を行うための設定ファイル
    /// </summary>
    public class HLCUserSetting {
        /// <summary>
        /// 項目群の表示を切り替えるための NPFieldInfo リスト
        /// </summary>
        public List<NPFieldInfo> ViewFields { get; set; }
    }

    /// <summary>
    /// One entry per library. It lets the Judge methods also read a per-library UseDocumentIndex,
    /// which the plain AppKey lists cannot carry.
    /// </summary>
    public class HLCLibraryInfo {
        public string AppKey { get; set; }
        public bool UseDocumentIndex { get; set; }
    }
    /// <summary>
    /// 項目群表示を行うための情報
    /// </summary>
    public class HLCBringFieldInfo : NPFieldInfo {
        /// <summary>
        /// 項目群を持つテーブルを特定するための AppKey
        /// </summary>
        public string AppKey { get; set; }
        /// <summary>
        /// 対象ファイルと項目群テーブルとを突合する対象ファイル側の項目名
        /// </summary>
        public string MatchingField { get; set; }
        /// <summary>
        /// 対象ファイルと項目群テーブルとを突合する対象ファイル側の項目名
        /// （アクション用）
        /// </summary>
        private string m_actionMatchingField;
        /// <summary>
        /// When the stored value is null or empty, the getter copies the current MatchingField into
        /// the backing field and returns it. After the first read the value is pinned, so a later
        /// change to MatchingField no longer carries over. Because XmlSerializer reads this getter
        /// when writing, the saved XML holds the MatchingField value even when no action field was
        /// set.
        /// </summary>
        public string ActionMatchingField {
            get {
                if (string.IsNullOrEmpty(m_actionMatchingField)) {
                    m_actionMatchingField = MatchingField;
                }
                return m_actionMatchingField;
            }
            set {
                m_actionMatchingField = value;
            }
        }
        /// <summary>
        /// 突合条件の情報を持つ AlertRule リスト
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("MatchingRule")]
        public List<AlertRule> MatchingRules { get; set; }

        /// <summary>
        /// 詳細枠に表示する項目群テーブルの情報を持つ NPFieldInfo リスト
        /// </summary>
        public List<NPFieldInfo> DetailFields { get; set; }
        /// <summary>
        /// Stored as the enum member name in XML, so renaming a member breaks existing setting
        /// files.
        /// </summary>
        public HLCBringFieldOutputType OutputType { get; set; }
        /// <summary>
        /// 並び替え条件とする項目名
        /// </summary>
        private string m_orderField;
        /// <summary>
        /// Same pinning fallback as ActionMatchingField, but to CalclationField. If CalclationField
        /// is still empty on the first read, the empty string is stored. The fallback then runs
        /// again on each read until a non-empty value is set.
        /// </summary>
        public string OrderField {
            get {
                if (string.IsNullOrEmpty(m_orderField)) {
                    m_orderField = CalclationField;
                }
                return m_orderField;
            }
            set {
                m_orderField = value;
            }
        }
        /// <summary>
        /// Stored by member name in XML, as with OutputType.
        /// </summary>
        public HLCExtractionOrderType OrderType { get; set; }
        /// <summary>
        /// 並び替えを行う場合に数値と判定させるかのフラグ
        /// </summary>
        public bool IsOrderNumeric { get; set; }
        /// <summary>
        /// ブランクを除いた表示にするかのフラグ
        /// </summary>
        public bool WithoutBlank { get; set; }
        /// <summary>
        /// 集計対象項目を空文字で初期化する
        /// </summary>
        public HLCBringFieldInfo() {
            // Starts as an empty string, not null, so OrderField falls back to "" when neither is
            // configured. XmlSerializer runs this constructor before applying the XML, so a
            // CalclationField element in the file overwrites this value.
            CalclationField = string.Empty;
        }
        /// <summary>
        /// 集計する対象となる項目
        /// </summary>
        public string CalclationField { get; set; }
        /// <summary>
        /// 対象ファイルと項目群テーブルの紐付け成功時のデフォルト項目
        /// </summary>
        public string DefaultMatchedValue { get; set; }
        /// <summary>
        /// アクションを表示しないかのフラグ
        /// </summary>
        public bool HideActionList { get; set; }
        /// <summary>
        /// Plain flag, false unless given in the XML.
        /// </summary>
        public bool IsExpand { get; set; }
        /// <summary>
        /// 対象ファイル項目が出力をする際の Text 項目のフィールド名
        /// Field + _Valueにする
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string MatchedValueField {
            // Derived on every read and never stored, because of XmlIgnore. Example: Field
            // "Status" gives "Status_Value". A null or empty Field gives an empty string rather
            // than "_Value".
            get {
                if (string.IsNullOrEmpty(Field)) {
                    return string.Empty;
                } else {
                    return String.Format("{0}_Value", Field);
                }
            }
        }
    }

    /// <summary>
    /// 項目群の識別を行うための情報
    /// </summary>
    public class HLCIdentificationInfo {
        /// <summary>
        /// 識別を行うための項目名
        /// </summary>
        public string IdentificationField { get; set; }
        /// <summary>
        /// 識別対象の値リスト
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Value")]
        public List<string> IdentificationValues { get; set; }
    }
    /// <summary>
    /// リードリスト・アクションリストで表示する項目群を扱うための情報
    /// </summary>
    public class HLCFieldSetting {
        /// <summary>
        /// リードリストのみ、アクションリストのみで表示する項目が異なる場合に結合しないのフラグ
        /// </summary>
        public bool IsDisabledMergingLeadInfo { get; set; }
        /// <summary>
        /// 登録する項目群の情報を持つ NPFieldInfo リスト
        /// </summary>
        public List<NPFieldInfo> ViewFields { get; set; }
        /// <summary>
        /// グループ設定の情報
        /// </summary>
        public List<NPGroupField> GroupFields { get; set; }
        /// <summary>
        /// グルーピングを表示するかフラグ
        /// </summary>
        public bool ShowGroupFields { get; set; }
        /// <summary>
        /// リードリストと実際に文書を見ることでできる関連資料の情報を結合するための設定
        /// </summary>
        public HLCMergeSetting MergeSetting { get; set; }
        /// <summary>
        /// 他テーブルの値を追加で表示するための情報
        /// </summary>
        public List<HLCBringFieldInfo> BringFields { get; set; }
        /// <summary>
        /// 詳細枠上部のタイトル部分で表示する項目名の情報
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Field")]
        public List<string> DetailTitleFields { get; set; }
        /// <summary>
        /// リードリスト・アクションリストでソートする条件の情報
        /// </summary>
        public List<AboutWpf.FieldSortRule> SortRules { get; set; }
        /// <summary>
        /// リードリスト・アクションリストで警報を表示する条件の情報
        /// </summary>
        public List<AboutWpf.AlertRule> AlertRules { get; set; }
        /// <summary>
        /// 表示する言語の情報
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Plain string; nothing in this file derives a default for it.
        /// </summary>
        public string CheckedColumnHeader { get; set; }
    }
    /// <summary>
    /// リードリストと関連資料情報のファイル名を比較するための情報
    /// </summary>
    public class HLCMergeSetting {
        /// <summary>
        /// 統合を行うための項目
        /// </summary>
        public string MergeTargetField { get; set; }
        /// <summary>
        /// 並び順
        /// </summary>
        public MergedListConfigure.MergeOrderType MergeTargetOrderType { get; set; }
    }
    /// <summary>
    /// アクション抽出中に抽出指定を行うための設定
    /// </summary>
    public class HLCSearchBoxSetting {
        /// <summary>
        /// Settingに表示するタイトルの情報
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 左上に表示するタイトルの情報
        /// </summary>
        public string TargetTitle { get; set; }
        /// <summary>
        /// 検索に利用する条件情報の値
        /// </summary>
        public List<SearchBoxInputSetting> InputSettings { get; set; }
        /// <summary>
        /// データベースを増やした場合の個数情報の値
        /// </summary>
        public List<SearchBoxRecordedInfo> RecordedValues { get; set; }
        /// <summary>
        /// データベースの数
        /// </summary>
        public int LibraryCount { get; set; }
        /// <summary>
        /// 入力欄を横に表示するかのフラグ
        /// </summary>
        public bool CompactLayoutOption { set; get; }
        /// <summary>
        /// 検索ボタンの表示文字
        /// </summary>
        public string SearchButtonText { set; get; }
        /// <summary>
        /// 検索ボタンの横幅
        /// </summary>
        public int? SearchButtonWidth { set; get; }
        /// <summary>
        /// 抽出対象ライブラリを非表示とするかのフラグ
        /// </summary>
        public bool HideLibrarySelection { get; set; }
        /// <summary>
        /// 検索ビューワのメニュー
        /// </summary>
        public SearchBoxSearchViewerMenu SearchViewerMenu { get; set; }
    }
    /// <summary>
    /// 検索ビューワのメニュー
    /// </summary>
    public class SearchBoxSearchViewerMenu {
        /// <summary>
        /// 検索ビューワのメニュー文字
        /// </summary>
        public string Text { set; get; }
        /// <summary>
        /// 検索ビューワのメニュー横幅
        /// </summary>
        public int? Width { set; get; }
    }
    /// <summary>
    /// ライブラリごとの使用状況の情報
    /// </summary>
    public class SearchBoxRecordedInfo {
        /// <summary>
        /// タイトルの情報
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Values recorded per title; each value pairs an InputKey with its entered value.
        /// </summary>
        public List<SearchBoxRecordedValue> SearchBoxRecordedValues { get; set; }
    }
    /// <summary>
    /// ライブラリごとの使用状況の情報
    /// </summary>
    public class SearchBoxRecordedValue {
        /// <summary>
        /// Plain strings; nothing in this file checks that InputKey matches a
        /// SearchBoxInputSetting.InputKey.
        /// </summary>
        public string InputKey { get; set; }
        public string InputValue { get; set; }
    }
    /// <summary>
    /// アクション抽出中に抽出指定を行うための情報
    /// </summary>
    public class SearchBoxInputSetting {
        /// <summary>
        /// 抽出指定用のキー
        /// </summary>
        public string InputKey { get; set; }
        /// <summary>
        /// 抽出対象の項目名
        /// </summary>
        public string TargetField { get; set; }
        /// <summary>
        /// 入力タイプ
        /// </summary>
        public SearchBoxInputType InputType { get; set; }
        /// <summary>
        /// 初期値
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// タイトル表示
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// コントロール全体の横幅
        /// </summary>
        public int ControlWidth { get; set; }
        /// <summary>
        /// 左側タイトルの横幅
        /// </summary>
        public int TitleWidth { get; set; }
        /// <summary>
        /// 右側入力欄の横幅
        /// </summary>
        public int InputWidth { get; set; }
        /// <summary>
        /// コンボボックス項目
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Item")]
        public List<string> SelectionItems { get; set; }
        /// <summary>
        /// SelectionItems 0番目から見て、何番目から指定可能とするかを表す。
        /// 例）「2」を設定した場合、SelectionItems 2番目以降で指定可能とする。
        /// </summary> 
        public int ComboBoxInputStartIndex { get; set; }
    }
    /// <summary>
    /// 抽出方法について深くしていするための情報
    /// </summary>
    public class HLCExtractionSetting {
        /// <summary>
        /// リードリスト抽出画面のタイトル
        /// </summary>
        public string LeadExtractionTitle { get; set; }
        /// <summary>
        /// アクションリスト抽出画面のタイトル
        /// </summary>
        public string ActionExtractionTitle { get; set; }
        /// <summary>
        /// ボタンで抽出を行うかの判定フラグ
        /// </summary>
        public bool ExtractByButton { get; set; }
        /// <summary>
        /// Plain flag, false unless given in the XML.
        /// </summary>
        public bool HideControlOnStart { get; set; }
        /// <summary>
        /// General rules, kept apart from the per-library rules in ActionExtractionRules.
        /// </summary>
        public List<HLCExtractionRule> ExtractionRules { get; set; }
        /// <summary>
        /// Each entry is keyed by AppKey and holds its own nested HLCExtractionRule list.
        /// </summary>
        public List<HLCActionExtractionRule> ActionExtractionRules { get; set; }
        /// <summary>
        /// 抽出中の検索ボタンで説明文を画像上に表示するかの判定フラグ
        /// </summary>
        public bool ShowDescriptionAtImage { get; set; }
    }
    /// <summary>
    /// アクションごとに項目設定を行う時の情報
    /// </summary>
    public class HLCActionExtractionRule {
        /// <summary>
        /// 対象ファイルとして表示するライブラリの SystemKey
        /// </summary>
        public string AppKey { get; set; }
        /// <summary>
        /// 抽出画面に表示するダイアログタイトル
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 登録する抽出条件の情報を持った HLCExtractionRule リスト
        /// </summary>
        public List<HLCExtractionRule> ExtractionRules { get; set; }

        /// <summary>
        /// 対象ファイルとして表示するライブラリアイコン
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Media.Imaging.BitmapImage IconImage { get; set; }
    }
    public class HLCRegisteredExtractionSetting {
        public List<HLCRegisteredExtractionRule> Rules { get; set; }
        /// <summary>
        /// Rules is never null right after construction, so callers can add rules straight away. A
        /// null Rules is still possible if it is set to null later.
        /// </summary>
        public HLCRegisteredExtractionSetting() {
            Rules = new List<HLCRegisteredExtractionRule>();
        }
    }
    /// <summary>
    /// Unlike HLCRegisteredExtractionSetting, this class has no constructor, so RuleValues and
    /// LimitedAppKeys stay null when the XML omits them.
    /// </summary>
    public class HLCRegisteredExtractionRule {
        public string Name { get; set; }
        public List<HLCRegisteredExtractionValue> RuleValues { get; set; }
        public List<String> LimitedAppKeys { get; set; }
    }
}
