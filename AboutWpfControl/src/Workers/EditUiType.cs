using System;

namespace AboutWpfControl.Workers
{
    public enum EditUiType
    {
        /// <summary>
        /// None is the zero value, so an unset field gets no input control.
        /// </summary>
        None,
        TextBox,
        /// <summary>
        /// 数値
        /// </summary>
        Number, 
        /// <summary>
        /// ComboBox takes one choice and MultiSelectComboBox takes several.
        /// </summary>
        ComboBox,
        MultiSelectComboBox,
        CheckBox,
        Date,
        DateTime,
        TextArea,
        /// <summary>
        /// 関連モジュールデータ選択
        /// </summary>
        RelateSelect,
        /// <summary>
        /// 関連モジュールデータ複数選択
        /// </summary>
        RelateMultiSelect,
        /// <summary>
        /// 絞込み型複数選択
        /// </summary>
        FilteredMultiSelect,
        // The spellings RenroVan (004) uses: LABEL and LINKBOX are members of their own, the rest name the values above.
        LABEL,
        LINKBOX,
        TEXTBOX = TextBox,
        Text = TextBox,
        COMBOBOX = ComboBox,
        MULTISELECT_COMBOBOX = MultiSelectComboBox,
        CHECKBOX = CheckBox,
        DATE = Date,
        TIME = DateTime,
        TEXTAREA = TextArea,
        MultiLineText = TextArea,
        MULTIENUM = FilteredMultiSelect,
        MultiListBox = FilteredMultiSelect,
    }
}
