/*
 * Offers multiple selection over a field's definition entries and turns the picked entries into
 * one delimited string of keys. LoadConfig keeps the config, sets the label, binds the entries
 * with display text as key, and marks the entries listed in the default value. GetValue checks
 * Required before joining the keys. GetText simply repeats GetValue.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using AboutWpfControl.Workers;

namespace AboutWpfControl.UserControls.EditUiControls
{
    /// <summary>
    /// EditUiMultiSelectCombobox.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUiMultiSelectCombobox : UserControl, IEditUi
    {
        private readonly SugarCrmField m_field;
        private SugarCrmEditConfig m_config;

        public EditUiMultiSelectCombobox(SugarCrmField field)
        {
            m_field = field;
            InitializeComponent();
            LoadConfig(field.EditConfig);
        }

        private void LoadConfig(SugarCrmEditConfig config)
        {
            m_config = config;
            // With no config the method stops here, so the label, items and selection stay as the
            // XAML left them.
            if (config == null)
                return;

            fieldTextBlock.Text = config.Label;
            // The list keeps Definition's pairs reversed (value as key, key as value); a missing
            // Definition gives an empty list.
            var itemsSource = new System.Collections.Generic.Dictionary<string, object>();
            if (config.Definition != null)
            {
                foreach (var item in config.Definition)
                {
                    itemsSource[item.Value] = item.Key;
                }
            }
            multiSelectComboBox.ItemsSource = itemsSource;

            if (!string.IsNullOrEmpty(config.DefaultValue) && config.Definition != null)
            {
                // A failure anywhere in this preselection is swallowed, and the control is left
                // with its previous selection.
                try
                {
                    // カンマ区切りの値から初期選択を設定
                    var defaultValues = config.DefaultValue.Split(',');
                    var selectedItemsSource = new System.Collections.Generic.Dictionary<string, object>();

                    foreach (var val in defaultValues)
                    {
                        if (config.Definition.ContainsKey(val))
                        {
                            selectedItemsSource[config.Definition[val]] = val;
                        }
                    }
                    multiSelectComboBox.SelectedItems = selectedItemsSource;
                }
                catch { }
            }
        }

        public SugarCrmField EditField => m_field;

        public string GetValue()
        {
            var selectedValues = string.Empty;
            // A required field with no selection throws InputRequired with a message built from
            // its label. An optional one returns an empty string.
            if (multiSelectComboBox.SelectedItems == null || multiSelectComboBox.SelectedItems.Count <= 0)
            {
                if (m_config.Required)
                {
                    throw new AboutWpfControl.Workers.EditUiException(
                        AboutWpfControl.Workers.EditUiException.EditUiErrorType.InputRequired, EditField.Label + "を選択してください。");
                }
                else
                {
                    return selectedValues;
                }
            }

            // 選択された項目値を区切り文字で連結して取得
            foreach (KeyValuePair<string, object> item in multiSelectComboBox.SelectedItems)
            {
                // The delimiter is read from the field's config at call time and placed only
                // between non-empty text. So the selections {Red: x, Blue: y}, enumerated in that
                // order with Delimiter "|", give "x|y".
                if (selectedValues.Length > 0)
                {
                    selectedValues += m_field.EditConfig.Delimiter;
                }
                selectedValues += item.Value?.ToString();
            }
            return selectedValues;
        }

        public string GetText()
        {
            return GetValue();
        }
    }
}
