/*
 * Renders one search condition as a title plus a free-text box and wraps the typed text as a
 * single query term. LoadControl must be called first, because it stores the setting that Load
 * uses for the title, widths and default, and that GetQuery reads for the target field.
 */
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// SearchBoxTextControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchBoxTextControl : UserControl, ISearchBoxInputControl
    {
        #region "プライベート変数"

        private SearchBoxInputSetting m_setting = null;

        #endregion

        #region "コンストラクタ"

        public SearchBoxTextControl()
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

            // An empty default leaves the text box as the XAML defines it.
            if (!string.IsNullOrEmpty(m_setting.DefaultValue))
            {
                this.textInput.Text = m_setting.DefaultValue;
            }

            if (m_setting.InputWidth > 0)
            {
                this.textInput.Width = m_setting.InputWidth;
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
            // The text is used as typed, without escaping or trimming. For example, field name
            // with input Smith gives "(name:Smith)", while a single space still yields "(name: )".
            if (!string.IsNullOrEmpty(this.textInput.Text))
            {
                val = string.Format("({0}:{1})", m_setting.TargetField, this.textInput.Text);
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
