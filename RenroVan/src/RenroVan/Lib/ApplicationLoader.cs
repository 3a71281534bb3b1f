/*
 * Builds a ViewModule's display, search, edit and template configuration from an application
 * record stored in SugarCRM. LoadApplication fetches the application entry and the target module's
 * field definitions in parallel. It also fetches the linked templates once the entry is known. It
 * then parses the entry's comma-separated settings, some of which are string.Format patterns over
 * the "fields" list, into the private lists. Each list-view and detail-view format pattern becomes
 * one JointedSugarCrmField, built by CreateJointedSugarCrmField through a chain of Set* helpers
 * that read those lists and any per-field edit row found in the entry's relationship data. The
 * entry and field definitions are cached on the instance, and GetFieldInfo and GetRelationshipInfo
 * read that cache, so LoadApplication must run first.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;

using RenroVan.Exceptions;
using RenroVan.Lib;
using AboutSugarCrm;
using AboutWpfControl.Workers;
using AboutWpfControl.Extensions;
using AboutWpfControl.Interfaces;

namespace RenroVan.Lib
{
    // This class acquires setting information of an application.
    public class ApplicationLoader
    {
        // This object retains SugarCRM session information.  
        private readonly SugarCrmSession m_session;
        // アプリケーション関連情報読み込みクラス
        private readonly ApplicationsLoader m_appsLoader;
        // SugarCRMのアプリケーション設定入力項目の名称リスト
        private static readonly List<string> EditFields = new List<string> {
                "target_field", "name", "entry_type", "entry_formats", "definition", "default_value", "delimiter"
            };
        // SugarCRMのテンプレート定義の項目名称リスト
        private static readonly List<string> TemplateFields = new List<string> {
                "name", "entry_fields", "mail_title", "mail_text"
            };
        // SugarCRMのモジュールデータのフィールド情報取得結果
        private SugarCrmGetModuleFieldsResponse m_moduleFields = null;
        // SugarCRMのテンプレート指定のデータリスト
        private SugarCrmGetEntryListResponse m_templates = null;

        // アプリケーション情報
        private ViewModule m_viewModule = null;
        // 「入力」項目リスト
        private List<string> m_fields = null;
        // 「TEL」項目リスト
        private List<string> m_phone = null;
        // 「e-mail」項目リスト
        private List<string> m_email = null;
        // 「住所」項目リスト
        private List<string> m_address = null;
        // 「一覧表示」項目リスト
        private List<string> m_formats = null;
        // 「詳細表示」項目リスト
        private List<string> m_detailFormats = null;
        // 「編集不可」項目リスト
        private List<string> m_uneditable = null;
        // 「検索不可」項目リスト
private List<string> m_unsearchable = null;
        // 「緯度」項目
        private string m_lat = null;
        // 「経度」項目
        private string m_lng = null;
        // 「関連」項目リレーション名とモジュール名のマップ
        private Dictionary<string, string> m_relationMap = null;

        // アプリケーション取得クエリ指定フィールド
        private readonly string[] m_applicationFields = new string[] { "name", "description", "fields", "lat", "lng", "phone", "email",
        "address", "view_type", "formats_csv", "detail_formats_csv", "link_fields", "uneditable", "unsearchable" };
        // クエリに必要なリレーション結合フィールド
        private readonly Dictionary<string, List<string>> m_linkFields = new Dictionary<string, List<string>> {
            {
                "app_entries_app_applications", EditFields
            },
            {
                "app_templates_app_applications", new List<string> { "id" }
            }
        };
        // クエリに必要なテンプレートリレーション結合フィールド
        private readonly Dictionary<string, List<string>> m_templateLinkFields = new Dictionary<string, List<string>> {
            {
                "app_templates_app_entries", EditFields
            }
        };
        // アプリケーション情報を取得するモジュール名
        private const string EntryModule = "app_entries_app_applications";
        // アプリケーションテンプレート情報を取得するモジュール名
        private const string TemplateModule = "app_templates_app_applications";
        // テンプレートリンク情報
        private const string TemplateLinkToEntry = "app_templates_app_entries";
        // application entry response
        private SugarCrmEntry m_appResponse = null;

        // Constructor  
        public ApplicationLoader(SugarCrmSession session, ApplicationsLoader appsLoader)
        {
            // The session issues every SugarCRM query made by this class.
            m_session = session;
            m_appsLoader = appsLoader;
        }

        // This function gets setting info of an application from SugarCRM.    
        public ViewModule LoadApplication(ViewModule appConfig)
        {
            // Starts the application-entry query on the thread pool, asking for
            // m_applicationFields plus the fields of both linked relations in m_linkFields. Once
            // m_appResponse is cached it is returned instead, so later calls on the same instance
            // reuse the first entry whatever appConfig.Id they pass.
            System.Threading.Tasks.Task<SugarCrmEntry> appTask = System.Threading.Tasks.Task.Factory.StartNew(() => {
                return m_appResponse == null ?
                    m_session.GetEntry("APP_Applications", appConfig.Id, m_applicationFields, m_linkFields) : m_appResponse;
            });
            System.Threading.Tasks.Task<SugarCrmGetModuleFieldsResponse> fieldsTask = System.Threading.Tasks.Task.Factory.StartNew(() => {
                // Module field definitions for appConfig.Name are fetched alongside the entry, or
                // taken from m_moduleFields once an earlier call has stored them.
                return m_moduleFields == null ? m_session.GetModuleFields(appConfig.Name) : m_moduleFields;
            });
            System.Threading.Tasks.Task<SugarCrmGetEntryListResponse> templateTask = System.Threading.Tasks.Task.Factory.StartNew(() => {
                // The template query needs the entry's relationship data, so this task blocks
                // until appTask finishes; if appTask faulted, Wait throws and this task faults as
                // well.
                appTask.Wait();
                // A missing entry, missing relationship data or no template relation means no
                // template query and a null result, which LoadApplication treats as an application
                // without templates.
                if (appTask.Result != null && appTask.Result.RelationshipFields != null
                    && appTask.Result.RelationshipFields.ContainsKey(TemplateModule)) {
                    // Collects the id value of every linked template row; an empty list means
                    // there is nothing to fetch.
                    List<string> ids = GetRealtionshipFields(appTask.Result.RelationshipFields, TemplateModule, "id");
                    if (ids.Count < 1) {
                        return null;
                    }
                    // Fetches the templates with their name, entry fields and mail text, plus each
                    // template's linked entry rows, which CreateTemplateObject later searches for
                    // per-field edit settings.
                    return m_session.GetEntries("APP_Templates", ids.ToArray(), TemplateFields.ToArray(), m_templateLinkFields);
                }
                return null;
            });

            try
            {
                // Waits for all three tasks; any AggregateException is caught and dropped here so
                // that each task can be passed on separately below.
                System.Threading.Tasks.Task.WaitAll(appTask, fieldsTask, templateTask);
            }
            catch (AggregateException)
            {
            }

            // The tasks are passed to ApplicationsLoader.ThrowException in the fixed order entry,
            // fields, templates.
            ApplicationsLoader.ThrowException(appTask);
            ApplicationsLoader.ThrowException(fieldsTask);
            ApplicationsLoader.ThrowException(templateTask);

            // Only the entry and field responses are checked for SugarCRM API errors;
            // templateTask.Result may be null when there are no templates.
            ApplicationsLoader.ThrowSugarCrmApiException(appTask.Result);
            ApplicationsLoader.ThrowSugarCrmApiException(fieldsTask.Result);
            // テンプレート情報の取得失敗時は無視して続行するため、例外をスローしないこと

            // クエリ結果を取得
            SugarCrmEntry appResponse = appTask.Result;
            // The entry must be cached here, before any field is built, because the two-argument
            // CreateJointedSugarCrmField reads m_appResponse.RelationshipFields for per-field edit
            // settings.
            m_appResponse = appResponse;
            SugarCrmGetModuleFieldsResponse moduleFieldsResponse = fieldsTask.Result;
            // Templates are not cached and are replaced on every call, with null when the
            // application has none.
            m_templates = templateTask.Result;
            // Stored so that the search checks made while fields are built can read the module's
            // name.
            m_viewModule = appConfig;
            // Kept only from the first call. m_moduleFields must be set before SetRelationShip,
            // GetSearchedField and CreateJointedSugarCrmField, which all read it.
            if (m_moduleFields == null)
            {
                m_moduleFields = moduleFieldsResponse;
            }

            // Gets "入力" field from app. setting.
            m_fields = appResponse.Get("fields").ToString().Split(',').ToList();
            // Sets arguments for format function.
            var arguments = m_fields.ToArray();
            // Gets "lat" name.
            m_lat = string.Format(appResponse.Get("lat").ToString(), arguments);
            // Gets "lng" name.
            m_lng = string.Format(appResponse.Get("lng").ToString(), arguments);
            // Gets "address" names.
            m_address = string.Format(appResponse.Get("address").ToString(), arguments).Split(',').ToList();
            // Gets "email" names.
            m_email = string.Format(appResponse.Get("email").ToString(), arguments).Split(',').ToList();
            // Gets "phone" names
            m_phone = string.Format(appResponse.Get("phone").ToString(), arguments).Split(',').ToList();
            // Gets uneditable field names
            m_uneditable = string.Format(appResponse.Get("uneditable").ToString(), arguments).Split(',').ToList();
            // Gets unsearchable field names
            m_unsearchable = string.Format(appResponse.Get("unsearchable").ToString(), arguments).Split(',').ToList();

            // Gets a view type of this application.
            string viewTypeString = appResponse.Get("view_type").ToString();
            
            // Checks view type.
            SetViewType(appConfig, viewTypeString);
            
            // Checks geo searched.
            SetGeoSearch(appConfig);
            // 関連情報の設定
            SetRelationShip(appConfig, appResponse);

            // Sets formats for view list. 
            m_formats = appResponse.Get("formats_csv").ToString().Split(',').ToList();
            // Sets formats for view detail.
            m_detailFormats = appResponse.Get("detail_formats_csv").ToString().Split(',').ToList();
            // "入力項目をリストに全て格納する。"
            appConfig.Fields = new List<JointedSugarCrmField>();
            // Above, lat, lng, address, email, phone, uneditable and unsearchable are passed
            // through string.Format with the "fields" list as arguments, so their placeholders
            // refer to field positions. Example: fields "name,phone_work,email1" with phone "{1}"
            // gives m_phone = ["phone_work"]. A placeholder of 3 or more would make string.Format
            // throw FormatException. formats_csv and detail_formats_csv are kept as raw patterns
            // instead.
            appConfig.SelectFields = m_fields.ToArray();
            // Searchable names are taken from the module definitions and filtered by type, by
            // membership in m_fields and by absence from m_unsearchable. All three must already be
            // parsed.
            appConfig.SeacrhFields = GetSearchedField().ToArray();

            // Sets formats for view list and detail.
            List<string> formats = new List<string>();
            // List formats come first, so Fields holds list-view entries followed by detail-view
            // entries; a pattern present in both lists yields two separate field objects.
            formats.AddRange(m_formats);
            formats.AddRange(m_detailFormats);
            // Runs after SetViewType has set ViewType and after Fields was given a new list above.
            SetRequiredInputFieldsForOcrRequest(appConfig);

            // Sets a view object list.
            foreach (string s in formats)
            {
                // Each format pattern yields at most one entry in Fields; a pattern with no usable
                // placeholder adds nothing.
                JointedSugarCrmField fieldObject = null;
                // Gets field index.
                IEnumerable<int> indexArray = GetFieldIndex(s);
                // Creates JointedSugarCrmField.
                List<SugarCrmField> fields = new List<SugarCrmField>();

                // Example: with three entries in m_fields, the pattern "{0} {2}" gives indexes 0
                // and 2 and builds two field objects, while "{5}" builds none.
                foreach (int i in indexArray)
                {
                    // Indexes beyond the configured input fields are skipped rather than failing
                    // the load.
                    if (m_fields.Count <= i)
                    {
                        continue;
                    }
                    string fieldName = m_fields[i];
                    // Each part carries the whole pattern s as its Formats, which
                    // SetListViewHeaderType uses to find the pattern's list position.
                    JointedSugarCrmField fieldObjectSingle = CreateJointedSugarCrmField(fieldName, s);
                    fields.Add(fieldObjectSingle);
                }

                // If field count is more than 1, should Jointed.
                if (fields.Count > 1)
                {
                    // A multi-field pattern becomes a wrapper whose header, detail and edit types
                    // are copied from its first part, with all parts kept in Fields.
                    fieldObject = new JointedSugarCrmField
                    {
                        Formats = s,
                        Fields = fields,
                        HeaderType = fields[0].HeaderType,
                        DetailFieldType = fields[0].DetailFieldType,
                        EditType = fields[0].EditType,
                        Labels = new Dictionary<string, string>()
                    };
                    // Labels is keyed by field name, so a pattern naming the same field twice,
                    // such as "{0}{0}", makes Dictionary.Add throw ArgumentException.
                    fields.ForEach(item =>
                    {
                        fieldObject.Labels.Add(item.Name, item.Label);
                    });
                }
                else if(fields.Count > 0)
                {
                    // A single-field pattern uses the built object directly; the cast succeeds
                    // because CreateJointedSugarCrmField returns a JointedSugarCrmField or throws.
                    fieldObject = fields[0] as JointedSugarCrmField;
                }
                if(fieldObject != null)
                {
                    appConfig.Fields.Add(fieldObject);
                }
            }
            // Sets lat and lng fields in order to search from map.
            if (appConfig.GeoSearch)
            {
                // GeoSearch is true only when both the lat and lng names are non-empty, and then
                // the two coordinate fields are appended after the format fields.
                SetLatLngFields(appConfig);
            }
            // テンプレート情報の設定
            if (m_templates != null) {
                appConfig.Templates = new List<TemplateConfig>();
                // Each template entry is converted on its own; one without both name and
                // entry_fields keeps a null Name and an empty field list.
                foreach (var t in m_templates.Entries)
                {
                    TemplateConfig template = CreateTemplateObject(t);
                    appConfig.Templates.Add(template);
                }
                // Sorting uses the default string comparer, which places templates with a null
                // Name first.
                appConfig.Templates = appConfig.Templates.OrderBy(item => item.Name).ToList();
            }

            // The ViewModule passed in is filled in place and returned.
            return appConfig;
        }

        /// <summary>
        /// Ocrリクエストを送信するときに必要となるフィールドを設定する。
        /// </summary>
        /// <param name="viewModule"></param>
        private void SetRequiredInputFieldsForOcrRequest(ViewModule viewModule)
        {
            // 取引先は対象外
            if (viewModule.ViewType != ViewType.BusinessCardUploader)
            {
                // Only business-card uploader views continue, so ViewType must already have been
                // set by SetViewType.
                return;
            }
            // 名刺画像から必要となる項目
            if (viewModule.Fields == null)
            {
                // The list is created only when Fields is null; an existing list, such as the one
                // LoadApplication assigns beforehand, is kept.
                viewModule.Fields = new List<JointedSugarCrmField>();
            }
        }

        /// <summary>
        /// テンプレートオブジェクトを作成する。
        /// </summary>
        private TemplateConfig CreateTemplateObject(SugarCrmEntry template) {
            // Fields and MailTemplate start non-null, so callers get empty containers even when
            // the template entry lacks the expected keys.
            var res = new TemplateConfig {
                Fields = new List<JointedSugarCrmField>(),
                MailTemplate = new MailConfig()
            };
            // テンプレート名
            // テンプレート入力フィールド
            if (template.Fields.ContainsKey("name")
                && template.Fields.ContainsKey("entry_fields"))
            {
                // テンプレート名
                res.Name = template.Get("name").ToString();
                // テンプレート入力フィールド
                string[] fields = template.Get("entry_fields").ToString().Split(',');
                // Every name in entry_fields gets a plain "{0}" format, and its edit settings come
                // from the template's own linked rows under app_templates_app_entries instead of
                // the application's rows. A name absent from the module definitions makes
                // CreateJointedSugarCrmField throw, which fails the whole load.
                foreach (string field in fields) {
                    res.Fields.Add(
                        CreateJointedSugarCrmField(
                            field, 
                            "{0}", 
                            template.RelationshipFields, 
                            TemplateLinkToEntry));
                }
            }
            // テンプレートメールのタイトル
            if (template.Fields.ContainsKey("mail_title"))
                res.MailTemplate.Title = template.Get("mail_title") == null ? null : template.Get("mail_title").ToString();
            // テンプレートメールのメッセージ
            if (template.Fields.ContainsKey("mail_text"))
                res.MailTemplate.Text = template.Get("mail_text") == null ? null : template.Get("mail_text").ToString();
            // A mail_title or mail_text key holding null leaves the matching property null instead
            // of failing on ToString.
            return res;
        }

        // Extracts the placeholder indexes of a format.  
        static IEnumerable<int> GetFieldIndex(string format)
        {
            // The pattern matches digit runs directly enclosed in braces. Example: "{0} ({2})"
            // yields 0 then 2 in order of appearance, "{0}{0}" yields 0 twice, and "{1:N}" yields
            // nothing because the closing brace must follow the digits. A digit run too large for
            // Int32 makes Convert.ToInt32 throw OverflowException, which is wrapped below.
            try {
                // Checks regex.
                MatchCollection indexMatches = Regex.Matches(format, @"(?<={)\d+(?=})");

                List<int> indexArray = new List<int>();
                for (int i = 0; i < indexMatches.Count; i++)
                {
                    // Set matched index.
                    indexArray.Add(Convert.ToInt32(indexMatches[i].Value));
                }
                return indexArray;
            }
            catch (Exception ex) {
                throw new Exception("フォーマットの設定に失敗しました。", ex);
            }
        }

        // Sets lat lng object to ViewModule, when geo searched is true.
        void SetLatLngFields(ViewModule viewModule)
        {
            // Both coordinate fields get a null format. SetListViewHeaderType therefore finds no
            // list position and gives them NormalStyle, and SetSpecialType marks them Lat and
            // Long.
            try {
                // Gets SugarCrmField object of "lat" field.
                JointedSugarCrmField latObject = CreateJointedSugarCrmField(m_lat, null);
                JointedSugarCrmField lngObject = CreateJointedSugarCrmField(m_lng, null);

                // Adds SugarCrmField object of "lat" field.
                viewModule.Fields.Add(latObject);
                // Adds SugarCrmField object of "lng" field.
                viewModule.Fields.Add(lngObject);
            }
            catch(Exception ex) {
                throw new Exception("緯度経度の設定に失敗しました。", ex);
            }
        }
        /// <summary>
        /// 関連情報を設定する。
        /// </summary>
        /// <param name="viewModule">モジュールの情報</param>
        /// <param name="appResponse">applicationの情報</param>
        private void SetRelationShip(ViewModule viewModule, SugarCrmEntry appResponse)
        {
            // Each link_fields entry has the form relationship:module:label. Entries with fewer
            // than three colon-separated parts are dropped, including the single empty entry that
            // an empty setting produces, and any parts after the third are ignored.
            try {
                List<SugarCrmRelationship> relationships = new List<SugarCrmRelationship>();
                // Unlike the other lists, link_fields is split raw, without string.Format
                // placeholders.
                string[] linkfields = appResponse.Get("link_fields").ToString().Split(',');
                // モジュールフィールド定義からリレーション情報を取得
                CreateRelationShipMap(m_moduleFields.LinkFields);
                // 設定ファイルよりフィールドに紐づく結合情報を取得し、リレーション名、モジュール名が取得できれば格納
                foreach (string linkfield in linkfields)
                {
                    string[] linkInfo = linkfield.Split(':');
                    if (linkInfo.Length >= 3)
                    {
                        // リレーション設定のフィールド名
                        string fieldName = linkInfo[0];
                        // モジュール設定のフィールド名
                        string module = linkInfo[1];
                        string label = linkInfo[2];
                        // The first part must be a relationship name found in the module's link
                        // definitions, and the stored Name is the link field mapped from it.
                        // Example: "accounts_contacts:Accounts:Account", with a link named
                        // accounts whose relationship is accounts_contacts, gives Name "accounts",
                        // Module "Accounts" and Label "Account".
                        if (m_relationMap.ContainsKey(fieldName))
                        {
                            relationships.Add(new SugarCrmRelationship { Name = m_relationMap[fieldName], Module = module, Label = label });
                        }
                    }
                }
                // The list replaces any earlier Relationships and may be empty.
                viewModule.Relationships = relationships;
            }
            catch (Exception ex)
            {
                throw new Exception("関連の設定に失敗しました。", ex);
            }
        }

        /// <summary>
        /// モジュールフィールド定義の関連情報からリレーション名とモジュール名のマッピングを作成する
        /// </summary>
        /// <param name="linkFields">モジュールフィールド定義の関連情報</param>
        private void CreateRelationShipMap(Dictionary<string, object> linkFields)
        {
            try
            {
                // The map is rebuilt on every call, so it reflects only the current module field
                // definitions.
                m_relationMap = new Dictionary<string, string>();
                // 関連フィールドが空の場合は空で終了
                if (linkFields == null)
                {
                    // With no link definitions the map stays empty, and SetRelationShip then drops
                    // every link_fields entry.
                    return;
                }

                // モジュールフィールド定義の結合情報からリレーション名とモジュール名を格納
                foreach (KeyValuePair<string, object> linkField in linkFields)
                {
                    // Link entries whose value is not a dictionary are skipped.
                    Dictionary<string, object> link = linkField.Value as Dictionary<string, object>;
                    if (link != null)
                    {
                        // Keyed by relationship name, with the link field's name as the value; if
                        // two links share a relationship, the later one wins. Each link dictionary
                        // must contain relationship and name keys, or the lookup throws and is
                        // wrapped below.
                        m_relationMap[link["relationship"].ToString()] = link["name"].ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("関連のマッピングに失敗しました。", ex);
            }
        }

        // Creates JointedSugarCrmField.
        private JointedSugarCrmField CreateJointedSugarCrmField(string field, string format) {
            // Takes per-field edit settings from the application entry's rows under
            // app_entries_app_applications, so m_appResponse must be set first.
            return CreateJointedSugarCrmField(field, format, m_appResponse.RelationshipFields, EntryModule);
        }

        private JointedSugarCrmField CreateJointedSugarCrmField(string field, string format, Dictionary<string, object> relationship, string name) {
            try {
                // The field must exist in the target module's definitions; otherwise the load
                // fails with the field name in the message.
                if (!m_moduleFields.ModuleFields.ContainsKey(field)) {
                    throw new Exception(string.Format("{0}フィールドが見つかりませんでした。", field));
                }
                // Gets field info. from result of module_fields in SugarCRM.
                Dictionary<string, object> fieldInfo = m_moduleFields.ModuleFields[field] as Dictionary<string, object>;
                if (fieldInfo == null) {
                    throw new NullReferenceException(string.Format("{0}フィールド定義が見つかりませんでした。", field));
                }

                // Sets fields.
                JointedSugarCrmField fieldObject = new JointedSugarCrmField {
                    // Sets name.
                    Name = fieldInfo["name"].ToString(),
                    // Sets label.
                    Label = fieldInfo["label"].ToString(),
                    // Sets type.
                    Type = fieldInfo["type"].ToString(),
                    // Sets format.
                    Formats = format
                };

                // Sets Searched.
                SetSearchedType(fieldObject);

                // Sets DetailFieldType.
                SetDetailViewType(fieldObject);

                // Sets HeaderType.
                SetListViewHeaderType(fieldObject);

                // Sets SpecialType.
                SetSpecialType(fieldObject);

                // Sets Options.
                SetOptions(fieldObject, fieldInfo);

                // Sets EditType
                SetEditType(fieldObject);

                // Sets EditConfig.
                fieldObject.EditConfig = new SugarCrmEditConfig();

                // The Set* calls depend on their order: SetOptions reads the DetailFieldType
                // chosen by SetDetailViewType, and the default edit definition reads Options. The
                // row found here, or null when the field has none, decides whether each edit
                // setting comes from that row or from the field definition.
                var customEditConfig = GetCustomEditConfig(relationship, name, fieldObject.Name);

                // Sets Edit User Interface Type.
                SetEditUiType(fieldObject, customEditConfig);

                // Sets Definition.
                SetEditDefinition(fieldObject, customEditConfig);

                // Sets Format.
                SetEditFormats(fieldObject, customEditConfig);

                // Sets Default Value.
                SetEditDefaultValue(fieldObject, fieldInfo, customEditConfig);

                // Sets Label.
                SetEditLabel(fieldObject, customEditConfig);

                // Sets Date Format.
                SetEditDataFormats(fieldObject);

                // Sets Delimiter.
                SetEditDelimitter(fieldObject, customEditConfig);

                return fieldObject;
            }
            catch (Exception ex) {
                // Every failure while building a field, including the not-found cases above, is
                // rethrown with the original exception as InnerException.
                throw new Exception("フィールドの設定に失敗しました。", ex);
            }
        }

        /// <summary>
        /// フィールドの編集設定情報を取得する。
        /// </summary>
        /// <param name="relationship">アプリケーションのリレーション情報</param>
        /// <param name="name">リレーションシップの名前</param>
        /// <param name="fieldName">設定情報を取得するフィールドの名前</param>
        private Dictionary<string, object> GetCustomEditConfig(Dictionary<string, object> relationship, string name,
            string fieldName) {
            try {
                // リレーション情報が空な場合は取得しない
                if (relationship == null || !relationship.ContainsKey(name)) {
                    // A null result means the field has no custom row, and each edit setter then
                    // falls back to values derived from the field definition.
                    return null;
                }

                Dictionary<string, object> res = null;
                // The relation data is expected as an object array of rows; any other shape leaves
                // res null.
                var relationships = relationship[name] as object[];

                // リレーション情報がある場合
                if (relationships != null) {
                    // フィールド結合情報を取得
                    foreach (var tmpRelationship in relationships) {
                        // Each row must be a dictionary holding a target_field dictionary with a
                        // value, or the lookup throws and is wrapped below.
                        var editConfig = tmpRelationship as Dictionary<string, object>;
                        // 結合情報より、指定フィールド情報を取得
                        var editConfigFiledName =
                            (editConfig["target_field"] as Dictionary<string, object>)["value"].ToString();
                        // 指定フィールド情報が一致したら、設定情報を取得する
                        if (editConfigFiledName == fieldName) {
                            // Only the first row whose target_field matches the field name is
                            // used; later rows for the same field are ignored.
                            res = editConfig;
                            break; // 設定が見つかり次第ループを抜ける
                        }
                    }
                }
                return res;
            }
            catch (Exception ex) {
                throw new Exception("入力項目の取得に失敗しました。", ex);
            }
        }

        /// <summary>
        /// リレーション配下の対象フィールドの値を取得する
        /// </summary>
        /// <param name="relationship">アプリケーションのリレーション情報</param>
        /// <param name="name">リレーションシップの名前</param>
        /// <param name="field">設定情報を取得するフィールドの名前</param>
        private List<string> GetRealtionshipFields(Dictionary<string, object> relationship, string name, string field)
        {
            // Rows that are not dictionaries, or whose requested entry is not a dictionary, are
            // skipped, but a row without the requested key throws KeyNotFoundException. The
            // relationship map itself must be non-null.
            var values = new List<string>();

            // リレーション情報がある場合
            if (relationship.ContainsKey(name))
            {
                var relationships = relationship[name] as object[];
                
                if (relationships != null)
                {
                    // フィールド結合情報を取得
                    foreach (var tmpRelationship in relationships)
                    {
                        var config = tmpRelationship as Dictionary<string, object>;
                        if (config != null)
                        {
                            // 結合情報より、指定フィールドの値を取得
                            var value = config[field] as Dictionary<string, object>;
                            
                            if (value != null)
                            {
                                // 指定フィールドの値を格納する
                                values.Add(value["value"].ToString());
                            }
                        }
                    }
                }
            }
            // Example: two linked rows with id values a and b return ["a", "b"]; a missing
            // relation returns an empty list.
            return values;
        }

        // モジュール内フィールドの検索可能判定
        private bool IsSearchedField(string module, string type, string fieldName)
        {
            // Only the varchar, text and name types qualify, and then only when the field is a
            // configured input field that is not listed as unsearchable.
            bool isSearched = false;

            // 検索対象のフィールドタイプの設定
            switch(type)
            {
                case "varchar":
                case "text":
                case "name":
                    // 入力項目で検索可能なもの
                    if (m_fields.Contains(fieldName) && (!m_unsearchable.Contains(fieldName)))
                        isSearched = true;
                    break;
            }

            return isSearched;
        }

        // モジュール内の検索可能フィールド名リスト取得
        private List<string> GetSearchedField()
        {
            try {
                // Maps every module field definition to a dictionary, drops the values that are
                // not dictionaries, and keeps the names that IsSearchedField accepts; each kept
                // definition needs type and name keys.
                return ((from field in m_moduleFields.ModuleFields
                         select field.Value as Dictionary<string,object>).Where(
                              fieldInfo => fieldInfo != null && IsSearchedField(m_viewModule.Name, fieldInfo["type"].ToString(), fieldInfo["name"].ToString())).Select(
                                  fieldInfo => fieldInfo["name"].ToString())).ToList();
            }
            catch (Exception ex) {
                throw new Exception("検索対象の取得に失敗しました。", ex);
            }
        }

        // Sets "Searched" in SugarCrmField.
        void SetSearchedType(JointedSugarCrmField fieldObject)
        {
            try {
                // "Searched"をフィールドタイプから判定して設定
                string type = fieldObject.Type;
                // Uses the same rule as the SeacrhFields list: searchable fields get
                // DetailSearched, and every other field gets NotSearched.
                fieldObject.Searched = IsSearchedField(m_viewModule.Name, type, fieldObject.Name) ? SearchedType.DetailSearched : SearchedType.NotSearched;
            }
            catch (Exception ex) {
                throw new Exception("検索対象の設定に失敗しました。", ex);
            }
         }

        /// <summary>
        /// Sets "DetailViewType" in SugarCrmField.
        /// 詳細表示はアクションを持つかどうか
        /// </summary>
        void SetDetailViewType(JointedSugarCrmField fieldObject)
        {
            // Checks run in a fixed priority: address, email, phone, selection types, url, input
            // field, then the fallback. Only the first address name gets Map, and the remaining
            // address names get None. Example: address "{3},{4}" makes the field at index 3 Map
            // and the one at index 4 None, even if the latter is also in the phone list.
            try {
                // Sets DetailFieldType.
                // m_phoneに定義されている情報ならDetailViewType.Phoneを設定
                if (m_address != null && (m_address.IndexOf(fieldObject.Name) == 0)) {
                    fieldObject.DetailFieldType = DetailViewType.Map;
                } else if (m_address != null && (m_address.IndexOf(fieldObject.Name) > 0)) {
                    fieldObject.DetailFieldType = DetailViewType.None;
                } else if (m_email != null && m_email.Contains(fieldObject.Name)) {
                    fieldObject.DetailFieldType = DetailViewType.Mail;
                } else if (m_phone!=null && m_phone.Contains(fieldObject.Name)) {
                    fieldObject.DetailFieldType = DetailViewType.Phone;
                } else if (string.CompareOrdinal(fieldObject.Type, "enum") == 0 ||
                    string.CompareOrdinal(fieldObject.Type, "parent_type") == 0 ||
                    string.CompareOrdinal(fieldObject.Type, "multienum") == 0) {
                    // Relationship here covers enum, parent_type and multienum, and it makes
                    // SetOptions load their option lists.
                    fieldObject.DetailFieldType = DetailViewType.Relationship;
                } else if (string.CompareOrdinal(fieldObject.Type, "url") == 0) {
                    fieldObject.DetailFieldType = DetailViewType.HttpLink;
                } else if (m_fields.Contains(fieldObject.Name)) {
                    fieldObject.DetailFieldType = DetailViewType.None;
                } else {
                    // Fields outside m_fields that have no other role end up here.
                    fieldObject.DetailFieldType = DetailViewType.NoLinkWaste;
                }
            }
            catch (Exception ex) { 
                throw new Exception("フィールドのアクション設定に失敗しました。", ex); 
            }
        }

        // Set option for "bool" and selection fields.
        void SetOptions(JointedSugarCrmField fieldObject, Dictionary<string, object> fieldInfo)
        {
            try {
                // bool fields get options mapping "0" to bool.FalseString and "1" to
                // bool.TrueString.
                if (fieldObject.Type == "bool") {
                    // Gets field info of bool.
                    Dictionary<string, string> boolOptions = new Dictionary<string, string>
                    {
                        {"0", bool.FalseString},
                        {"1", bool.TrueString}
                    };
                    fieldObject.Options = boolOptions;
                } else if (fieldObject.DetailFieldType == DetailViewType.Relationship) {
                    // Gets field info of enum, multienum and parent_type.
                    var options = fieldInfo["options"] as Dictionary<string, object>;

                    // Two option shapes are accepted: a dictionary whose entries each hold a value
                    // dictionary, or an array of name/value dictionaries. Entries of any other
                    // shape are skipped. fieldInfo must contain an options key, or the lookup
                    // throws.
                    if (options != null) {
                        fieldObject.Options = new Dictionary<string, string>();

                        foreach (var option in options) {
                            var opt = option.Value as Dictionary<string, object>;
                            if (opt != null) {
                                fieldObject.Options[option.Key] = opt["value"].ToString();
                            }
                        }
                    } else {
                        object[] enumset = fieldInfo["options"] as object[];

                        // With neither shape, Options is left unset.
                        if (enumset == null)
                            return;

                        // Gets values from array of enum.
                        fieldObject.Options = new Dictionary<string, string>();

                        foreach (object v in enumset) {
                            var enumInfo = v as Dictionary<string, object>;
                            if (enumInfo != null) {
                                fieldObject.Options[enumInfo["name"].ToString()] = enumInfo["value"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("オプションの設定に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 一覧表示の項目タイプを設定する
        /// </summary>
        /// <param name="fieldObject"></param> 
        void SetListViewHeaderType(JointedSugarCrmField fieldObject)
        {
            try {
                // Confirms header setting.
                if ((!m_formats.Contains(fieldObject.Formats)) || m_formats.IndexOf(fieldObject.Formats) > 4) {
                    fieldObject.HeaderType = ListViewHeaderType.NormalStyle;
                }
                // Sets ListViewHeaderType.
                if (m_formats.Contains(fieldObject.Formats)) {
                    switch (m_formats.IndexOf(fieldObject.Formats)) {
                        case 0:
                            fieldObject.HeaderType = ListViewHeaderType.BoldLeftStyle;
                            break;
                        case 1:
                            fieldObject.HeaderType = ListViewHeaderType.BoldRightStyle;
                            break;
                        case 2:
                            fieldObject.HeaderType = ListViewHeaderType.MiddleLeftStyle;
                            break;
                        case 3:
                            fieldObject.HeaderType = ListViewHeaderType.MiddleRightStyle;
                            break;
                        case 4:
                            fieldObject.HeaderType = ListViewHeaderType.SmallDenySearchStyle;
                            break;
                        default:
                            fieldObject.HeaderType = ListViewHeaderType.NormalStyle;
                            break;
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("一覧表示の設定に失敗しました。", ex);
            }
        }

        // Sets "SpecialType".
        // m_latおよびm_lngのみSpecialを有効にしている
        void SetSpecialType(JointedSugarCrmField fieldObject)
        {
            try {
                // The comparison is exact and ordinal; a name equal to both m_lat and m_lng gets
                // Lat.
                if (fieldObject.Name == m_lat) {
                    fieldObject.SpecialType = SpecialType.Lat;
                }
                else if (fieldObject.Name == m_lng) {
                    fieldObject.SpecialType = SpecialType.Long;
                }
                else {
                    fieldObject.SpecialType = SpecialType.None;
                }
            }
            catch (Exception ex) {
                throw new Exception("緯度経度の設定に失敗しました。", ex);
            }
        }

        // Sets whether applicantion in map search or not.
        // 緯度経度の項目がなければfalse、あればtrue
        void SetGeoSearch(ViewModule appConfig)
        {
            try {
                // An empty lat or lng setting formats to an empty string, which turns map search
                // off.
                if (string.IsNullOrEmpty(m_lat) || string.IsNullOrEmpty(m_lng)) {
                    appConfig.GeoSearch = false;
                } else {
                    appConfig.GeoSearch = true;
                }
            }
            catch (Exception ex) {
                throw new Exception("範囲検索の設定に失敗しました。", ex);
            }
        }

        // Sets "ViewType".
        void SetViewType(ViewModule appConfig, string viewType)
        {
            try {
                // Matching is exact and case-sensitive; any other value, including an empty
                // string, falls back to List.
                switch (viewType) {
                    case "image":
                        appConfig.ViewType = ViewType.Image;
                        break;
                    case "report":
                        appConfig.ViewType = ViewType.Report;
                        break;
                    case "bcuploader":
                        appConfig.ViewType = ViewType.BusinessCardUploader;
                        break;
                    default:
                        appConfig.ViewType = ViewType.List;
                        break;
                }
            }
            catch (Exception ex) {
                throw new Exception("表示タイプの設定に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 編集タイプの設定
        ///  以下を編集不可項目とする。
        ///  ・リレーションのフィールドとなっている、「id」以外
        ///  ・入力モードが「編集不可」になっている。
        ///  それ以外は、編集可能とする。
        /// </summary>
        void SetEditType(JointedSugarCrmField fieldObject)
        {
            // A null field is ignored. SetEditDataFormats can also call this method, so EditType
            // may be computed twice for one field.
            if (fieldObject == null) return;
            // The id, assigned_user_name and relate types get the non-normal edit type; the
            // uneditable list below then forces the same type on any listed field, whatever its
            // type.
            var type = fieldObject.Type;
            // 参照モジュールのIDと名前はリレーション情報として入力させる。
            if (type == "id" || type == "assigned_user_name" || type == "relate") {
                fieldObject.EditType = EditType.NotRelatedAndPersonSelect;
            } else {
                fieldObject.EditType = EditType.Normal;
            }

            // モジュール作成時の指定で「編集不可」は設定に関係なく編集不可とする
            // 基本項目があるモジュールの場合、全項目は編集不可にするのが通常のため、個別の設定は行わない
            if (m_uneditable.Contains(fieldObject.Name))
            {
                fieldObject.EditType = EditType.NotRelatedAndPersonSelect;
            }
        }

        // Set edit user interface type for EditConfig.
        void SetEditUiType(JointedSugarCrmField fieldObject, Dictionary<string, object> customConfig)
        {
            try {
                if (fieldObject.EditConfig == null) return;
                // The UI type comes from the SugarCRM field type when there is no custom row, or
                // when the row's entry_type is missing or not one of the five recognised values.
                // The row must still contain an entry_type key, or the lookup throws.
                if (customConfig == null) {
                    SetEditUiType(fieldObject);
                } else {
                    // 標準定義で分岐
                    var typeObject = customConfig["entry_type"] as Dictionary<string, object>;
                    string entryType = "";
                    if (typeObject != null) {
                        entryType = typeObject["value"].ToString();
                    }
                    var setting = fieldObject.EditConfig;
                    switch (entryType) {
                        case "combo_box":
                            setting.Type = EditUiType.ComboBox;
                            break;
                        case "check_box":
                            setting.Type = EditUiType.CheckBox;
                            break;
                        case "date":
                            setting.Type = EditUiType.Date;
                            break;
                        case "datetime":
                            setting.Type = EditUiType.DateTime;
                            break;
                        case "multi_select":
                            setting.Type = EditUiType.MultiListBox;
                            break;
                        default:
                            SetEditUiType(fieldObject);
                            break;
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("入力UIの設定に失敗しました。", ex);
            }
        }

        // Set edit user interface type for EditConfig.
        void SetEditUiType(JointedSugarCrmField fieldObject)
        {
            string type = fieldObject.Type;
            var setting = fieldObject.EditConfig;
            // Example: datetime and datetimecombo both map to DateTime, float, int and currency
            // map to Number, and an unlisted type such as varchar maps to Text.
            switch (type) {
                case "date":
                    setting.Type = EditUiType.Date;
                    break;
                case "datetime":
                case "datetimecombo":
                    setting.Type = EditUiType.DateTime;
                    break;
                case "bool":
                    setting.Type = EditUiType.CheckBox;
                    break;
                case "enum":
                    setting.Type = EditUiType.ComboBox;
                    break;
                case "float":
                case "int":
                case "currency":
                    setting.Type = EditUiType.Number;
                    break;
                case "multienum":
                    setting.Type = EditUiType.MultiListBox;
                    break;
                case "text":
                    setting.Type = EditUiType.MultiLineText;
                    break;
                default:
                    setting.Type = EditUiType.Text;
                    break;
            }
        }

        // Set edit data setting for EditConfig.
        void SetEditDefinition(JointedSugarCrmField fieldObject, Dictionary<string, object> customConfig)
        {
            try {
                if (fieldObject.EditConfig == null) return;
                if (customConfig == null) {
                    // Falls back to the field's Options, assigning the same dictionary instance as
                    // Definition.
                    SetEditDefinition(fieldObject);
                } else {
                    // 標準定義で分岐
                    var definitionObject = customConfig["definition"] as Dictionary<string, object>;
                    List<string> defines = new List<string>();
                    // Parses the row's definition as comma-separated key:value pairs. Example:
                    // "1:High,2:Low" gives {1: High, 2: Low}. A pair without a colon is skipped,
                    // parts after the second are dropped, and a repeated key makes Add throw,
                    // which is wrapped below. A missing definition value yields an empty
                    // dictionary rather than the field's options.
                    if (definitionObject != null) {
                        defines = definitionObject["value"].ToString().Split(',').ToList();
                    }
                    Dictionary<string, string> setting = new Dictionary<string, string>();
                    foreach (var define in defines) {
                        var define_key_value = define.Split(':');
                        if (define_key_value.Length >= 2) {
                            setting.Add(define_key_value[0], define_key_value[1]);
                        }
                    }
                    fieldObject.EditConfig.Definition = setting;
                }
            }
            catch (Exception ex) {
                throw new Exception("選択項目の設定に失敗しました。", ex);
            }
        }

        // Set edit data setting for EditConfig.
        void SetEditDefinition(JointedSugarCrmField fieldObject)
        {
            // OptionsをそのままDefinitionにする
            fieldObject.EditConfig.Definition = fieldObject.Options;
        }

        // Set edit data format for EditConfig.
        void SetEditFormats(JointedSugarCrmField fieldObject, Dictionary<string, object> customConfig)
        {
            try {
                if (fieldObject.EditConfig == null) return;
                if (customConfig == null) {
                    SetEditFormats(fieldObject);
                } else {
                    // 標準定義で分岐
                    var entryFormatsObject = customConfig["entry_formats"] as Dictionary<string, object>;
                    // A custom row with no entry_formats value keeps the same "{0}" default used
                    // when there is no row.
                    string entryFormats = "{0}";
                    if (entryFormatsObject != null) {
                        entryFormats = entryFormatsObject["value"].ToString();
                    }
                    fieldObject.EditConfig.Formats = entryFormats;
                }
            }
            catch (Exception ex) {
                throw new Exception("入力書式の設定に失敗しました。", ex);
            }
        }

        // Set edit data format for EditConfig.
        void SetEditFormats(JointedSugarCrmField fieldObject)
        {
            fieldObject.EditConfig.Formats = "{0}";
        }

        // Set Edit default value for EditConfig.
        void SetEditDefaultValue(JointedSugarCrmField fieldObject, Dictionary<string, object> fieldInfo, Dictionary<string, object> customConfig)
        {
            try {
                if (fieldObject.EditConfig == null || fieldInfo == null) return;
                if (customConfig == null) {
                    SetEditDefaultValue(fieldObject, fieldInfo);
                } else {
                    // 標準定義で分岐
                    var defaultValueyObject = customConfig["default_value"] as Dictionary<string, object>;
                    // A custom row with no default_value dictionary gives an empty default, not
                    // the default from the field definition.
                    string defaultValue = "";
                    if (defaultValueyObject != null) {
                        defaultValue = defaultValueyObject["value"].ToString();
                    }
                    fieldObject.EditConfig.DefaultValue = defaultValue;
                }
            }
            catch (Exception ex) {
                throw new Exception("入力初期値の設定に失敗しました。", ex);
            }
        }

        // Set Edit default value for EditConfig.
        void SetEditDefaultValue(JointedSugarCrmField fieldObject, Dictionary<string, object> fieldInfo)
        {
            if (fieldObject.EditConfig == null || fieldInfo == null) return;
            // Uses the definition's default_value when present, otherwise an empty string.
            if (fieldInfo.ContainsKey("default_value")) {
                fieldObject.EditConfig.DefaultValue = fieldInfo["default_value"].ToString();
            } else {
                fieldObject.EditConfig.DefaultValue = "";
            }
        }

        // Set Edit label for EditConfig.
        void SetEditLabel(JointedSugarCrmField fieldObject, Dictionary<string, object> customConfig)
        {
            try {
                if (fieldObject.EditConfig == null) return;
                if (customConfig == null) {
                    SetEditLabel(fieldObject);
                } else {
                    // 標準定義で分岐
                    var labelObject = customConfig["name"] as Dictionary<string, object>;
                    // The custom row's name value replaces the field's own label; a row without
                    // one gives an empty label.
                    string label = "";
                    if (labelObject != null) {
                        label = labelObject["value"].ToString();
                    }
                    fieldObject.EditConfig.Label = label;
                }
            }
            catch (Exception ex) {
                throw new Exception("入力項目名の設定に失敗しました。", ex);
            }
        }

        // Set Edit label for EditConfig.
        void SetEditLabel(JointedSugarCrmField fieldObject)
        {
            if (fieldObject.EditConfig == null) return;
            fieldObject.EditConfig.Label = fieldObject.Label;
        }

        // Set date format for EditConfig.
        void SetEditDataFormats(JointedSugarCrmField fieldObject)
        {
            try {
                if (fieldObject.EditConfig.Type == EditUiType.None) {
                    SetEditType(fieldObject);
                }
                // Example: a date field gets "yyyy-MM-dd" and a datetimecombo field gets
                // "yyyy-MM-dd HH:mm:ss"; other UI types leave DateFormats untouched.
                if (fieldObject.EditConfig.Type == EditUiType.Date) {
                    fieldObject.EditConfig.DateFormats = "yyyy-MM-dd";
                } else if (fieldObject.EditConfig.Type == EditUiType.DateTime) {
                    fieldObject.EditConfig.DateFormats = "yyyy-MM-dd HH:mm:ss";
                }
            }
            catch (Exception ex) {
                throw new Exception("日付書式の設定に失敗しました。", ex);
            }
        }

        // Set delimitter for EditConfig.
        public void SetEditDelimitter(JointedSugarCrmField fieldObject, Dictionary<string, object> customConfig)
        {
            try {
                // EditConfig must already be assigned, as CreateJointedSugarCrmField does before
                // calling this. With no custom row the delimiter is a comma, and a row with no
                // delimiter value gives an empty delimiter.
                if (customConfig == null) {
                    fieldObject.EditConfig.Delimiter = ",";
                } else {
                    // 標準定義で分岐
                    var delimiterObject = customConfig["delimiter"] as Dictionary<string, object>;
                    string delimiter = "";
                    if (delimiterObject != null) {
                        delimiter = delimiterObject["value"].ToString();
                    }
                    fieldObject.EditConfig.Delimiter = delimiter;
                }
            }
            catch (Exception ex) {
                throw new Exception("入力区切り文字の設定に失敗しました。", ex);
            }
        }

        // Gets field info from module fields.
        public Dictionary<string, object> GetFieldInfo(string name)
        {
            // Reads the cached module definitions, so LoadApplication must have run first. An
            // unknown name returns null, and an entry that is not a dictionary makes the cast
            // throw InvalidCastException.
            if (m_moduleFields.ModuleFields.ContainsKey(name)) {
                return (Dictionary<string, object>)m_moduleFields.ModuleFields[name];
            }
            return null;
        }

        /// <summary>
        /// モジュールフィールド定義からリレーション情報を取得する
        /// </summary>
        /// <param name="name">リレーションの名前</param>
        /// <returns>モジュールフィールド定義</returns>
        public Dictionary<string, object> GetRelationshipInfo(string name)
        {
            // Looks up a link field by name in the cached definitions. Like GetFieldInfo, it needs
            // LoadApplication to have run first and returns null for an unknown name.
            if (m_moduleFields.LinkFields.ContainsKey(name))
            {
                return (Dictionary<string, object>)m_moduleFields.LinkFields[name];
            }
            return null;
        }
    }
}
