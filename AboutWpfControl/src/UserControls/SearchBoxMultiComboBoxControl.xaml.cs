/*
 * Renders one search condition as a title plus a MultiSelectComboBox and joins the ticked choices
 * into a single OR query term. LoadControl stores the setting, builds the choices and applies the
 * default and widths. GetQuery reads both the stored setting and the combo's SelectedItems, so it
 * depends on LoadControl having run first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// SearchBoxMultiComboBoxControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchBoxMultiComboBoxControl : UserControl, ISearchBoxInputControl
    {
        #region "プライベート変数"

        private SearchBoxInputSetting m_setting = null;

        #endregion

        #region "コンストラクタ"

        public SearchBoxMultiComboBoxControl()
        {
            InitializeComponent();
        }
        #endregion

        #region "プライベートメソッド"

        private void Load()
        {
            if (m_setting == null)
            {
                return;
            }

            if (m_setting.ControlWidth > 0)
            {
                this.Width = m_setting.ControlWidth;
            }

            this.textName.Text = m_setting.Title;
            if (m_setting.TitleWidth > 0)
            {
                this.textName.Width = m_setting.TitleWidth;
            }

            // Each choice string maps to itself and later duplicates are dropped, so every key
            // appears once and the query uses the same text that is shown.
            Dictionary<string, object> selectionItems = new Dictionary<string, object>();
            if (m_setting.SelectionItems != null)
            {
                foreach (string val in m_setting.SelectionItems)
                {
                    if (!selectionItems.ContainsKey(val))
                        selectionItems.Add(val, val);
                }
            }
            this.multiCombo.ItemsSource = selectionItems;

            // The default is shown as Text and also kept as DefaultText, so it reappears whenever
            // no box is ticked. It ticks no box, so it never enters the query.
            if (!string.IsNullOrEmpty(m_setting.DefaultValue))
            {
                this.multiCombo.Text = m_setting.DefaultValue;
                this.multiCombo.DefaultText = m_setting.DefaultValue;
            }

            if (m_setting.InputWidth > 0)
            {
                this.multiCombo.Width = m_setting.InputWidth;
            }
        }
        #endregion

        #region "ISearchBoxInputControlのメンバ"

        public void LoadControl(SearchBoxInputSetting setting)
        {
            m_setting = setting;
            this.Load();
        }

        public string GetQuery()
        {
            string val = string.Empty;
            if (this.multiCombo.SelectedItems != null && this.multiCombo.SelectedItems.Count >= 0)
            {
                foreach (var item in this.multiCombo.SelectedItems)
                {
                    // Entries with a null or empty value are skipped and add no term.
                    string itemval = (item.Value == null ? string.Empty : item.Value.ToString());
                    if (!string.IsNullOrEmpty(itemval))
                    {
                        // Each term ends in " OR ". For field type with A and B ticked, this
                        // builds "type:A OR type:B OR ", and the last four characters are then
                        // cut, giving "(type:A OR type:B)".
                        val += string.Format("{0}:{1} OR ", m_setting.TargetField, itemval);
                    }
                }

                // When nothing contributed a term, val stays empty and no parentheses are added.
                if (val.Length > 0) 
                    val = string.Format("({0})", val.Substring(0, val.Length - 4));
            }

            return val;
        }

        public SearchBoxInputSetting InputSetting
        {
            get { return m_setting; }
        }

        #endregion
    }
}
