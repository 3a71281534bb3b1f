/*
 * Backs a menu button that shows an image, a title and a checked-state border, and raises
 * MenuClicked when its inner button is clicked. The ImagePath and Image setters write straight
 * into imageTitle, ButtonTitle into textTitle, and IsChecked into the border's opacity, so each
 * setter needs the XAML parts that the constructor creates. Key, Tag, StockContextMenu and
 * ModuleSetting are stored values that this control itself never reads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// MenuButtonControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MenuButtonControl : UserControl
    {
        private string m_imagePath = null;
        private BitmapImage m_image = null;
        private string m_buttonTitle = null;
        private bool m_isChecked = false;

        public event EventHandler MenuClicked = null;


        public string ImagePath
        {
            set
            {
                m_imagePath = value;

                // A path to a missing file clears the image instead of throwing. An existing
                // relative path is resolved against the current directory, because Uri needs an
                // absolute path here.
                if (System.IO.File.Exists(value))
                {
                    m_image = new BitmapImage(new Uri(System.IO.Path.GetFullPath(value)));
                }
                else
                {
                    m_image = null;
                }

                this.imageTitle.Source = this.m_image;
            }
            get { return m_imagePath; }
        }

        /// <summary>
        /// Setting Image directly leaves ImagePath unchanged, so the two can describe different
        /// images.
        /// </summary>
        public BitmapImage Image
        {
            set
            {
                m_image = value;
                this.imageTitle.Source = this.m_image;
            }
            get { return m_image; }
        }

        public string ButtonTitle
        {
            set
            {
                m_buttonTitle = value;
                this.textTitle.Text = value;
            }
            get { return m_buttonTitle; }
        }

        public string Key { set; get; }

        /// <summary>
        /// This auto-property hides the inherited FrameworkElement.Tag, so code that sets Tag
        /// through a FrameworkElement reference reaches a different value.
        /// </summary>
        public object Tag { set; get; }

        public bool IsChecked
        {
            set
            {
                m_isChecked = value;

                // The border is hidden through opacity rather than collapsed, so checking or
                // unchecking the button does not change the layout.
                this.borderArround.Opacity = m_isChecked ? 1 : 0;
            }
            get { return m_isChecked; }
        }

        public ContextMenu StockContextMenu
        {
            set;
            get;
        }

        public AboutPlugin.PluginModuleSetting ModuleSetting
        {
            set;
            get;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MenuButtonControl()
        {
            InitializeComponent();
        }
        private void OnMenuClicked(RoutedEventArgs e)
        {
            // Passes the button's routed args on with this control as sender, so handlers see the
            // MenuButtonControl rather than the inner button.
            if (MenuClicked != null)
                this.MenuClicked(this, e);
        }

        private void buttonDocument_Click(object sender, RoutedEventArgs e)
        {
            // The debug entries bracket the event, so any time spent in MenuClicked handlers falls
            // between the Start and End log lines.
            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.DEBUG, "buttonDocument_Click Start", string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));

            this.OnMenuClicked(e);

            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.DEBUG, "buttonDocument_Click End", string.Format("{0}.{1}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

    }
}
