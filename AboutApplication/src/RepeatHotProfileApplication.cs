/*
 * Runs the base HOT Profile retrieval once for each connection listed in
 * repeathotprofile-settings.txt, rewriting shared settings before each pass. A failing connection
 * is logged and counted, and the loop goes on to the next one. After all connections have run, one
 * exception reports how many failed and the last error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AboutHotProfile;
using AboutPlugin;
using AboutUtil;
using System.Xml.Serialization;
using System.ComponentModel;

namespace AboutApplication
{
    public class RepeatHotProfileApplicationSettings
    {
        /// <summary>
        /// With XmlSerializer, each list entry is read from an element named Connection.
        /// </summary>
        [XmlArrayItem("Connection")]
        public List<HotProfileConnectionEx> Connections { get; set; }
    }

    public class HotProfileConnectionEx : HotProfileConnection
    {
        /// <summary>
        /// Source folder for this connection; each pass copies it into the first source's Path.
        /// </summary>
        public string Path { get; set; }
    }

	/// <summary>
	/// HOT Profile 画像同梱情報連携処理を行う
	/// </summary>
	public class RepeatHotProfileApplication : HotProfileApplication
	{
        private const string SETTING_FILE_NAME = "repeathotprofile-settings.txt";
        private RepeatHotProfileApplicationSettings m_repeatSettings;

        public override void Load(string path)
        {
            // The repeat settings must be read before base.Load, which loads the base
            // application's own settings.
            configManager = new SimpleConfigManager(path);
            m_repeatSettings = (RepeatHotProfileApplicationSettings)ConfigManager.Deserialize(typeof(RepeatHotProfileApplicationSettings), SETTING_FILE_NAME);
            base.Load(path);
        }

        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            Exception lastException = null;
            int lastExceptionCount = 0;
            // The passes run in list order, and each one reuses the same indexWriter and result.
            foreach (HotProfileConnectionEx con in m_repeatSettings.Connections)
            {
                try
                {
                    LogWriter.Write(LogLevel.Information, String.Format("取得処理の開始 接続先:{0} モジュール:{1} 顧客ID:{2} ユーザー：{3}", con.Path, con.Module, con.CompanyCode, con.User), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                    // 取得
                    m_settings.Connection = con;
                    // Only the first source and the first item are rewritten, so every pass points
                    // them at this connection's Path and CompanyCode.
                    applicationSettings.Sources[0].Path = con.Path;
                    applicationSettings.Sources[0].Name = con.CompanyCode;
                    m_settings.Items[0].Name = con.CompanyCode;
                    // The source argument is passed through unchanged; the per-connection values
                    // reach the base only through the settings rewritten above.
                    base.CreateDocumentItemIndex(indexWriter, source, bw, ref result);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException("取得に失敗しました。接続先が残っている場合は処理を継続します。", ex, String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                    // Only the most recent exception is kept, while the counter records every
                    // failure.
                    lastException = ex;
                    lastExceptionCount += 1;
                }
            }

            if (lastException != null)
            {
                // For example, with 3 connections of which 2 fail, the message reports 2 and the
                // second failure's message. The original exception is not attached.
                throw new Exception(String.Format("接続先{0}件でエラーが発生しました。\r\n最後のエラー内容：{1}", lastExceptionCount, lastException.Message));
            }
        }
	}
}
