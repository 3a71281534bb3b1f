/*
 * Bindable window that shows an image with an optional message and sizes itself from them. It is
 * its own data source: the constructor sets gridBase's DataContext to the dialog. Each setter
 * raises PropertyChanged for itself and for any derived size that depends on it. Width is the
 * image width plus 15. Height is the image height plus 87 with no text, or plus 200 with text.
 * Clicking the background or the close button closes the window, and pressing on the header drags
 * it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace AboutTransferTool.Dialogs
{
    /// <summary>
    /// VersionDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionDialog : INotifyPropertyChanged
    {
        #region メンバ变数

        /// <summary>メッセージ</summary>
        private string m_text;

        /// <summary>幅</summary>
        private double m_width;

        /// <summary>高さ</summary>
        private double m_height;

        /// <summary>バージョン情報の表示状態</summary>
        private Visibility m_textBoxVisibility;

        #endregion
        #region イベント

        /// <summary> プロパティが変更された時に発生します </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> プロパティ変更通知イベント 発生箇所 </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The null check covers the case where nothing has subscribed yet, such as before the
            // bindings attach.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region プロパティ

        /// <summary>メッセージ</summary>
        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value;

                // Null or empty text collapses the text box. Non-empty text leaves
                // TextBoxVisibility unchanged, and its field defaults to Visible, enum value 0.
                if (String.IsNullOrEmpty(value))
                {
                    this.TextBoxVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("Text");
                // WindowHeight reads Text, so its binding must be told to refresh as well.
                RaisePropertyChanged("WindowHeight");
            }
        }

        /// <summary>画像の幅</summary>
        public Double ImageWidth
        {
            // Negative widths read as 0, so an ImageWidth of -20 gives a WindowWidth of 15.
            get { return Math.Max(m_width, 0); }
            set
            {
                m_width = value;
                RaisePropertyChanged("ImageWidth");
                RaisePropertyChanged("WindowWidth");
            }
        }

        /// <summary>ウィンドウの幅</summary>
        public Double WindowWidth
        {
            // The change event for WindowWidth is raised by the ImageWidth setter, so the binding
            // follows the image width.
            get { return this.ImageWidth + 15; }
        }

        /// <summary>ウィンドウの高さ</summary>
        public Double WindowHeight
        {
            get
            {
                // With an ImageHeight of 300, this returns 387 when there is no text and 500 when
                // there is.
                if (String.IsNullOrEmpty(Text))
                    return this.ImageHeight + 87;
                else
                    return this.ImageHeight + 200;
            }
        }

        /// <summary>画像の高さ</summary>
        public Double ImageHeight
        {
            // Unlike ImageWidth, the height is returned as stored, with no clamping.
            get { return m_height; }
            set
            {
                m_height = value;
                RaisePropertyChanged("ImageHeight");
                RaisePropertyChanged("WindowHeight");
            }
        }

        /// <summary>バージョン情報の表示状態</summary>
        public Visibility TextBoxVisibility
        {
            get { return m_textBoxVisibility; }
            set
            {
                m_textBoxVisibility = value;
                RaisePropertyChanged("TextBoxVisibility");
            }
        }

        #endregion
        #region コンストラクタ

        public VersionDialog()
        {
            InitializeComponent();
            // Only gridBase is bound to the dialog, so bindings outside that grid do not see these
            // properties.
            gridBase.DataContext = this;
        }

        #endregion

        /// <summary>
        /// 背景の黒い領域をクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// ダイアログ枠の白い領域でマウスのボタンが押されたときの処理。 
        /// ドラッグを開始する。 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button stays down on the header.
            this.DragMove();
        }

        /// <summary>
        /// 閉じるボタンがクリックされた時にウィンドウを閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
