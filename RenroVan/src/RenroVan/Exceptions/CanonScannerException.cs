/*
 * Builds exceptions from the numeric result codes of a Canon scanning library. Create turns the
 * code into a CanonScannerResult when the enum defines it, and otherwise leaves Result null. It
 * then builds the message from a localized resource text plus a formatted line carrying the code
 * and method name. Code and Result are filled only by Create, so an instance made through the
 * protected constructor keeps Code 0 and Result null.
 */
using RenroVan.Model.CanonScanner;
using AboutWpfControl.Properties;
using System;


namespace RenroVan.Exceptions
{
    /// <summary>
    ///     Canonスキャンライブラリに関する例外
    /// </summary>
    public class CanonScannerException : Exception
    {
        /// <summary>
        ///     Canonのスキャンライブラリの処理結果
        /// </summary>
        public CanonScannerResult? Result { get; private set; }

        /// <summary>
        ///     Canonのスキャンライブラリのエラーコード
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        ///     インスタンスを初期化します
        /// </summary>
        protected CanonScannerException(string message) : base(message) { }

        /// <summary>
        ///     エラーコードから例外を作成する。
        /// </summary>
        /// <param name="method">プロパティまたはメソッドの名目</param>
        /// <param name="code">処理結果</param>
        /// <returns><see cref="CanonScannerException"/></returns>
        public static CanonScannerException Create(string method, int code)
        {
            // Enum.IsDefined screens the code first, so an undefined value such as one outside the
            // enum becomes null rather than an unnamed enum value.
            var result = ParseCode(code);
            // The message must exist before construction because the base constructor takes it;
            // the private setters are then filled by the object initializer.
            return new CanonScannerException(CreateMessage(code, method, result)) { Code = code, Result = result };
        }

        /// <summary>
        ///     エラーコードの数値から <see cref="CanonScannerResult"/> に変換する
        /// </summary>
        private static CanonScannerResult? ParseCode(int code) => Enum.IsDefined(typeof(CanonScannerResult), code) ? new CanonScannerResult?((CanonScannerResult)code) : null;

        /// <summary>
        ///     エラーコードとメソッド名からメッセージ文字列を作成する
        /// </summary>
        /// <param name="code">エラーコード</param>
        /// <param name="method">プロパティまたはメソッド名</param>
        /// <param name="result"><see cref="CanonScannerResult"/></param>
        private static string CreateMessage(int code, string method, CanonScannerResult? result)
        {
            // An undefined code (null) and a defined member not listed below both fall back to
            // CanonScannerException_Else.
            var errorMessage =
                 result.HasValue ? result.Value switch
                 {
                     CanonScannerResult.NoConnection => Resources.CanonScannerException__4585,
                     CanonScannerResult.CantLoad => Resources.CanonScannerException__4538,
                     CanonScannerResult.DriverBusy => Resources.CanonScannerException__4539,
                     CanonScannerResult.Software => Resources.CanonScannerException__4433,
                     CanonScannerResult.BadScanner => Resources.CanonScannerException__4002,
                     _ => Resources.CanonScannerException_Else,
                 } : Resources.CanonScannerException_Else;
            // Two newlines put the code/method line after a blank line; the format receives code
            // as the first argument and method as the second.
            return string.Join(Environment.NewLine + Environment.NewLine, errorMessage, string.Format(Resources.CanonScannerException_ErrorCode, code, method));
        }
    }
}
