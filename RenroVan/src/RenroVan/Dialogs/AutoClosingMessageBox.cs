using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace RenroVan.Dialogs
{
    /// <summary>
    ///     ダイアログの自動閉じを保証する <see cref="CustomMessageBox"/>
    /// </summary>
    public class AutoClosingMessageBox
    {
        /// <summary>
        ///     テキストの最大桁数
        /// </summary>
        private const int TEXT_MAX_LENGTH = 200;

        /// <summary>
        /// Held in a field so the instance stays reachable until the callback runs and disposes it.
        /// </summary>
        private readonly Timer m_timeoutTimer;
        private readonly string m_caption;

        /// <summary>
        ///     ウィンドウを閉じるよう通知するメッセージ。
        ///
        ///     <see href="https://learn.microsoft.com/en-us/windows/win32/winmsg/wm-close"/>
        /// </summary>
        private const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        ///     インスタンスを初期化します
        /// </summary>
        /// <param name="text">アラートのテキスト</param>
        /// <param name="caption">キャプション</param>
        /// <param name="btn">押せるボタン</param>
        /// <param name="image">画像のアイコン</param>
        /// <param name="timeout">タイムアウト秒</param>
        AutoClosingMessageBox(string text, string caption, MessageBoxButton btn, MessageBoxImage image, int timeout)
        {
            // Messages longer than 200 characters are cut to the first 200 before display.
            if (text.Length > TEXT_MAX_LENGTH)
            {
                text = text.Substring(0, TEXT_MAX_LENGTH);
            }
            m_caption = caption;
            // Due time is given in seconds and converted for Timer; it fires once and
            // never repeats.
            m_timeoutTimer = new Timer(OnTimerElapsed, null, TimeSpan.FromSeconds(timeout), Timeout.InfiniteTimeSpan);
            // Show blocks until the dialog closes, so the timer must be started first to close it.
            _ = CustomMessageBox.Show(text, caption, btn, image);
        }

        /// <summary>
        ///     <see cref="CustomMessageBox"/>を指定した秒数が過ぎたら自動終了する
        /// </summary>
        /// <param name="text"><see cref="CustomMessageBox"/>のメッセージ</param>
        /// <param name="caption">ダイアログに表示するキャプション。</param>
        /// <param name="btn">ダイアログに表示するボタン。</param>
        /// <param name="image">ダイアログに表示するアイコン。</param>
        /// <param name="timeout">秒数</param>
        public static void Show(string text, string caption, MessageBoxButton btn, MessageBoxImage image, int timeout)
        {
            new AutoClosingMessageBox(text, caption, btn, image, timeout);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread; closing is done by posting to the
        /// window handle.
        /// </summary>
        void OnTimerElapsed(object state)
        {
            // The window is found by title only, so another window with the same caption may be
            // closed instead; if the user already closed the dialog, nothing is found and only the
            // timer is disposed.
            var mbWnd = FindWindow(null, m_caption);
            if (mbWnd != IntPtr.Zero)
            {
                _ = SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            m_timeoutTimer.Dispose();
        }
    }
}
