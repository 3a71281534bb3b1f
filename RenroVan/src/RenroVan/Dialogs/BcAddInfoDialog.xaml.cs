/*
 * Builds a form of edit controls from a module's field list and reads the entered values back.
 * InitializeDialog stores the module and fills stackPanelOutsideItems, passing each field through
 * CreateCustomInputControl, which picks a control by field name or edit type; a field that gets no
 * control is logged and skipped. GetMemoString and GetAdditionalData later walk the same panel
 * children and treat each IEditUi child as one field, so both return empty or null until
 * InitializeDialog has run. The OK and Cancel buttons set DialogResult, and pressing on the title
 * area drags the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenroVan.Model;
using AboutUtil;
using AboutWpfControl.Workers;

namespace RenroVan.Dialogs
{
    /// <summary>
    /// BcAddInfoDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BcAddInfoDialog : Window
    {
        /// <summary>
        /// Module passed to InitializeDialog; while it is null, both getters return without looking
        /// at the panel.
        /// </summary>
        private ViewModule m_lastLoadedModule = null;

        /// <summary>
        /// 「備考」の名称を保持する
        /// </summary>
        private const string MEMO_FIELD_NAME = "note";

        public BcAddInfoDialog()
        {
            InitializeComponent();
        }
        public void InitializeDialog(ViewModule viewModule)
        {
            // Stored before the controls are built so that the getters' null check passes from
            // here on.
            m_lastLoadedModule = viewModule;
            LoadCustomInputControls(viewModule.Fields);
        }

        /// <summary>
        /// Memoの値を返す
        /// </summary>
        /// <returns></returns>
        public string GetMemoString()
        {
            // A null module means InitializeDialog has not run, so there is nothing to read.
            if (m_lastLoadedModule == null) return string.Empty;

            if ((stackPanelOutsideItems.Children != null)
                && (stackPanelOutsideItems.Children.Count > 0))
            {
                foreach (FrameworkElement item in stackPanelOutsideItems.Children)
                {
                    if ((item != null) && (item is IEditUi))
                    {
                        IEditUi ctrl = item as IEditUi;
                        // The first control whose field name matches the memo name, ignoring case,
                        // wins; if none matches, the loop ends and an empty string is returned.
                        if (ctrl.EditField.Name.Equals(MEMO_FIELD_NAME,StringComparison.CurrentCultureIgnoreCase))
                        {
                            return ctrl.GetValue();
                        }
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 入力した処理結果を返す
        /// </summary>
        /// <returns></returns>
        public BusinessCardAdditionalDataListCustom GetAdditionalData()
        {
            // Although an object is created here, null is returned when there is no module or no
            // child controls, so callers must check for null and not just an empty list.
            BusinessCardAdditionalDataListCustom ret = new BusinessCardAdditionalDataListCustom();
            if (m_lastLoadedModule == null) return null;

            if ((stackPanelOutsideItems.Children == null) 
                || (stackPanelOutsideItems.Children.Count <= 0))
            {
                return null;
            }
            // Each IEditUi child adds one entry, in panel order, holding the field name plus both
            // GetValue and GetText; children that are not IEditUi are skipped.
            foreach (FrameworkElement item in stackPanelOutsideItems.Children)
            {
                if((item != null) && (item is IEditUi))
                {
                    IEditUi ctrl = item as IEditUi;
                    BusinessCardAdditionalDataCustom data = new BusinessCardAdditionalDataCustom();
                    data.Name = ctrl.EditField.Name;
                    data.Value = ctrl.GetValue();
                    data.Text = ctrl.GetText();
                    ret.Data.Add(data);
                }
            }
            return ret;
        }
        /// <summary>
        /// カスタムコントロールを動的に生成する
        /// </summary>
        /// <param name="fields"></param>
        private void LoadCustomInputControls(IEnumerable<JointedSugarCrmField> fields)
        {
            // Cleared first so that calling InitializeDialog again replaces the controls instead
            // of appending to them.
            stackPanelOutsideItems.Children.Clear();
            foreach (var field in fields)
            {
                // open_status never gets a control, so it never appears in GetAdditionalData's
                // result.
                if (field.Name == "open_status")
                {
                    continue;
                }
                // 入力項目作成
                FrameworkElement ctrl = CreateCustomInputControl(field);
                // Null means neither the memo rule nor any edit-type case matched; the field is
                // logged with its label, name and type and left out of the panel.
                if (ctrl == null)
                {
                    LogWriter.Write(LogLevel.ERROR
                                  , string.Format("カスタムインプット項目の作成に失敗しました。Label:{0} Name:{1} Type:{2}",
                                      field.Label,
                                      field.Name,
                                      field.Type)
                                  , String.Format("{0}.{1}",
                                      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                      System.Reflection.MethodBase.GetCurrentMethod().Name));
                    continue;
                }
                stackPanelOutsideItems.Children.Add(ctrl);
            }
        }
        /// <summary>
        /// カスタムコントロールを作成する
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private FrameworkElement CreateCustomInputControl(SugarCrmField field)
        {
            FrameworkElement ctrl = null;
            // For lead_source_kbn_id, the definition is rebuilt with an empty key and value added
            // first, ahead of the copied original entries. The empty-key check stops this from
            // running again on the same field object, which is changed in place.
            if ((field.Name == "lead_source_kbn_id") &&
                (!field.EditConfig.Definition.Keys.Contains(string.Empty)))
            {
                var origin = new Dictionary<string,string>( field.EditConfig.Definition);
                field.EditConfig.Definition = new Dictionary<string,string>();
                field.EditConfig.Definition.Add(string.Empty,string.Empty);
                foreach (var item in origin)
                {
                    field.EditConfig.Definition.Add(item.Key,item.Value);
                }
            }
            // The memo field always gets a text area, whatever its edit type says.
            if(field.Name == MEMO_FIELD_NAME)
            {
                ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiTextArea(field);
            }
            else
            {
                // LABEL and LINKBOX share the text box with TEXTBOX; any type not listed leaves
                // ctrl null, which the caller logs.
                switch (field.EditConfig.Type)
                {
                    case EditUiType.LABEL:
                    case EditUiType.TEXTBOX:
                    case EditUiType.LINKBOX:
                        // 文字入力テキストボックス
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiTextBox(field);
                        break;
                    case EditUiType.COMBOBOX:
                        // コンボボックス
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiCombobox(field);
                        break;
                    case EditUiType.MULTISELECT_COMBOBOX:
                        // マルチセレクトコンボボックス
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiMultiSelectCombobox(field);
                        break;
                    case EditUiType.CHECKBOX:
                        // チェックボックス
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiCheckbox(field);
                        break;
                    case EditUiType.DATE:
                        // 日付
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiDate(field);
                        break;
                    case EditUiType.TIME:
                        // 日時
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiDateTime(field);
                        break;
                        case EditUiType.TEXTAREA:
                        // テキストエリア
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiTextArea(field);
                        break;
                    case EditUiType.MULTIENUM:
                        // マルチセレクトコンボボックス～フィルター機能付きコンボボックス
                        ctrl = new AboutWpfControl.UserControls.EditUiControls.EditUiFilteredMultiSelectCombobox(field);
                        break;
                    default:
                        break;
                }
            }
            // Every created control gets a 6-unit margin on all four sides.
            if (ctrl != null)
            {
                ctrl.Margin = new Thickness(6.0);
            }
            return ctrl;
        }
        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and passes the value back
            // as its result.
            this.DialogResult = true;
        }
        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void InputTitle_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
