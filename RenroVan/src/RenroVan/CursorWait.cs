/*
 * Shows the wait cursor across the whole application while a CursorWait exists, and finds the
 * currently active window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RenroVan
{
    /// <summary>
    /// 破棄されるまでアプリケーション全体のカーソルを待機カーソルにする
    /// </summary>
    public sealed class CursorWait : IDisposable
    {
        /// <summary>
        /// Initialized before the constructor body runs, so it holds the override that was in
        /// effect beforehand, which Dispose puts back.
        /// </summary>
        private readonly Cursor m_previous = Mouse.OverrideCursor;

        public CursorWait()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = m_previous;
        }
    }

    public static class ApplicationExtension
    {
        /// <summary>
        /// アクティブなウィンドウ (なければ null)
        /// </summary>
        public static Window GetForegroundWindow(this Application application)
        {
            return application?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }
    }
}
