/*
 * Renders one search condition as a title plus a single-choice combo box and turns the choice into
 * a query term. LoadControl must be called first, because it stores the setting and applies the
 * title, widths, choices and default, and GetQuery and InputSetting read that stored setting.
 * GetQuery yields "(field:value)" or an empty string.
 */
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// SearchBoxComboboxControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchBoxComboBoxControl : UserControl, ISearchBoxInputControl
    {
        #region "プライベート変数"

        private SearchBoxInputSetting m_setting = null;

        #endregion

        #region "コンストラクタ"

        public SearchBoxComboBoxControl()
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

            // Widths of zero or less leave the sizes from the XAML in place, here and for the
            // title and input widths below.
            if (m_setting.ControlWidth > 0)
            {
                this.Width = m_setting.ControlWidth;
            }

            this.textName.Text = m_setting.Title;
            if (m_setting.TitleWidth > 0)
            {
                this.textName.Width = m_setting.TitleWidth;
            }

            if (m_setting.SelectionItems != null)
            {
                this.comboInput.ItemsSource = m_setting.SelectionItems;
            }

            // With no default, the first entry is selected. Otherwise the default is applied
            // through Text rather than by index.
            if (string.IsNullOrEmpty(m_setting.DefaultValue))
            {
                this.comboInput.SelectedIndex = 0;
            }
            else
            {
                this.comboInput.Text = m_setting.DefaultValue;
            }

            if (m_setting.InputWidth > 0)
            {
                this.comboInput.Width = m_setting.InputWidth;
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

            // Entries below ComboBoxInputStartIndex add no condition. With a start index of 1,
            // index 0 yields an empty query, while index 2 holding Open with field status yields
            // "(status:Open)". No selection is -1, which yields nothing for any start index of 0
            // or more.
            if (this.comboInput.SelectedIndex >= m_setting.ComboBoxInputStartIndex)
            {
                val = string.Format("({0}:{1})", m_setting.TargetField, this.comboInput.SelectedItem.ToString());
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
