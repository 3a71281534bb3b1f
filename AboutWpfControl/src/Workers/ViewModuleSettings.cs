/*
 * Data classes for a settings document that describes views, their fields, relationships, mail
 * templates and an OCR server; the XmlArrayItem attribute shows they are used with XmlSerializer.
 * ViewModule adds two lookups over its field lists: ListViewFields gathers the names of fields
 * that have a list header, and GetFieldConfig finds a field's configuration by name. A joined
 * field either stands alone or groups child fields. When it has children, both lookups search the
 * children instead of the group's own name or header.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutWpfControl.Workers {
    /// <summary>
    /// Root settings object; its public fields hold the server settings and the list of views.
    /// </summary>
    public class ViewModuleSettings {
        public OcrServerConfig OcrServer;
        public List<ViewModule> ViewModules;
    }


    /// <summary>ビューのチケット</summary>
    public class ViewModule {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string Label { get; set; }
        public string Image { get; set; }
        public string Query { get; set; }
        public bool GeoSearch { get; set; }
        public List<JointedSugarCrmField> Fields { get; set; }
        public List<JointedSugarCrmField> EditFields { get; set; }
        public List<SugarCrmRelationship> Relationships { get; set; }
        public ViewType ViewType { get; set; }
        public List<TemplateConfig> Templates { get; set; }
        public List<Field> SortFields { get; set; }
        public string AssignedUserIdField { get; set; }

        public string[] SeacrhFields { get; set; }
        public string[] SelectFields { get; set; }
        /// <summary>
        /// Returns null when Fields is null, and the set drops duplicate names. Example: a group
        /// with children x (with header) and y (None), plus a plain field B with a header, gives
        /// {x, B}. The group's own HeaderType is ignored because it has children.
        /// </summary>
        public string[] ListViewFields {
            get {
                if (Fields == null) return null;
                var names = new HashSet<string>();

                foreach (var field in Fields) {
                    if (field.Fields != null && field.Fields.Count > 0) {
                        var list = field.Fields.FindAll(item => item.HeaderType != ListViewHeaderType.None).Select(item => item.Name).ToList();
                        if (list.Count > 0) {
                            list.ForEach(item => names.Add(item));
                        }
                    }
                    else if (field.HeaderType != ListViewHeaderType.None)
                        names.Add(field.Name);
                }

                return names.ToArray();

            }
        }

        /// <summary>
        /// Searches Fields first and reads EditFields only when nothing matched, so an entry in
        /// Fields wins over an edit entry of the same name. It returns null when neither list has
        /// the name and expects Fields to be non-null.
        /// </summary>
        public SugarCrmField GetFieldConfig(string name) {
            SugarCrmField result = null;

            foreach (var item in Fields) {
                if (item.Fields != null && item.Fields.Count > 0) {
                    var value = item.Fields.Find(x => x.Name == name);
                    // If no child of this group matches, the search moves on to the next entry
                    // rather than comparing the group's own name.
                    if (value == null) continue;
                    result = value;
                    break;
                }
                else if (item.Name == name) {
                    result = item;
                    break;
                }
            }

            if (result == null) {
                foreach (var item in EditFields) {
                    if (item.Fields != null && item.Fields.Count > 0) {
                        var value = item.Fields.Find(x => x.Name == name);
                        if (value == null) continue;
                        result = value;
                        break;
                    }
                    else if (item.Name == name) {
                        result = item;
                        break;
                    }
                }
            }

            return result;
        }
    }


    /// <summary>フィールドのベースクラス</summary>
    public class Field {
        public string Name { get; set; }
        public string Label { get; set; }
    }


    /// <summary>
    /// Per-field settings that control searching, detail, edit and list-header rendering, along
    /// with optional label and option maps.
    /// </summary>
    public class SugarCrmField : Field {
        public string Type { get; set; }
        public SearchedType Searched { get; set; } // Sugarの繰越設定
        public DetailViewType DetailFieldType { get; set; } // 詳細の描画タイプ
        public EditType EditType { get; set; } // 編集画面の描画タイプ
        public ListViewHeaderType HeaderType { get; set; } // リストヘッダーの描画タイプ
        public SpecialType SpecialType { get; set; } // 特殊フィールド。　担当者フィールドを指定

        public Dictionary<string, string> Labels { get; set; } // 表示ラベル。DetailType に MONTHTODATE が設定されているフィールドにのみ使用する。
        public Dictionary<string, string> Options { get; set; } // DDL 一覧などで使用するラベル。DetailType が HISTORY_CONTACT_NOTE で使用。
        public SugarCrmEditConfig EditConfig { get; set; }
    }


    /// <summary>
    /// When Fields has entries, this entry acts as a group and both ViewModule lookups use its
    /// children.
    /// </summary>
    public class JointedSugarCrmField : SugarCrmField {
        public List<SugarCrmField> Fields { get; set; } // 複数のフィールドをマージして表の一つのフィールドに割り当てる場合に使用。
        public string Formats { get; set; }
    }


    /// <summary>リレーションシップ</summary>
    public class SugarCrmRelationship {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Module { get; set; }
    }


    /// <summary>個別フィールドの編集オプション指定</summary>
    /// <remarks>個別の編集タイプを指定する奴。 .net の serialize の関係で拡張性が低い。</remarks>
    public class SugarCrmEditConfig {
        /// <summary>
        /// Edit widget type, default, definitions, formats, delimiter, required flag and
        /// related-select settings for one editable field.
        /// </summary>
        public EditUiType Type { get; set; }
        public string DefaultValue { get; set; }
        public Dictionary<string, string> Definition { get; set; }
        public string DateFormats { get; set; }
        public string Formats { get; set; }
        public string Delimiter { get; set; }
        public string Label;
        public bool Required { get; set; }
        public RelateSelectConfig RelateSelectConfig;
    }


    /// <summary>
    /// Extends a related-select item with a label.
    /// </summary>
    public class RelateSelectConfig : RelateSelectItem {
        public string Label;

        /// <summary>
        /// Copies Module, RelateField, Key and Value but starts Children empty instead of copying
        /// the source's children; Label is left unset.
        /// </summary>
        public RelateSelectConfig(RelateSelectItem settings) {
            Module = settings.Module;
            RelateField = settings.RelateField;
            Key = settings.Key;
            Value = settings.Value;
            Children = new List<RelateSelectItem>();
        }
    }


    /// <summary>テンプレートメール</summary>
    public class TemplateConfig {
        public string Name { get; set; }
        public List<JointedSugarCrmField> Fields { get; set; }
        public MailConfig MailTemplate { get; set; }
    }


    /// <summary>テンプレートメールの定義</summary>
    public class MailConfig {
        public string Title { get; set; }
        public string Text { get; set; }
    }


    /// <summary>
    /// Connection and limit settings for the OCR service.
    /// </summary>
    public class OcrServerConfig {
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ContractId { get; set; }
        public string OcrImageFileFormat { get; set; }
        public int ContactsLimit { get; set; }
        public int SummaryStartDay { get; set; }
        public string ServiceName { get; set; }
    }


    /// <summary>初期値が functions.xml に記載してある変数の値</summary>
    public class Variable {
        /// <summary>
        /// Key and value pair with a flag for whether the value is encrypted.
        /// </summary>
        public string Key;
        public string Value;
        public bool Encrypt;
    }


    /// <summary>
    /// The error kind and text are kept in their own fields and read through ErrorType and
    /// ErrorMessage.
    /// </summary>
    public class EditUiException : Exception {
        private readonly EditUiErrorType m_type;
        private readonly string m_msg;

        public EditUiException(EditUiErrorType type, string msg) {
            m_type = type;
            m_msg = msg;
        }

        /// <summary>
        /// Only one kind is defined: a required input was missing.
        /// </summary>
        public enum EditUiErrorType {
            InputRequired
        }

        public EditUiErrorType ErrorType {
            get { return m_type; }
        }

        public string ErrorMessage {
            get { return m_msg; }
        }
    }


    /// <summary>
    /// RelateSelect の定義
    /// </summary>
    public class RelateSelectItem {
        /// <summary>
        /// Names the related module and field to read, plus the nested drop-downs that depend on
        /// this one.
        /// </summary>
        public string RelateField;
        public string Module;
        public string Key; // 取得時にキーになるフィールド名

        public string Value; // 取得時に使用する値

        /// <summary>
        /// Each child is written as an element named RelateSelect, which is how nested drop-downs
        /// appear in the XML.
        /// </summary>
        [XmlArrayItem(ElementName = "RelateSelect")]
        public List<RelateSelectItem> Children; // 子ドロップダウンの設定
    }
}
