// ====================================================================
//
//		待機中プログレス表示コントロール
//
// ====================================================================

using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// WatingProgressControl.xaml の相互作用ロジック
    /// </summary>
    public partial class WatingProgressControl : UserControl
    {
        /// <summary>
        /// Decides which text, progress bar visibility and cancel button state SetStatus applies.
        /// </summary>
        public enum WatingStatus
        {
            Initialize,
            Waiting,
            Loading,
            Canceling,
        }

        /// <summary>
        /// Texts shown in textLoading for Loading, Waiting and Canceling. Initialize shows an empty
        /// string instead.
        /// </summary>
        private const string TEXT_LOADING = "読込み中です...";
        private const string TEXT_WAITING = "検索中です...";
        private const string TEXT_CANCELING = "キャンセルしています...";

        /// <summary>
        /// Makes textLoading blink. It is built once in the constructor and started or stopped by
        /// SetStatus.
        /// </summary>
        private Storyboard _textFlashAnimation;
        /// <summary>
        /// Starts as Initialize, but the UI is not updated to match until Status is first assigned.
        /// </summary>
        private WatingStatus m_watingStatus = WatingStatus.Initialize;

        public event EventHandler CancelButton_Clicked;

        #region ステータスメソッド

        /// <summary>
        /// 待機中のステータス
        /// </summary>
        public WatingStatus Status
        {
            get
            {
                return m_watingStatus;
            }
            set
            {
                // Once the state is Canceling, any value except Initialize is ignored. For
                // example, Loading set after the cancel button is pressed leaves the cancel state
                // shown, and only StartWaiting or StopWaiting resets it.
                if (value != WatingStatus.Initialize 
                    && m_watingStatus == WatingStatus.Canceling)
                    return;

                m_watingStatus = value;
                // Applied every time, even when the value has not changed.
                SetStatus(value);
            }
        }

        #endregion

        #region イニシャライズ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WatingProgressControl()
        {
            InitializeComponent();
            InitializeAnimation();
        }

        private void InitializeAnimation()
        {
            _textFlashAnimation = new Storyboard();
            DoubleAnimation _anim = new DoubleAnimation();
            _anim.From = 1;
            _anim.To = 0;
            _anim.RepeatBehavior = RepeatBehavior.Forever;
            _anim.AutoReverse = true;
            // Opacity goes from 1 to 0 in 750 ms and back again, so one blink takes 1.5 s and
            // repeats until Stop.
            _anim.Duration = new Duration(TimeSpan.FromMilliseconds(750));
            Storyboard.SetTarget(_anim, textLoading);
            Storyboard.SetTargetProperty(_anim, new PropertyPath(UIElement.OpacityProperty));
            _textFlashAnimation.Children.Clear();
            _textFlashAnimation.Children.Add(_anim as Timeline);
        }

        private void StartFlashingText()
        {
            // Dispatcher.Invoke runs the call synchronously on the UI thread, so status changes
            // can come from a worker thread. The other helpers that SetStatus calls use the same
            // pattern.
            this.Dispatcher.Invoke(new Action(() => _textFlashAnimation.Begin()));
        }

        private void StopFlashingText()
        {
            this.Dispatcher.Invoke(new Action(() => _textFlashAnimation.Stop()));
        }

        #endregion

        #region ProgressBarを初期化するメソッド

        private void InitializeProgressValue()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.progressBar.Value = 0;
                // Maximum is put back to 100, so a bar left at a caller's maximum starts fresh.
                this.progressBar.Maximum = 100;
            }));
        }

        #endregion


        #region ステータスにより、該当する項目にす

        private void SetStatus(WatingStatus status)
        {
            switch (status)
            {
                // Initialize enables the cancel button but hides the bar and empties the text. The
                // blink is not stopped here.
                case WatingStatus.Initialize:

                    InitializeProgressValue();
                    SetStatusProgressBar(false);
                    SetStatusCancelButton(true);
                    SetStatusText(String.Empty);
                    break;

                // Waiting blinks the text with the bar hidden and cancel disabled.
                case WatingStatus.Waiting:
                    StartFlashingText();
                    SetStatusProgressBar(false);
                    SetStatusCancelButton(false);
                    SetStatusText(TEXT_WAITING);
                    break;

                case WatingStatus.Loading:
                    // Stopping the storyboard puts textLoading's opacity back to its base value.
                    // The bar is then shown with cancel enabled.
                    StopFlashingText();
                    SetStatusProgressBar(true);
                    SetStatusCancelButton(true);
                    SetStatusText(TEXT_LOADING);
                    break;

                // Canceling matches Waiting except for its text.
                case WatingStatus.Canceling:
                    StartFlashingText();
                    SetStatusProgressBar(false);
                    SetStatusCancelButton(false);
                    SetStatusText(TEXT_CANCELING);
                    break;
            }
        }

        #endregion

        #region ProgressBarの最大値を更新する

        /// <summary>
        /// ProgressBarの最大値を更新し、バーを初期化する
        /// </summary>
        /// <param name="value">最大値</param>
        public void SetProgressMaximumWithInit(int value)
        {
            //=========================
            // クロススレッド対応
            //=========================
            Action<int> actionSetMaximum = delegate(int max)
            {
                this.progressBar.Maximum = max;
                // Value is zeroed after Maximum is set, so the bar restarts empty in the new
                // range.
                this.progressBar.Value = 0;
            };

            this.Dispatcher.Invoke(actionSetMaximum, value);
        }

        #endregion

        #region ProgressBarの値をセットする

        /// <summary>
        /// Progressbarの現在値を更新する
        /// </summary>
        /// <param name="workedCount">作業済みカウント</param>
        public void SetProgress(int workedCount)
        {
            //=========================
            // クロススレッド対応
            //=========================
            Action<int> actionSetProgress = delegate(int progress)
            {
                // Adds to the current value instead of replacing it. With Maximum 10, five calls
                // of SetProgress(1) leave the bar at half, and RangeBase keeps Value within
                // Maximum.
                this.progressBar.Value += progress;
            };

            this.Dispatcher.Invoke(actionSetProgress, workedCount);
        }

        #endregion

        #region イベント override

        private void OnCancelButton_Clicked(EventArgs e)
        {
            if (CancelButton_Clicked != null)
                CancelButton_Clicked(this, e);
        }

        #endregion 

        #region public メソッド

        public void StartWaiting()
        {
            // Resets the state, including a pending Canceling, before the control is shown.
            // Visibility is set directly, so call this on the UI thread.
            Status = WatingStatus.Initialize;
            this.Visibility = Visibility.Visible;
        }

        private void SetStatusText (string text)
        {
            Action<string> actionSetText = delegate(string word)
            {
                this.textLoading.Text = word;
            };
            this.Dispatcher.Invoke(actionSetText, text);
        }

        private void SetStatusCancelButton(bool show)
        {
            Action<bool> actionSetText = delegate(bool showControl)
            {
                // show enables or disables the button, which stays visible either way.
                this.buttonCancelLoading.IsEnabled = showControl;
            };
            this.Dispatcher.Invoke(actionSetText, show);
        }

        private void SetStatusProgressBar(bool show)
        {
            Action<bool> actionSetText = delegate(bool showControl)
            {
                // Collapsed rather than Hidden, so the bar takes up no layout space while it is
                // off.
                this.progressBar.Visibility = showControl ? Visibility.Visible : Visibility.Collapsed;
            };
            this.Dispatcher.Invoke(actionSetText, show);
        }

        public void StopWaiting()
        {
            try
            {
                // Any exception is swallowed, so stopping never throws to the caller.
                Status = WatingStatus.Initialize;
                this.Visibility = Visibility.Collapsed;
            }
            catch
            {
            }
        }
        #endregion

        #region ハンドラ

        /// <summary>
        /// キャンセルボタンが押された
        /// </summary>
        private void buttonCancelLoading_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting Canceling disables the button and starts the blink before subscribers
                // hear of the cancel. Subscribers receive the click's RoutedEventArgs, and any
                // exception they throw is swallowed.
                Status = WatingStatus.Canceling;
                this.buttonCancelLoading.IsEnabled = false;
                OnCancelButton_Clicked(e);
            }
            catch
            {
            }
        }

        #endregion

        public void UpdateStatus(string status)
        {
            // Replaces only the text and leaves Status unchanged. The next Status assignment
            // overwrites this text.
            SetStatusText(status);
        }

    }


}
