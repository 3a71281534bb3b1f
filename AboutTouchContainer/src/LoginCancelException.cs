using System;

namespace AboutTouchContainer
{
    /// <summary>
    /// ログイン処理中断例外
    /// </summary>
    public class LoginCancelException : Exception
    {
        /// <summary>
        /// キャンセルフラグ
        /// </summary>
        public bool Canceled { get; set; }
    }
}
