/*
 * Shows progress while a worker thread runs, with a percent figure, a status line, an animation
 * and an optional cancel button. Run shows the window modelessly and then starts the thread, while
 * RunSyn starts the thread and then blocks in ShowDialog until the window closes. The worker
 * reports back through UpdateProgress, ShowMessage and Complete, and each of these marshals onto
 * the window's dispatcher with Dispatcher.Invoke, so the worker waits until the UI thread has
 * handled each call. Progress values build up a running total that is shown as a percent of
 * Maximum, and Complete closes the window. The cancel button only raises Canceled; stopping the
 * worker is left to the subscriber.
 */
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.Threading;
using System.Windows;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// ロード画面
    /// </summary>
    public partial class ProgressDialog : Window
    {
        #region イベント
        /// <summary>
        /// キャンセルイベント
        /// </summary>
        public event EventHandler Canceled;
        #endregion

        #region アクション（ローカル処理用）
        /// <summary>
        /// プログレストバー更新デリゲート
        /// </summary>
        /// <param name="value">進める値</param>
        /// <param name="status">ステータス文字列</param>
        private delegate void UpdateProgressDelegate(double value, string status);

        /// <summary>
        /// プログレストバー更新デリゲート
        /// </summary>
        private UpdateProgressDelegate m_updateProgressDelegate;
        #endregion

        #region セッター
        /// <summary>
        /// キャンセル表示可否
        /// </summary>
        public bool Cancelable
        {
            set
            {
                // Shows or collapses the border that holds the cancel button.
                this.SetCancel(value);
            }
        }
        #endregion

        /// <summary>
        /// 開始スレッド
        /// </summary>
        private Thread m_thread = null;

        /// <summary>
        /// 現在の進捗状況
        /// </summary>
        private double m_totalValue = 0;

        /// <summary>
        /// 終了させるアクション
        /// </summary>
        private Action m_completed = null;

        /// <summary>
        /// プログレスバーの最大値
        /// </summary>
        private double m_maximum = 100;

        /// <summary>
        /// キャンセルイベント
        /// </summary>
        private void OnCanceled()
        {
            // With no subscriber, pressing cancel has no effect.
            if (this.Canceled != null)
            {
                this.Canceled(this, EventArgs.Empty);
            }
        }

        #region セッター
        /// <summary>
        /// プログレスバーの最大値
        /// </summary>
        public double Maximum
        {
            set
            {
                // The denominator when the running total is turned into a percent; the default of
                // 100 means the reported values are percent points.
                this.m_maximum = value;
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProgressDialog()
        {
            this.InitializeComponent();

            // Both delegates are created once here and reused by every Dispatcher.Invoke call.
            this.m_updateProgressDelegate = new UpdateProgressDelegate(this.SetProgress);
            this.m_completed = new Action(this.ExeComplete);
        }

        /// <summary>
        /// 進捗状況表示メソッドを呼ぶプログレスの複数スレッドを実行する
        /// </summary>
        /// <param name="target">実行したいメソッド</param>
        /// <param name="param">引数</param>
        public void Run(ParameterizedThreadStart target, object param)
        {
            // A background thread does not keep the process alive after the UI exits.
            this.m_thread = new Thread(target);
            this.m_thread.IsBackground = true;
            // The window is shown before the worker starts, so the worker's first updates go to a
            // window that is already visible.
            this.Show();//スレッド起動前に表示

            this.m_thread.Start(param);
            // Resetting after Start still comes in time when Run is called on the window's thread:
            // the worker's UpdateProgress waits in Dispatcher.Invoke until this method returns, so
            // no SetProgress can run before the reset.
            this.m_totalValue = 0;
            this.loadingControl.StartAnimation();
        }

        /// <summary>
        /// 進捗状況表示メソッドを呼ぶプログレスの複数スレッドを実行する
        /// </summary>
        /// <param name="target">実行したいメソッド</param>
        /// <param name="param">引数</param>
        public void RunSyn(ParameterizedThreadStart target, object param)
        {
            this.m_thread = new Thread(target);
            this.m_thread.IsBackground = true;

            //同期処理
            this.m_thread.Start(param);
            this.m_totalValue = 0;
            this.loadingControl.StartAnimation();
            // Blocks the caller until Complete closes the window; meanwhile the worker's Invoke
            // calls are served by the modal message loop.
            this.ShowDialog();
        }
        #endregion

        #region メソッド(進捗ダイアログ操作)
        /// <summary>
        /// プログレスバーを初期化する
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// プログレスバーを進める
        /// </summary>
        /// <param name="value">進める値</param>
        /// <param name="status">ステータス文字列</param>
        public void UpdateProgress(double value, string status)
        {
            // Invoke is synchronous, so the worker continues only after the UI has been updated.
            this.Dispatcher.Invoke(this.m_updateProgressDelegate, value, status);
        }

        /// <summary>
        /// プログレスバーを進める
        /// </summary>
        /// <param name="value">進める値</param>
        public void UpdateProgress(double value)
        {
            // A null status leaves the current status text unchanged.
            this.Dispatcher.Invoke(this.m_updateProgressDelegate, value, null);
        }

        /// <summary>
        /// 完了
        /// </summary>
        public void Complete()
        {
            // Closes the window on its own thread; with RunSyn this ends the caller's ShowDialog.
            this.Dispatcher.Invoke(this.m_completed);
        }

        /// <summary>
        /// プログレスバーを進める
        /// </summary>
        /// <param name="value">進める値</param>
        /// <param name="status">ステータス文字列</param>
        private void SetProgress(double value, string status)
        {
            // A value of zero or less clears the percent text and leaves the running total
            // unchanged.
            if (value <= 0)
            {
                this.textProgress.Text = string.Empty;
            }
            else
            {
                this.m_totalValue += value;
                // Example with Maximum 200: three updates of 50 bring the total to 150, which
                // shows 75%; a further 100 brings it to 250, which computes 125 and is capped to
                // 100. The cast truncates, so a ratio of 1/3 shows 33%.
                int iValue = (int)((this.m_totalValue / this.m_maximum) * 100);
                if (iValue >= 100)
                {
                    iValue = 100;
                }
                this.textProgress.Text = string.Format("({0}%)", iValue);
            }

            // A null or empty status keeps the previous status line.
            if (!string.IsNullOrEmpty(status))
            {
                this.textLoading.Text = status;
            }
        }

        /// <summary>
        /// 処理が完了するときの処理
        /// </summary>
        private void ExeComplete()
        {
            this.Close();
        }

        /// <summary>
        /// 通常メッセージを表示
        /// </summary>
        /// <param name="msg">表示する文字列</param>
        private void ShowNormalMessage(string msg)
        {
            Action<string> showMessageAction = (message) => 
            {
                CustomMessageBox.Show(this.Owner, message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            };
            // The box is shown on the UI thread, and the worker stays blocked until the delegate
            // returns.
            this.Dispatcher.Invoke(showMessageAction, msg);
        }

        /// <summary>
        /// エラーメッセージを表示
        /// </summary>
        /// <param name="msg">String型</param>
        /// <param name="ex">Exception型</param>
        private void ShowErrorMessage(string msg, Exception ex)
        {
            Action<string, Exception> showMessageAction = (message, exception) => 
            {
                // The exception's message is appended after a blank line under the caller's text.
                CustomMessageBox.Show(this.Owner, string.Format("{0}\r\n\r\n{1}", message, exception.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            };
            this.Dispatcher.Invoke(showMessageAction, msg, ex);
        }

        /// <summary>
        /// メッセージを表示
        /// </summary>
        /// <param name="msg">String型</param>
        public void ShowMessage(string msg)
        {
            this.ShowMessage(msg, null);
        }

        /// <summary>
        /// メッセージを表示
        /// </summary>
        /// <param name="msg">String型</param>
        /// <param name="ex">Exception型</param>
        public void ShowMessage(string msg, Exception ex)
        {
            // The presence of an exception decides which form of message is shown.
            if (ex == null)
            {
                this.ShowNormalMessage(msg);
            }
            else
            {
                this.ShowErrorMessage(msg, ex);
            }
        }

        private void buttonCancelLoading_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the event; the window stays open and the worker keeps running unless the
            // subscriber acts.
            this.OnCanceled();
        }

        /// <summary>
        /// キャンセル表示設定
        /// </summary>
        /// <param name="show">表示の場合はtrue、非表示の場合はfalse</param>
        private void SetCancel(bool show)
        {
            // Collapsed rather than hidden, so the cancel area takes no layout space.
            this.borderCancelLoading.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        #endregion
    }
}
