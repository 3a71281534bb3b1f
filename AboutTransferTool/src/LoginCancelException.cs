using System;

namespace AboutTransferTool
{
    /// <summary>
    /// このエラーが発生した場合は、ログインしない。
    /// </summary>
    public class LoginCancelException : Exception
    {
        /// <summary>
        /// 正常なログイン中止である場合
        /// </summary>
        public bool Canceled { set; get; } = false;
    }
}
