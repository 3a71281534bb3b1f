/*
 * Settings deserialized from the batch's settings file: the outsourcing server connection plus
 * three working folders and their three archive folders. ExistIncorrectSetting reports whether any
 * of these is missing. The application checks it before its own checks for duplicate paths,
 * missing folders and write access.
 */
using AboutApplication.Ixmelix;
using AboutUtil;
using System.Reflection;

namespace AboutApplication
{
    /// <summary>
    /// The six folder paths become dictionary keys in ConfirmSettings, so none may be null once
    /// ExistIncorrectSetting returns false.
    /// </summary>
    public class IxmelixOutsourcingEntrySettings
    {
        /// <summary>
        /// 外注依頼サーバーへの接続設定
        /// </summary>
        public OutsourcingServerSetting OutsourcingServer { get; set; }

        /// <summary>
        /// 入稿加工済みスキャン名刺データが格納されているフォルダ
        /// </summary>
        public string MeishiDataDirectory { get; set; }

        /// <summary>
        /// 処理済みの入稿加工済みスキャン名刺データが格納されているアーカイブフォルダ
        /// </summary>
        public string ArchiveMeishiDataDirectory { get; set; }

        /// <summary>
        /// 名刺画像が格納されているフォルダ
        /// </summary>
        public string ImageDirectory { get; set; }

        /// <summary>
        /// 処理済みの名刺画像が格納されているアーカイブフォルダ
        /// </summary>
        public string ArchiveImageDirectory { get; set; }

        /// <summary>
        /// 受信したユニメディア画像IDリストファイルが格納されているフォルダ
        /// </summary>
        public string IxmelixIdListDirectory { get; set; }

        /// <summary>
        /// 処理済みの受信したユニメディア画像IDリストファイルのアーカイブフォルダ
        /// </summary>
        public string ArchiveIxmelixIdListDirectory { get; set; }

        /// <summary>
        /// 不整合な設定が存在しているか
        /// </summary>
        public bool ExistIncorrectSetting
        {
            // Checks the server first and then each folder in turn, and stops at the first one
            // missing, so only that one is logged. For example, if both image folders are empty,
            // only the image-folder message appears. An empty string counts as missing, the same
            // as null.
            get
            {
                if (this.OutsourcingServer == null)
                {
                    LogWriter.Write(LogLevel.Debug, "外注依頼サーバー情報が設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }

                if (string.IsNullOrEmpty(this.MeishiDataDirectory))
                {
                    LogWriter.Write(LogLevel.Debug, "名刺データフォルダが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;                    
                }

                if (string.IsNullOrEmpty(this.ArchiveMeishiDataDirectory))
                {
                    LogWriter.Write(LogLevel.Debug, "名刺データの退避フォルダが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;                    
                }

                if (string.IsNullOrEmpty(this.ImageDirectory))
                {
                    LogWriter.Write(LogLevel.Debug, "名刺画像フォルダが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }

                if (string.IsNullOrEmpty(this.ArchiveImageDirectory))
                {
                    LogWriter.Write(LogLevel.Debug, "名刺画像の退避フォルダが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }

                if (string.IsNullOrEmpty(this.IxmelixIdListDirectory))
                {
                    LogWriter.Write(LogLevel.Debug, "ユニメディア画像IDリストのフォルダが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }

                if (string.IsNullOrEmpty(this.ArchiveIxmelixIdListDirectory))
                {
                    LogWriter.Write(LogLevel.Debug, "ユニメディア画像IDリストの退避フォルダが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }

                // False only when the server setting is present and all six paths are non-empty;
                // whether the folders exist and the server values are valid is checked elsewhere.
                return false;
            }
        }
    }
}
