using AboutWpfControl.Properties;
using System;

namespace RenroVan.Exceptions
{
    /// <summary>
    ///     名刺ステータスに関する例外
    /// </summary>
    public class OpenStatusInvalidException : Exception
    {
        /// <summary>
        ///     インスタンスを初期化します
        /// </summary>
        public OpenStatusInvalidException() : base(Resources.Missing_Open_Status) { }
    }
}
