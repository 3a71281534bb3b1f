using System;

namespace HotProfile.MeishiCenter.Request.Logger
{
    /// <summary>
    /// ログサービスを実装するためのインターフェースです。
    /// </summary>
    public interface ILogServiceDelegate
    {
        /// <summary>
        /// ログを保存するためのメソッドです。
        /// </summary>
        /// <param name="logLevel">ログレベル予測値</param>
        /// <param name="message">ログメッセージ</param>
        /// <param name="source">呼出し元のファイルパス</param>
        /// <param name="memberName">呼出し元の名前空間+クラス名+メソッド名</param>
        /// <param name="line">呼出し元の行数</param>
        void WriteLog(LogLevelType logLevel, string message, string source = "", string memberName = "", int line = 0);

        /// <summary>
        /// 例外情報を保存するためのメソッドです。
        /// </summary>
        /// <param name="logLevel">ログレベル予測値</param>
        /// <param name="exception">例外オブジェクト</param>
        /// <param name="source">呼出し元のファイルパス</param>
        /// <param name="memberName">呼出し元の名前空間+クラス名+メソッド名</param>
        /// <param name="line">呼出し元の行数</param>
        void WriteException(LogLevelType logLevel, Exception exception, string source = "", string memberName = "", int line = 0);
    }
}
