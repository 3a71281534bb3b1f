/*
 * Pulls business-card scan requests from one or more CRM servers, downloads and unpacks each
 * request's archive, OCRs the card images into CSV output, and reports each request's status back
 * to the CRM and into a search index. CreateDocumentItemIndex drives the run: for each server it
 * logs in, pages through the entries, drops repeated service/request pairs and raises a retry
 * counter, then passes each archive through DataUnpacking and the nested OcrRunnerAndRecordSetter.
 * When a request's version is 2 or higher and its temporary-registered flag reads "0",
 * RegistTemporaryData posts card records, a daily report with attachments and a notification to
 * the matching profile server, then writes the new ids back into ScannedProfile.csv. Each of those
 * steps deletes the records it created if it fails. Load must run first, because it reads the
 * settings file and creates the shared log record and timer that later methods change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;

using AboutPlugin;
using AboutUtil;
using AboutSugarCrm;
using AboutVerifier;
using AboutWpfControl;
using Microsoft.VisualBasic;
using System.Reflection;

using Microsoft.VisualBasic.FileIO;
using AboutHotProfile.Util;
using HotProfile.MeishiCenter.Request.Data;

namespace AboutApplication
{
    /// <summary>
    /// Overrides Load and CreateDocumentItemIndex of SimpleApplication. The nested
    /// OcrRunnerAndRecordSetter handles OCR for one request, while this class handles the CRM and
    /// profile-server steps around it.
    /// </summary>
    public class ScanDataOcrApplication : SimpleApplication
    {
        /// <summary>
        /// Names of the two XML files looked up in the per-request OCR output folder. The first
        /// supplies the extra fields for each temporary card record and the second the daily
        /// report. A missing file makes its step be skipped with success rather than fail.
        /// </summary>
        public const string XML_VALUE_FILE_NAME = "additionaldata.xml";
        public const string XML_REPORTDATA_FILE_NAME = "reportdata.xml";

        /// <summary>
        /// Created in the constructor and used only for GetRetryCount and GetTempRegistered on each
        /// entry, so a caller may replace it before processing starts.
        /// </summary>
        public SugarCrmAdapter SugarCrmAdapter { get; set; }

        /// <summary>
        /// Stays null until Load finds the settings file, and CreateDocumentItemIndex throws while
        /// it is null. Its RetryCount may be reset during the run, and the nested record setter
        /// receives this same instance before every request.
        /// </summary>
        private ScanDataDownloadSettings m_settings;

        // 項目名定義
        private const string SERVICE_NAME_DEFAULT = "sugar";

        #region SugarCRM
        /// <summary>
        /// CRM field names read from each scan request entry through entry.Get. The values come
        /// back as objects and are turned into text with GetString, so a missing field reads as an
        /// empty string.
        /// </summary>
        private const string SCAN_FIELD_CONTRACT_ID = "contract_id_c";
        private const string SCAN_FIELD_REQUEST_ID = "request_id_c";
        private const string SCAN_FIELD_REQUEST_TYPE = "request_type_c";
        private const string SCAN_FIELD_SERVICE_NAME = "service_name_c";
        private const string SCAN_FIELD_REQUEST_VERSION = "request_version_c";
        private const string SCAN_FIELD_CARD_EXCHANGE_DATE = "card_exchange_date_c";
        private const string SCAN_FIELD_OWNER_DEPARTMENT = "owner_department_c";
        private const string SCAN_FIELD_OWNER_FULL_NAME = "owner_full_name_c";
        private const string SCAN_FIELD_DESCRIPTION = "description";
        private const string SCAN_FIELD_REQUEST_COUNT = "request_count_c";
        private const string SCAN_FIELD_TEMPORARY_REGISTERED = "temporary_registered_c";
        /// <summary>
        /// Public because the retry counter written back to the CRM before each download is stored
        /// under this field. The value written is the count from GetRetryCount plus one.
        /// </summary>
        public const string SCAN_FIELD_OCR_PROCESS_COUNT = "ocr_process_count_c";
        private const string SCAN_FIELD_HANDETITTEN_TO_EXCHANGE_DATE = "handwritten_to_exchange_date_c";
        private const string SCAN_FIELD_INPUT_PRIORITY_LANGUAGE = "input_priority_language_c";
        private const string SCAN_FIELD_ENABLED_SECOND_LANGUAGE = "enabled_second_language_c";



        #endregion


        /// <summary>
        /// Settings file read by Load through ConfigManager. If it is absent, m_settings stays null
        /// and the main run fails with an error naming this file.
        /// </summary>
        private const string SETTING_FILE_NAME = "scandatadownload-settings.txt";
        /// <summary>
        /// One log record shared by the whole run. Load creates it; OcrAndSetRecord and
        /// RegistTemporaryData overwrite its service, contract and request ids; the registration
        /// and rollback steps keep changing Process, Status, RecordId and Description before each
        /// HotProfileLog.Write. Each write therefore reflects whatever the previous step left in
        /// it.
        /// </summary>
        HotProfileLogData m_logData;

        /// <summary>
        /// Used while building each temporary card record, to copy the OCR columns of one
        /// ScannedProfile.csv row into the field dictionary sent to the server.
        /// </summary>
        public OcrResultFiller OcrResultFiller { get; set; }

        /// <summary>
        /// Created once and reused for every request. Before each call the main loop refreshes its
        /// log record, settings and AppPath from this instance.
        /// </summary>
        public OcrRunnerAndRecordSetter RecordSetter { get; set; }

        /// <summary>
        /// Created in Load. The main run starts it once and stops it in each server's finally
        /// block, so the end timing entry is written once per configured server.
        /// </summary>
        private TimeMeasure m_timer;

        /// <summary>
        /// Only creates the collaborators; settings, the log record and the timer stay null until
        /// Load runs.
        /// </summary>
        public ScanDataOcrApplication()
        {
            this.SugarCrmAdapter = new SugarCrmAdapter();
            this.OcrResultFiller = new OcrResultFiller();
            RecordSetter = new OcrRunnerAndRecordSetter();
        }

        #region Private classes
        /// <summary>
        /// Holds the OCR pipeline for one request. It reads the input CSV in the unpacked folder,
        /// runs OCR over its rows, writes the result CSV into a freshly created output folder and
        /// moves the images into result folders. All of these use one ColumnNumbers value read for
        /// the request's version.
        /// </summary>
        public class OcrRunnerAndRecordSetter
        {
            /// <summary>
            /// Set by the outer class before each request to the outer shared log record, so ids
            /// written here are seen by the outer registration steps.
            /// </summary>
            public HotProfileLogData m_logData { get; set; }
            public ColumnNumbersReader ColumnNumbersReader { get; set; }
            public OutputCsvFileWriter OutputCsvFileWriter { get; set; }
            public InputCsvFileReader InputCsvFileReader { get; set; }
            public OcrRunner OcrRunner { get; set; }

            public ResultFileMover ResultFileMover { get; set; }

            /// <summary>
            /// Must be assigned before OcrAndSetRecord runs; VersionVariables, both file encodings
            /// and ZipDirectory.Output are read from it.
            /// </summary>
            public ScanDataDownloadSettings m_settings { get; set; }

            /// <summary>
            /// Base folder against which relative ZipDirectory paths are resolved. It must equal
            /// the outer AppPath so that CreateOutputFolder here and the outer RegistTemporaryData
            /// arrive at the same folder.
            /// </summary>
            public string AppPath { get; set; }

            public OcrRunnerAndRecordSetter()
            {
                // メンバー変数の初期化
                OcrRunner = new OcrRunner();
                // The reader, column reader, writer and mover are each reconfigured inside
                // OcrAndSetRecord, so state left by a previous request is overwritten before use.
                InputCsvFileReader = new InputCsvFileReader();
                ColumnNumbersReader = new ColumnNumbersReader();
                OutputCsvFileWriter = new OutputCsvFileWriter();
                ResultFileMover = new ResultFileMover();

            }

            /// <summary>
            /// まとめ処理
            /// </summary>
            /// <param name="entry">名刺依頼オブジェクト</param>
            /// <param name="sourcePath">名刺画像のあるフォルダのパス 名刺依頼絶対パス</param>
            /// <returns>まとめ処理した結果</returns>
            public RequestSerializeResultValueStep1 OcrAndSetRecord(SugarCrmEntry entry, string sourcePath, int requestImageCount)
            {
                // 処理時間測定開始
                TimeMeasure measure = new TimeMeasure();


                // 名刺依頼情報の取得
                string contractId = GetString(entry.Get(SCAN_FIELD_CONTRACT_ID));
                // The contract id and request id become folder names below, and an empty id drops
                // that level from the path, because Path.Combine skips empty segments.
                string requestId = GetString(entry.Get(SCAN_FIELD_REQUEST_ID));
                string requestType = GetString(entry.Get(SCAN_FIELD_REQUEST_TYPE));
                string serviceName = GetString(entry.Get(SCAN_FIELD_SERVICE_NAME));
                // An empty service name falls back to SERVICE_NAME_DEFAULT, so the output folder
                // and the log record match the name the main loop uses, since it applies the same
                // default.
                if (string.IsNullOrEmpty(serviceName))
                {
                    // 値がない場合は、デフォルト値を設定
                    serviceName = SERVICE_NAME_DEFAULT;
                }
                string requestVersion = GetString(entry.Get(SCAN_FIELD_REQUEST_VERSION));
                // GetBool treats only the exact text "1" as true, so "true", "True" or an empty
                // field all read as false.
                bool handwrittenToExchangeDate = GetBool(entry.Get(SCAN_FIELD_HANDETITTEN_TO_EXCHANGE_DATE));
                bool enabledSecondLanguage = GetBool(entry.Get(SCAN_FIELD_ENABLED_SECOND_LANGUAGE));

                // 処理時間の出力　依頼処理開始

                MeishiLogWriter.Write("ダウンロードOCRバッチ", "OCR",
                    "開始", measure.Start(), requestId, -1, -1);

                // Writes into the log record shared with the outer class; RegistTemporaryData
                // later sets the same three ids again for this request.
                m_logData.ServiceName = serviceName;
                m_logData.ContractId = contractId;
                m_logData.RequestId = requestId;

                // 出力先を作成
                string outputPath = CreateOutputFolder(serviceName, contractId, requestId);

                // Relative path service/contract/request kept for the result. It is attached only
                // when OCR returned code 0 or 1, so monitoring can find the request's output under
                // the configured folders.
                string baseReserveStatusDir = Path.Combine(serviceName, contractId, requestId);
                string message = string.Format("OCR処理の実行開始 {0},{1},{2},{3},{4},{5}", contractId, requestId, requestType, serviceName, requestVersion, outputPath);

                // OCR処理のメソッド呼び出し処理
                LogWriter.Write(LogLevel.INFO, message,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name)
                    );

                // 列番号を読み込む
                ColumnNumbersReader.RequestVersion = requestVersion;
                // The column layout depends on the request version. The same ColumnNumbers
                // instance is then given to the CSV writer, the CSV reader, the OCR runner and the
                // file mover, so all of them index rows the same way.
                ColumnNumbers columnNumbers = ColumnNumbersReader.ReadColumnNumbers(m_settings.VersionVariables);

                // csvファイル書き出しクラスを作る
                OutputCsvFileWriter.OutputCsvLineCreator.ZeroColumnItems =
                    string.Format(
                        "{0}\t{1}\t{2}\t{3}\t{4}",
                        GetStringWithoutFalse(entry.Get(SCAN_FIELD_CARD_EXCHANGE_DATE)), //日付
                        GetString(entry.Get(SCAN_FIELD_OWNER_DEPARTMENT)), //所属
                        GetString(entry.Get(SCAN_FIELD_OWNER_FULL_NAME)), //氏名
                        GetString(entry.Get(SCAN_FIELD_REQUEST_ID)), // 依頼ID
                        GetString(entry.Get(SCAN_FIELD_DESCRIPTION)) // 備考
                    );

                // ZeroColumnItems above joins exchange date, department, owner name, request id
                // and description with tabs, in that order; GetStringWithoutFalse turns a "False"
                // exchange date into an empty string. These per-request values replace the
                // previous request's settings on the shared line creator.
                OutputCsvFileWriter.OutputCsvLineCreator.RequestVersion = requestVersion;
                OutputCsvFileWriter.OutputCsvLineCreator.RequestType = requestType;
                OutputCsvFileWriter.OutputCsvLineCreator.EnabledSecondLangugae = enabledSecondLanguage;
                OutputCsvFileWriter.OutputCsvLineCreator.HandwrittenToExchangeDate = handwrittenToExchangeDate;
                OutputCsvFileWriter.OutputCsvLineCreator.ContractId = contractId;
                OutputCsvFileWriter.OutputCsvLineCreator.ServiceName = serviceName;
                OutputCsvFileWriter.OutputCsvLineCreator.ColumnNumbers = columnNumbers;

                // CSV読み込みクラスの準備
                InputCsvFileReader.columnNumbers = columnNumbers;

                // An empty or whitespace priority language falls back to Japanese. Otherwise the
                // text is parsed, ignoring case, as a member name of BcTransferLanguageType.
                // Enum.Parse throws for a name it does not know, and that exception leaves this
                // method uncaught.
                string input_lang = entry.Get(SCAN_FIELD_INPUT_PRIORITY_LANGUAGE).ToString();
                if (string.IsNullOrWhiteSpace(input_lang))
                {
                    OcrRunner.MdCardReader.PriorityLanguage = (int)(BcTransferUserSettings.BcTransferLanguageType.JAPANESE);
                }
                else
                {
                    OcrRunner.MdCardReader.PriorityLanguage = (int)Enum.Parse(typeof(BcTransferUserSettings.BcTransferLanguageType), input_lang, true);
                }
                // The OCR runner gets the request type, version and id, so its per-row handling
                // follows the same request settings as the CSV writer.
                OcrRunner.requestType = requestType;
                OcrRunner.requestVersion = requestVersion;
                OcrRunner.requestId = requestId;
                OcrRunner.columnNumbers = columnNumbers;

                // OCR読み込み、csv書き出しを行う

                ResultFileMover.ColumnNumbers = columnNumbers;


                // SetOcrResult returns code 3 or 4 when the input CSV is missing or empty, 1 when
                // any image failed, and 0 when every image succeeded.
                RequestSerializeResultValueStep1 resultValue = SetOcrResult(sourcePath, outputPath, requestImageCount);
                // Only codes 0 and 1 produced an output folder worth pointing to. For the early
                // error codes, RequestedPath is left as CreateResultValueStep1 set it.
                if (resultValue.ResultCode == 0 || resultValue.ResultCode == 1)
                {
                    // CSVファイルの出力フォルダ、読み込みフォルダ、エラー画像フォルダの絶対パスを設定
                    resultValue.RequestedPath = baseReserveStatusDir;
                }

                // Closes the timing entry opened at the start; it is not written when an exception
                // leaves the method earlier.
                MeishiLogWriter.Write("ダウンロードOCRバッチ", "OCR",
                            "終了", measure.Stop(), requestId);
                return resultValue;
            }

            // OCR処理をして、結果を出力したあとに結果を返す
            private RequestSerializeResultValueStep1 SetOcrResult(string sourceFolder, string csvOutputFolder, int requestImageCount)
            {

                // The counters start at zero. The same instance is handed to the OCR runner and
                // the file mover below, and the final code and messages are chosen from whatever
                // counts those collaborators leave on it.
                RequestSerializeResultValueStep1 resultValue = new RequestSerializeResultValueStep1();
                resultValue.ResultCode = 0;
                resultValue.RequestReadCount = 0;
                resultValue.ResultCardCount = 0;
                resultValue.RequestErrorCount = 0;

                // The encoding and folder must be set before IsValid is read, since validity
                // reflects whether a CSV was found in the given folder.
                InputCsvFileReader.SetEncode(m_settings.ReadFileEncode);
                InputCsvFileReader.SetFolder(sourceFolder);
                if (InputCsvFileReader.IsValid == false)
                {
                    // input.csv ファイルがなかった場合の処理
                    return MeishiRequestMonitor.CreateResultValueStep1(3, 0, requestImageCount, 0,
                                "依頼データの中身が不正です。CSVファイルが見つかりません。",
                                "エラーが発生しました。再度名刺データを転送してください。", string.Empty);
                }

                // The row sequence is enumerated several times here (Count, Any, then RunOcr), so
                // a lazily built sequence would be read again on each pass.
                IEnumerable<string[]> rowArray = InputCsvFileReader.GetInputCsvRowList();
                LogWriter.Write(LogLevel.INFO, string.Format("画像OCR処理開始：{0}件 場所：{1}", rowArray.Count(), sourceFolder), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                // An input CSV with no data rows returns code 4 before any OCR runs or output is
                // written, leaving the output folder created earlier empty.
                if(rowArray.Any() == false)
                {
                    // 最低行が不足していた場合
                    return MeishiRequestMonitor.CreateResultValueStep1(4, 0, requestImageCount, 0,
                                "依頼データの中身が不正です。CSVファイルにデータがありません。",
                                "エラーが発生しました。再度名刺データを転送してください。", string.Empty);
                }

                // The result object must be attached before RunOcr so the runner can record counts
                // on it during OCR.
                OcrRunner.resultValue = resultValue;
                OcrRunner.SetSourceFolder(sourceFolder);

                IEnumerable<ScanDataOcrResultList> listList = OcrRunner.RunOcr(rowArray);


                // csv書き出し用クラスに値を格納
                OutputCsvFileWriter.Setoutput(csvOutputFolder, Path.GetFileName(InputCsvFileReader.CsvFilePath));
                // The output file keeps the input CSV's file name and is written in the configured
                // write encoding into the freshly created output folder.
                OutputCsvFileWriter.SetEncode(m_settings.WriteFileEncode);

                // OCRの結果を書き出し
                OutputCsvFileWriter.WriteCSV(listList);


                // 成功・失敗画像フォルダ作成
                ResultFileMover.CsvOutputFolder = csvOutputFolder;
                // The mover receives the OCR result lists, the shared result object and both
                // folders, and moves the source images into result folders under the CSV output
                // folder.
                ResultFileMover.SourceFolder = sourceFolder;
                ResultFileMover.ResultValue = resultValue;

                // 名刺画像を成功・失敗フォルダの中に作成したフォルダに移動
                ResultFileMover.Move(listList);


                // 画像の読み込みに失敗していたら失敗とする。
                if (resultValue.ResultCardCount == resultValue.RequestErrorCount)
                {
                    // 全失敗

                    resultValue.ResultCode = 1;
                    // Equal card and error counts mean every card failed. For example, 5 cards
                    // with 5 errors gives code 1 with the all-failed message; 5 cards with 2
                    // errors falls to the next branch, code 1 with the partial message; 5 cards
                    // with 0 errors gives code 0. Both failure texts include the error count.
                    resultValue.ErrorDescription = "すべての画像の読み取りに失敗しました。";
                    resultValue.Description = string.Format("OCRできない画像が{0}枚ありました。ステータスが修正作業完了になりましたら、登録された名刺画像を確認して下さい。", resultValue.RequestErrorCount);
                }
                else if (resultValue.RequestErrorCount >= 1)
                {
                    // エラーがあった


                    resultValue.ResultCode = 1;
                    // Partial failure also uses code 1, so the two failure cases differ only in
                    // ErrorDescription, not in ResultCode.
                    resultValue.ErrorDescription = "一部の画像の読み取りに失敗しました。";
                    resultValue.Description = string.Format("OCRできない画像が{0}枚ありました。ステータスが修正作業完了になりましたら、登録された名刺画像を確認して下さい。", resultValue.RequestErrorCount);
                }
                else
                {
                    // 全成功
                    resultValue.ResultCode = 0;
                }

                LogWriter.Write(LogLevel.INFO, "画像OCR処理完了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return resultValue;

            }

            /// <summary>
            /// 出力先フォルダ名の作成
            /// </summary>
            /// <param name="serviceName"></param>
            /// <param name="contractId"></param>
            /// <param name="requestId"></param>
            /// <returns></returns>
            private string CreateOutputFolder(string serviceName, string contractId, string requestId)
            {

                //Outputフォルダの絶対パスを求める
                string outputDir = GetResolvedPath(m_settings.ZipDirectory.Output);

                // The folder is rebuilt as Output/service/contract/request, and any folder left by
                // an earlier attempt is deleted with its contents first, so old results never mix
                // with new ones. The outer RegistTemporaryData recomputes this exact path and
                // returns early if it does not exist.
                outputDir = Path.Combine(outputDir, serviceName, contractId, requestId);

                if (Directory.Exists(outputDir))
                {
                    // あった場合、削除
                    Directory.Delete(outputDir, true);
                }


                // フォルダを作る
                Directory.CreateDirectory(outputDir);

                return outputDir;
            }

            private string GetResolvedPath(string targetPath)
            {
                // A relative targetPath is resolved against AppPath, for example AppPath C:\app
                // with work\out gives C:\app\work\out. A rooted targetPath replaces AppPath
                // entirely, because Path.Combine keeps a rooted second argument.
                return new DirectoryInfo(Path.GetFullPath(Path.Combine(AppPath, targetPath))).FullName;
            }

        }
        #endregion
        /// <summary>
        /// Runs once before indexing. The base settings load first, then this class's settings
        /// file, the shared log record and the timer.
        /// </summary>
        public override void Load(string path)
        {
            base.Load(path);

            LogWriter.Write(
                LogLevel.INFO,
                string.Format("ダウンロード設定ファイル[{0}]の読込み", SETTING_FILE_NAME),
                string.Format(
                    "{0}.{1}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name
                )
            );

            m_settings = null;
            // When the file is absent, m_settings stays null here and the failure surfaces only
            // when CreateDocumentItemIndex runs.
            if (ConfigManager.Exists(SETTING_FILE_NAME))
            {
                m_settings = (ScanDataDownloadSettings)ConfigManager.Deserialize(typeof(ScanDataDownloadSettings), SETTING_FILE_NAME);
            }


            LogWriter.Write(
                LogLevel.INFO,
                "スキャンデータダウンロード+OCR(STEP1)初期化完了",
                string.Format(
                    "{0}.{1}",
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name
                )
                );

            // Created here rather than in the constructor, so every method that touches m_logData
            // depends on Load having run.
            m_logData = new HotProfileLogData();

            m_timer = new TimeMeasure(true);
            MeishiLogWriter.Init();
        }

        /// <summary>
        /// 名刺データ化依頼で、通常検索・法人検索に使われるインデックスを
        /// 作る。
        /// </summary>
        /// <param name="indexWriter"></param>
        /// <param name="source"></param>
        /// <param name="bw"></param>
        /// <param name="result"></param>
        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            // 処理時間測定開始
            MeishiLogWriter.Write("ダウンロードOCRバッチ",
                        "メイン処理",
                        "開始", m_timer.Start(), "");

            // Holds the entry count of the server currently being processed, and the finally block
            // logs it per server. It keeps the previous server's value when a server is skipped
            // before its entries are read.
            int requestCount = 0;

            // result.start is set once per run, while result.end is set at the end of each server
            // that completes without an exception.
            result.start = DateTime.Now;


            // Missing settings stop the whole run with an exception after logging, so no server is
            // processed.
            if (m_settings == null)
            {
                string errorMessage = string.Format("動作設定がありません。{0}を確認して下さい。", SETTING_FILE_NAME);
                LogWriter.Write(LogLevel.ERROR,
                    errorMessage,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name)
                );

                // 処理時間の出力 動作設定がありません。
                MeishiLogWriter.Write("ダウンロードOCRバッチ",
                        "メイン処理",
                        "失敗", m_timer.Stop(), "", -1, -1, "動作設定がありません。");

                throw new Exception(errorMessage);
            }

            // A missing or empty server list is handled the same way as missing settings: logged,
            // timed as a failure, then thrown.
            if (m_settings.SugarCrmServers == null || m_settings.SugarCrmServers.Count <= 0)
            {
                string errorMessage = string.Format("スキャンデータモジュールへの接続先設定がありません。{0}を確認して下さい。", SETTING_FILE_NAME);
                LogWriter.Write(LogLevel.ERROR,
                    errorMessage,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name)
                );

                // 処理時間の出力 スキャンデータモジュールへの接続先設定がありません。
                MeishiLogWriter.Write("ダウンロードOCRバッチ",
                        "メイン処理",
                        "失敗", m_timer.Stop(), "", -1, -1, "スキャンデータモジュールへの接続先設定がありません。");

                throw new Exception(errorMessage);
            }

            // リトライ回数が0未満または999より大きい場合、デフォルト値に戻す
            if (m_settings.RetryCount < 0 || m_settings.RetryCount > 999)
            {
                // Out-of-range retry limits are replaced with 1 in the shared settings, for
                // example -3 or 1000 become 1, while 0 through 999 are kept as they are.
                m_settings.RetryCount = 1;
            }

            // Each server is handled inside try/finally with no catch. An exception from one
            // server therefore leaves the loop and skips all later servers, while the finally
            // still writes the end entries for the failing server.
            foreach (SugarCrmServer sugarCrmServer in m_settings.SugarCrmServers)
            {
                try
                {
                    // 設定値に不備がないか確認
                    if (ExistIncorrectServerSetting(sugarCrmServer))
                    {
                        // 接続先設定の値が不正
                        LogWriter.Write(LogLevel.ERROR, "スキャンデータモジュールへの接続先設定が不正です。当サーバーへの接続をスキップします。",
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        MethodBase.GetCurrentMethod().Name));
                        // 処理時間の出力 接続先設定に不備があります。
                        MeishiLogWriter.Write("ダウンロードOCRバッチ",
                                "メイン処理",
                                "失敗", "", "", -1, -1,
                                string.Format("スキャンデータモジュールへの接続先設定が不正です。{0}への接続をスキップします。", sugarCrmServer.Url));

                        // A server with an empty Module, Url or User is skipped after logging to
                        // both logs, and the finally below still writes its end entries.
                        continue;
                    }

                    LogWriter.Write(LogLevel.ERROR, String.Format("名刺データ化依頼の読込み開始:{0}", sugarCrmServer.Url),
                                  string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                      MethodBase.GetCurrentMethod().Name));

                    WriteMessage(bw, 0, string.Format("{0}への接続中...", sugarCrmServer.Url));

                    // The session is disposed when the using block ends, including on continue and
                    // on an exception.
                    using (SugarCrmSession session = LoginSugarCrm(sugarCrmServer))
                    {

                        // An empty session id is how a failed login shows here. The server is
                        // skipped rather than aborting the run.
                        if (string.IsNullOrEmpty(session.Id))
                        {
                            WriteMessage(bw, 0, "ログイン出来ませんでした。処理を終了します。");
                            LogWriter.Write(LogLevel.ERROR, "ログイン出来ませんでした。処理を終了します。",
                                  string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                      MethodBase.GetCurrentMethod().Name));

                            // 処理時間の出力 ログインに失敗しました。
                            MeishiLogWriter.Write("ダウンロードOCRバッチ",
                                    "SugarCRM Login",
                                    "失敗", "", "", -1, -1,
                                    string.Format("ログイン出来ませんでした。{0}", sugarCrmServer.Url));


                            continue;
                        }

                        WriteMessage(bw, 0, "名刺データ化依頼の読込み中...");
                        // Entries come back ordered by date_entered ascending and in pages;
                        // GetScanDataEntries sets the paging limits.
                        List<SugarCrmEntry> scanDataEntryList = GetScanDataEntries(session, sugarCrmServer);
                        // A null list counts as zero entries, and the server is then finished at
                        // the check below.
                        requestCount = scanDataEntryList == null ? 0 : scanDataEntryList.Count;
                        LogWriter.Write(LogLevel.ERROR, string.Format("対象依頼の取得 {0}件", requestCount),
                          string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                              MethodBase.GetCurrentMethod().Name));

                        if (requestCount == 0)
                        {
                            WriteMessage(bw, 0, "対象依頼が存在しないため、処理を終了します。");
                            // 処理時間の出力 対象依頼がなかった。
                            LogWriter.Write(LogLevel.ERROR, "対象依頼が存在しないため、処理を終了します。",
                          string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                              MethodBase.GetCurrentMethod().Name));
                            continue;
                        }

                        // 重複した依頼をチェックし重複している依頼をログに残し処理を飛ばす
                        List<DuplicationCheckValue> duplicatedRequestIdList = GetDuplicatedRequestValues(scanDataEntryList);
                        List<SugarCrmEntry> processList = new List<SugarCrmEntry>();

                        // The list is filtered only when duplicates exist. Every entry whose
                        // service/request pair appears more than once is excluded, including its
                        // first occurrence, and each excluded entry gets a warning status in the
                        // CRM.
                        if (duplicatedRequestIdList != null && duplicatedRequestIdList.Count > 0)
                        {
                            // リスト検証
                            foreach (SugarCrmEntry entry in scanDataEntryList)
                            {
                                string requestId = GetString(entry.Get(SCAN_FIELD_REQUEST_ID));
                                string serviceName = GetString(entry.Get(SCAN_FIELD_SERVICE_NAME));

                                if (duplicatedRequestIdList.Exists(s => s.ServiceName == serviceName && s.RequestId == requestId))
                                {
                                    // 重複している
                                    LogWriter.Write(LogLevel.ERROR, string.Format("重複のため、処理対象から(サービス名:{0} 依頼ID:{1})を除外します。", serviceName, requestId),
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        MethodBase.GetCurrentMethod().Name));

                                    // 結果報告用のオブジェクトを作る
                                    RequestSerializeResultValueStep1 resultValue = new RequestSerializeResultValueStep1(){ Description = "依頼IDが重複しています。処理をスキップします。" };

                                    // 処理をスキップしたことを報告
                                    MeishiRequestMonitor.SetStatus(session, entry.Id, resultValue, RequestSerializeApplicationType.Warning);

                                    continue;
                                }
                                
                                // Kept entries stay in their original order.
                                processList.Add(entry);
                            }
                            LogWriter.Write(LogLevel.ERROR, string.Format("重複排除後の対象依頼の取得 {0}件", processList.Count),
                            string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                MethodBase.GetCurrentMethod().Name));

                            // If every entry was a duplicate, this server is finished with nothing
                            // processed.
                            if (processList.Count <= 0)
                            {
                                WriteMessage(bw, 0, "対象依頼が存在しないため、処理を終了します。");
                                LogWriter.Write(LogLevel.ERROR, "対象依頼が存在しないため、処理を終了します。",
                              string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                  MethodBase.GetCurrentMethod().Name));

                                continue;
                            }
                        }
                        else
                        {
                            // Without duplicates, the fetched list is used as it is.
                            processList = scanDataEntryList;
                        }


                        // cnt counts entries taken from the list, including ones skipped for
                        // exceeding the retry limit, so the progress text advances for them too.
                        // requestCount is the count before duplicates were removed.
                        int cnt = 0;
                        bool isTemporary = false;

                        foreach (SugarCrmEntry scanDataEntry in processList)
                        {
                            // Reset for each entry. It becomes true only when temporary
                            // registration ran and some part of it failed, and it then selects a
                            // Warning status instead of Step1.
                            isTemporary = false;
                            // Cancellation is checked only before each entry, so an entry that has
                            // already started runs to its end.
                            if (bw != null && bw.CancellationPending)
                            {
                                LogWriter.Write(LogLevel.ERROR,
                                    string.Format("ユーザー操作により処理がキャンセルされました。 ({0}件中{1}件完了時点)", requestCount, cnt),
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        MethodBase.GetCurrentMethod().Name));
                                break;
                            }

                            // 処理を開始
                            string strId = GetString(scanDataEntry.Get(SCAN_FIELD_REQUEST_ID));
                            string serviceName = GetString(scanDataEntry.Get(SCAN_FIELD_SERVICE_NAME));
                            if (string.IsNullOrEmpty(serviceName))
                            {
                                // 値がない場合は、デフォルト値を設定
                                serviceName = SERVICE_NAME_DEFAULT;
                            }

                            // The stored counter counts earlier attempts. With a limit of 1, a
                            // request whose counter is already 2 is skipped here without changing
                            // the counter, while one at 0 or 1 is processed and its counter raised
                            // to 1 or 2.
                            int retryCount = this.SugarCrmAdapter.GetRetryCount(scanDataEntry);
                            if (retryCount > m_settings.RetryCount)
                            {
                                // リトライ回数を超えた場合は処理をキャンセルしリトライ回数のカウントもしない。
                                LogWriter.Write(LogLevel.ERROR, String.Format("リトライ回数を超えているため処理をキャンセルします。依頼ID：{0}", strId),
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        MethodBase.GetCurrentMethod().Name));

                                cnt++;
                                continue;
                            }


                            LogWriter.Write(LogLevel.ERROR, String.Format("依頼処理開始 サービス名：{0} 依頼ID：{1}", serviceName, strId),
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                    MethodBase.GetCurrentMethod().Name));

                            cnt++;
                            WriteMessage(bw, 0, string.Format("依頼の処理中... ({0}件中{1}件目) 依頼ID：{2}", requestCount, cnt, strId));

                            // リトライ回数を増やす
                            retryCount++;
                            // The counter is written back to the module named in SetEntry before
                            // downloading. A failure later in this request therefore still counts
                            // as an attempt on the next run.
                            Dictionary<string, object> ofields = new Dictionary<string, object>();
                            ofields.Add(SCAN_FIELD_OCR_PROCESS_COUNT, retryCount);
                            SugarCrmSetEntryResponse reponse = session.SetEntry("velmetix_ScanDataContainers", ofields, scanDataEntry.Id);
                            // An empty id in the response means the update failed. The exception
                            // thrown below stops this server and all later servers, since the
                            // server loop has no catch.
                            if (string.IsNullOrEmpty(reponse.Id))
                            {
                                // 更新に失敗した場合エラー終了する
                                string message = string.Format("実行回数({0}.{3})の更新に失敗しました。エラーナンバー：{1} エラー：{2} 詳細：{4}",
                                    "velmetix_ScanDataContainers", reponse.ErrorNumber, reponse.Error, SCAN_FIELD_OCR_PROCESS_COUNT,
                                    reponse.ErrorDescription);
                                LogWriter.Write(LogLevel.ERROR, message,
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        MethodBase.GetCurrentMethod().Name));

                                // 処理時間の出力 実行回数の更新に失敗。
                                MeishiLogWriter.Write("ダウンロードOCRバッチ",
                                "SugarCRM 更新",
                                "失敗", "", "", -1, -1,
                                string.Format("実行回数の更新に失敗しました。{0}", sugarCrmServer.Url));

                                throw new Exception(message);
                            }

                            // ダウンロード
                            SugarCrmGetScanDataResponse response = session.GetScanData(scanDataEntry.Id);

                            RequestSerializeResultValueStep1 resultValue = null;


                            // The image count defaults to 1 when the field is empty, and
                            // non-numeric text makes TryParse write 0. For example "12" gives 12,
                            // "" gives 1 and "abc" gives 0. The count is only passed into the
                            // error results built by CreateResultValueStep1.
                            string requestImageCountStr = GetString(scanDataEntry.Get(SCAN_FIELD_REQUEST_COUNT));
                            int requestImageCount = 1;
                            if (!string.IsNullOrEmpty(requestImageCountStr))
                            {
                                Int32.TryParse(requestImageCountStr, out requestImageCount);
                            }


                            // 依頼に添付ファイルが存在しない場合はスキップする
                            if (string.IsNullOrEmpty(response.FileName))
                            {
                                // A request without an attachment gets a warning status but is not
                                // written to the index, and its retry counter has already been
                                // raised.
                                LogWriter.Write(LogLevel.ERROR, String.Format("ファイルが存在しないため、処理をスキップします。 DocumentName={0}", response.DocumentName),
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                    MethodBase.GetCurrentMethod().Name));
                                resultValue = new RequestSerializeResultValueStep1(){ Description = "依頼データが登録されていません。処理をスキップします。" };
                                MeishiRequestMonitor.SetStatus(session, scanDataEntry.Id, resultValue, RequestSerializeApplicationType.Warning);
                                MeishiLogWriter.Write("ダウンロードOCRバッチ", "ダウンロード/解凍・復号", "失敗", "", strId, -1, -1,
                                    string.Format("ファイルが存在しないため、処理をスキップします。"));
                                continue;
                            }
                            
                            TimeMeasure measure = new TimeMeasure();

                            // 解凍を開始
                            MeishiLogWriter.Write("ダウンロードOCRバッチ", "ダウンロード/解凍・復号",
                                "開始", measure.Start(), strId);

                            string outputPath = string.Empty;
                            try
                            {
                                // Any failure while saving, decrypting or extracting becomes a
                                // code 6 result whose error text includes the exception message.
                                // That result is written to the CRM with the Step1 type and to the
                                // index before moving on to the next entry.
                                outputPath = DataUnpacking(response, strId, serviceName);
                            }
                            catch (Exception ex)
                            {
                                resultValue = MeishiRequestMonitor.CreateResultValueStep1(6, 0, requestImageCount, 0, "依頼データが不正です。" + ex.Message, "エラーが発生しました。再度名刺データを転送してください。", string.Empty);
                                // エラーログ記録
                                MeishiLogWriter.Write("ダウンロードOCRバッチ", "ダウンロード/解凍・復号", "失敗", "", strId, -1, -1,
                                    string.Format("依頼データのダウンロードまたは解凍・復号に失敗しました。"));
                                MeishiRequestMonitor.SetStatus(session, scanDataEntry.Id, resultValue, RequestSerializeApplicationType.Step1);
                                WriteScanDataLog(indexWriter, source, scanDataEntry, resultValue, ref result);
                                // 次の考慮へ
                                continue;
                            }

                            // 解凍が終了
                            MeishiLogWriter.Write("ダウンロードOCRバッチ", "ダウンロード/解凍・復号",
                                "終了", measure.Stop(), strId);

                            // DataUnpacking returns the extraction folder, which OcrAndSetRecord
                            // reads the images and CSV from; results are written to the separate
                            // Output folder.
                            if (!string.IsNullOrEmpty(outputPath))
                            {
                                // OCR処理とレコードの更新
                                RecordSetter.m_logData = m_logData;
                                // The nested setter receives the current log record, settings and
                                // AppPath before each request, so both sides share one log record
                                // and resolve the same folders.
                                RecordSetter.m_settings = m_settings;
                                RecordSetter.AppPath = AppPath;
                                resultValue = RecordSetter.OcrAndSetRecord(scanDataEntry, outputPath, requestImageCount);

                                string requestVersion = GetString(scanDataEntry.Get(SCAN_FIELD_REQUEST_VERSION));
                                string gettemporary = GetString(scanDataEntry.Get(SCAN_FIELD_TEMPORARY_REGISTERED));

                                // GetTempRegistered turns the raw field into a flag string. Only
                                // "0" together with a request version of 2 or more triggers
                                // temporary registration: version "2" with "0" registers, while
                                // "1" or an unparsable version skips it.
                                string isTemporaryStr = this.SugarCrmAdapter.GetTempRegistered(gettemporary);

                                LogWriter.Write(LogLevel.ERROR, String.Format("依頼バージョン：{0} 仮登録フラグ：{1}", requestVersion, isTemporaryStr),
                                      string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                          MethodBase.GetCurrentMethod().Name));

                                // 仮登録処理
                                double dRequestVersion = 0;
                                if (Double.TryParse(requestVersion, out dRequestVersion))
                                {
                                    if (dRequestVersion >= 2 && isTemporaryStr == "0")
                                    {
                                        LogWriter.Write(LogLevel.ERROR, String.Format("仮登録処理開始 サービス名：{0} 依頼ID：{1}", serviceName, strId),
                                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                    MethodBase.GetCurrentMethod().Name));

                                        string contract_id = GetString(scanDataEntry.Get(SCAN_FIELD_CONTRACT_ID));
                                        TemporaryResistrationResult temporaryResult = null;
                                        // The call assigns temporaryResult before any early
                                        // return, so it is non-null here unless the call threw.
                                        this.RegistTemporaryData(outputPath, serviceName, contract_id, strId, ref temporaryResult);
                                        if (temporaryResult != null)
                                        {
                                            // ロールバック処理：仮登録に成功した場合はエラー時に仮登録を解除
                                            try
                                            {
                                                // Writing the registration result to the CRM is the
                                                // guarded step. If it throws, the created card and
                                                // report records are deleted on the profile server
                                                // and the exception is rethrown, which ends this
                                                // server's processing.
                                                MeishiRequestMonitor.SetStatus(session, scanDataEntry.Id, temporaryResult);
                                            }
                                            catch (Exception)
                                            {
                                                this.RollbackTemporaryData(temporaryResult);
                                                throw;
                                            }

                                            // 仮登録に一部でも失敗している場合は警告扱い
                                            isTemporary = !temporaryResult.TemporaryBusinessCard || !temporaryResult.DailyReport || !temporaryResult.UpdateScennedProfile;
                                        }
                                        LogWriter.Write(LogLevel.ERROR, String.Format("仮登録処理終了 サービス名：{0} 依頼ID：{1}", serviceName, strId),
                                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                    MethodBase.GetCurrentMethod().Name));
                                    }
                                }

                                try
                                {
                                    // outputPath here is the extraction folder, not the OCR output
                                    // folder. It is removed once OCR and registration are done,
                                    // and a failure to remove it is ignored.
                                    if (Directory.Exists(outputPath))
                                    {
                                        // あった場合、削除
                                        Directory.Delete(outputPath, true);
                                    }

                                }
                                catch
                                {
                                    //削除に失敗してもとりあえず処理を続ける
                                }
                            }

                            // 警告扱い
                            RequestSerializeApplicationType monitorType = isTemporary
                                ? RequestSerializeApplicationType.Warning
                                : RequestSerializeApplicationType.Step1;

                            // SugarCrm に wanning ステータスを書き込む
                            MeishiRequestMonitor.SetStatus(session, scanDataEntry.Id, resultValue, monitorType);

                            // The index entry is written for every request that reaches this
                            // point; WriteScanDataLog also accepts a null result and then adds
                            // only the fixed and configured fields.
                            WriteScanDataLog(indexWriter, source, scanDataEntry, resultValue, ref result);
                            if (resultValue != null)
                            {
                                LogWriter.Write(LogLevel.ERROR, String.Format("依頼処理正常終了 処理：{0}枚 読込み失敗：{1}枚", resultValue.ResultCardCount, resultValue.RequestErrorCount),
                                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                            MethodBase.GetCurrentMethod().Name));

                            }


                        }
                    }

                    // Set only when the server's loop finishes normally; an exception leaves it at
                    // its previous value.
                    result.end = DateTime.Now;
                }
                finally
                {
                    // Clears the progress text and writes the end entries for this server, whether
                    // it succeeded, was skipped or threw.
                    WriteMessage(bw, 0, "");
                    LogWriter.Write(
                        LogLevel.ERROR,
                        String.Format("名刺データ化依頼の読込み終了：{0} 依頼数：{1}", sugarCrmServer.Url, requestCount),
                        string.Format(
                            "{0}.{1}",
                            MethodBase.GetCurrentMethod().DeclaringType.FullName,
                            MethodBase.GetCurrentMethod().Name
                            )
                        );

                    // 処理時間の出力 メイン処理終了。
                    MeishiLogWriter.Write("ダウンロードOCRバッチ",
                                "メイン処理",
                                "終了", m_timer.Stop(), "");
                }
            }
        }

        /// <summary>
        /// 仮登録メソッド：テンポラリ名刺、報告管理に登録する
        /// </summary>
        private void RegistTemporaryData(string sourcePath, string serviceName, string contractId, string requestId, ref TemporaryResistrationResult result)
        {
            // The caller's result object is reused if one is given; otherwise a new one is
            // created, so the caller gets a non-null result back even on the early return below.
            if (result == null)
            {
                result = new TemporaryResistrationResult();
            }

            // 出力先
            string outputPath = GetResolvedPath(this.m_settings.ZipDirectory.Output);
            // This is the same path the nested setter's CreateOutputFolder built. If OCR did not
            // create it, nothing is registered and the result flags stay as constructed.
            outputPath = System.IO.Path.Combine(outputPath, serviceName, contractId, requestId);
            if (!System.IO.Directory.Exists(outputPath))
            {
                return;
            }

            result.OutputFolderPath = outputPath;

            // The shared log record is set to this request's ids before any HotProfileLog.Write
            // below.
            this.m_logData.ServiceName = serviceName;
            this.m_logData.ContractId = contractId;
            this.m_logData.RequestId = requestId;

            // id のリスト。
            List<Tuple<string, string>> recordIdList = new List<Tuple<string, string>>();
            string reportId = null;
            // Filled from the first CSV row's owner user id and passed on as the report's user_id;
            // it stays empty if no CSV row was read.
            string userId = string.Empty;
            result.TemporaryBusinessCard = this.SetTemporaryBusinessCard(sourcePath, outputPath, serviceName, contractId, requestId, ref userId, ref recordIdList);
            if (result.TemporaryBusinessCard)
            {
                // The ids are captured before SetDailyReports runs, because a failing report step
                // deletes the card records and clears recordIdList.
                result.TemporaryBusinessCardIds = new HashSet<string>(recordIdList.Select(item => item.Item2));
            }
            // Runs even when card registration failed; with an empty list, the report links no
            // cards.
            result.DailyReport = this.SetDailyReports(outputPath, serviceName, contractId, userId, ref recordIdList, ref reportId);
            if (result.DailyReport)
            {
                result.DailyReportId = reportId;
            }
            // After a failed report step the list is empty, so this returns true without touching
            // the CSV.
            result.UpdateScennedProfile = this.AddTemporaryMeishiIdToScannedProfile(outputPath, ref recordIdList);
        }

        /// <summary>
        /// 仮登録に失敗した場合のロールバック処理
        /// </summary>
        /// <param name="result"></param>
        private void RollbackTemporaryData(TemporaryResistrationResult result)
        {


            // Used only when writing the registration result to the CRM fails. It logs in again
            // through the v1 API with the server matched by service and contract, then deletes the
            // card and report records that the result says were created.
            MeishiLogWriter.Write("ダウンロードOCRバッチ", "仮登録のロールバック", "開始", "", this.m_logData.RequestId);
            TimeMeasure measure = new TimeMeasure(true);

            // セッションを生成するために必要な情報を1度だけ取得する
            HotProfileServer server = new HotProfileServer();
            // Matching ignores letter case on service and company code, and the first match wins.
            // Without a match, server stays a blank instance and the login below is attempted with
            // its empty Url.
            foreach (HotProfileServer mserver in this.m_settings.HotProfileServers)
            {
                if (mserver.Service.ToLower() == this.m_logData.ServiceName.ToLower() &&
                    mserver.CompanyCode.ToLower() == this.m_logData.ContractId.ToLower())
                {
                    server = mserver;
                    break;
                }
            }
            // セッションを作る、ここでログイン失敗なら再試行しない
            HotProfileSession session = new HotProfileSession();
            try
            {
                string path = "api/v1/";
                // The API prefix is appended directly to Url, so configured Urls need a trailing
                // separator.
                session.Login(server.Url + path, this.m_logData.ContractId, server.User, server.Password);
            }
            catch (Exception)
            {
                LogWriter.Write(LogLevel.ERROR,
                    String.Format("仮登録先へのログインに失敗しました。：URL：{2} ServiceName：{0}  requestId：{1}", this.m_logData.ServiceName, this.m_logData.RequestId, server.Url),
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));

                MeishiLogWriter.Write("ダウンロードOCRバッチ", "仮登録のロールバック", "失敗", measure.Stop(), this.m_logData.RequestId, -1, -1, "ログインに失敗しました。");
                return;
            }

            // Card records are deleted only when the card step reported success and left ids. The
            // report is deleted separately because it lives in a different module.
            if (result.TemporaryBusinessCard && result.TemporaryBusinessCardIds.Any())
            {
                // 報告データ以外を削除
                this.DeleteTemporaryData(result.TemporaryBusinessCardIds.ToList(), session, this.m_logData.ServiceName, this.m_logData.ContractId, result.OutputFolderPath, "temporary_business_cards");
            }

            if (result.DailyReport && !string.IsNullOrEmpty(result.DailyReportId))
            {
                // 報告データを削除
                this.DeleteTemporaryData(new List<string>() { result.DailyReportId }, session, this.m_logData.ServiceName, this.m_logData.ContractId, result.OutputFolderPath, "daily_reports");
            }


            MeishiLogWriter.Write("ダウンロードOCRバッチ", "仮登録のロールバック", "終了", measure.Stop(), this.m_logData.RequestId, 0, 0);

        }

        /// <summary>
        /// 仮登録を実行し、登録を行ったデータのidをリストに追加する
        /// </summary>
        private bool SetTemporaryBusinessCard(string sourcePath, string outputPath, string service, string contractId, string requestId, ref string userId, ref List<Tuple<string, string>> tempIdList)
        {
                // Creates one temporary card record per data row of ScannedProfile.csv, using the
                // fields from additionaldata.xml plus the OCR columns. It uploads front and back
                // images and records each image name with its new id. A missing XML is accepted
                // and returns true with nothing created; any failure after records exist deletes
                // all of them and returns false.
                LogWriter.Write(LogLevel.ERROR, string.Format("SetTemporaryBusinessCard() start：：ServiceName：{0} requestId：{1}", service, requestId),
                               string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                   MethodBase.GetCurrentMethod().Name));

                MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "開始", "", requestId);
                TimeMeasure measure = new TimeMeasure(true);

                // サーバー情報を取得して存在を確認する
                HotProfileServer targetServer = new HotProfileServer();
                // The first server matching service and company code, ignoring case, wins. With no
                // match, targetServer keeps an empty Url, which the check below reports as missing
                // connection data.
                foreach (HotProfileServer server in this.m_settings.HotProfileServers)
                {
                    if (server.Service.ToLower() == service.ToLower() && server.CompanyCode.ToLower() == contractId.ToLower())
                    {
                        targetServer = server;
                        break;
                    }
                }
                if (targetServer == null || string.IsNullOrEmpty(targetServer.Url))
                {
                    LogWriter.Write(LogLevel.ERROR,
                        String.Format("仮登録先の接続情報がありません。：ServiceName：{0} requestId：{1}", service, requestId),
                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                            MethodBase.GetCurrentMethod().Name));

                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", "", requestId, -1, -1, "仮登録先の接続情報がありません。");

                    return false;
                }

                // セッションを作る、ここでログイン失敗なら再試行しない
                HotProfileSession session = new HotProfileSession();
                try
                {
                    string path = "api/v1/";
                    // A login failure returns false before anything is created, so no rollback is
                    // needed.
                    session.Login(targetServer.Url + path, contractId, targetServer.User, targetServer.Password);
                }
                catch (Exception)
                {
                    LogWriter.Write(LogLevel.ERROR,
                        String.Format("仮登録先へのログインに失敗しました。：URL：{2} ServiceName：{0}  requestId：{1}", service, requestId, targetServer.Url),
                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                            MethodBase.GetCurrentMethod().Name));

                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", measure.Stop(), requestId, -1, -1, "仮登録先へのログインに失敗しました。");

                    return false;
                }

                // 仮登録を行う
                int interfaceCount = 0;
                // The XML sits in the OCR output folder; if it is absent, the else branch returns
                // true and logs the skip.
                string filePath = Path.Combine(outputPath, XML_VALUE_FILE_NAME);
                SimpleConfigManager manager = new SimpleConfigManager(filePath);
                if (File.Exists(filePath))
                {
                    // 念のためエラーハンドリング
                    BusinessCardAdditionalDataList valueList = null;
                    // An unreadable or wrongly typed XML gives null through the as cast, and the
                    // method returns false with no records created.
                    valueList = manager.Deserialize(typeof(BusinessCardAdditionalDataList), filePath) as BusinessCardAdditionalDataList;
                    if (valueList == null)
                    {
                        if (session != null)
                        {
                            session.Dispose();
                        }
                        return false;
                    }

                    // The dictionary is built once and reused for every row, so a key set for one
                    // row stays for the next unless SetOCRData or a later assignment replaces it.
                    // request_key ties each record to this request.
                    Dictionary<string, object> ofields = new Dictionary<string, object>();
                    ofields.Add("request_key", requestId);

                    foreach (BusinessCardAdditionalData data in valueList.Data)
                    {
                        // Entries named note in any letter case are left out, because note is set
                        // from the CSV's first row instead. A name repeated in the XML makes
                        // Dictionary.Add throw before the guarded block starts.
                        if (data.Name.ToLower() != "note")
                        {
                            ofields.Add(data.Name, data.Value);
                        }
                    }

                    try
                    {
                    string scanFilePath = Path.Combine(outputPath, "ScannedProfile.csv");
                    // Without the CSV there is nothing to register, so the session is disposed and
                    // false returned; the return still passes through the outer finally.
                    if (!File.Exists(scanFilePath))
                    {
                        if (session != null)
                        {
                            session.Dispose();
                        }

                        LogWriter.Write(LogLevel.ERROR,
                        String.Format("ScannedProfile.csvが見つかりません。リアルタイム報告への登録をスキップします。：：ServiceName：{0} requestId：{1}", service, requestId),
                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                            MethodBase.GetCurrentMethod().Name));

                        MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", "", requestId, -1, -1, "ScannedProfile.csvが見つかりません。");
                        return false;
                    }

                    TextFieldParser parser = null;
                    try
                    {
                        bool skip = false;
                        bool userSetFlag = false;
                        // The file is read as UTF-8 with quoted, comma-separated fields and
                        // whitespace kept, and the first line is skipped as the header with
                        // ReadLine.
                        parser = new TextFieldParser(scanFilePath, System.Text.Encoding.GetEncoding("UTF-8"));
                        parser.HasFieldsEnclosedInQuotes = true;
                        parser.SetDelimiters(",");
                        parser.TrimWhiteSpace = false;
                        m_logData.Process = "temporary_business_cards";
                        while (!parser.EndOfData)
                        {
                            if (skip == false)
                            {
                                parser.ReadLine();
                                skip = true;
                                continue;
                            }
                            else
                            {
                                string[] oFields = parser.ReadFields();
                                // Each data row must have more than 33 fields, because index 32
                                // holds the front image path and index 33 the back image path. A
                                // shorter row throws, and the outer catch deletes every record
                                // created so far.
                                if (oFields.Length <= 33)
                                {
                                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", "", requestId, -1, -1, "ScannedProfile.csvの内容が不正です。");
                                    throw new Exception();
                                }
                                

                                // Only the first data row supplies the shared values. Its first
                                // column is split on tabs: part 0 becomes trade_on, part 4 note
                                // and part 5 owner_user_id, which is also returned through userId
                                // for the report step. A first column with fewer than six parts
                                // throws and triggers the same rollback.
                                if (!userSetFlag)
                                { // 初回のみ、行数などを設定
                                    userSetFlag = true;
                                    string[] accompany = oFields[0].Split('\t'); // 同行者列
                                    ofields["trade_on"] = accompany[0]; // 年月日
                                    ofields["note"] = accompany[4]; // 備考
                                    ofields["owner_user_id"] = accompany[5]; // ユーザID
                                    userId = accompany[5];
                                }


                                // SetOCRData fills the shared dictionary from this row's columns
                                // before the record is created, replacing values left by the
                                // previous row for the keys it sets.
                                OcrResultFiller.SetOCRData(ofields, oFields);
                                TimeMeasure tempRecordMeasure = new TimeMeasure(true);
                                // Each row creates its own record in the temporary_business_cards
                                // module, and the timing of that single call becomes the row's log
                                // description.
                                HotProfileSetEntryResponse recordResponse = session.SetEntry("temporary_business_cards", ofields);
                                tempRecordMeasure.Stop();
                                // The pair is added before the error check, so a failed create
                                // still has its id in the list the rollback deletes. Item1 is the
                                // front image's file name without folders, which SetDailyReports
                                // matches for report versions 520 and up.
                                tempIdList.Add(new Tuple<string, string>(Path.GetFileName(oFields[32]), recordResponse.Id));

                                m_logData.ImageFile = oFields[32];
                                m_logData.RecordId = recordResponse.Id;
                                // Description starts each row as the create timing text;
                                // SetHotProfileResponseData then appends the server messages,
                                // separated by " / ".
                                m_logData.Description = tempRecordMeasure.ToString();
                                SetHotProfileResponseData(recordResponse.Error, recordResponse.ErrorMessage, ref m_logData);
                                // One line per created record goes to result.log in the output
                                // folder, whatever its status.
                                HotProfileLog.Write(Path.Combine(outputPath, "result.log"), m_logData);

                                if (recordResponse.Error)
                                {
                                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", "", requestId, -1, -1, "リアルタイム報告の登録に失敗しました。");
                                    throw new Exception();
                                }

                                #region 画像ファイルの転送
                                // The front image is optional. An empty column skips the upload,
                                // and the record is kept without a front image.
                                if (!string.IsNullOrEmpty(oFields[32]))
                                {
                                    // 画像がある場合だけ
                                    string setFilePath = Path.Combine(outputPath, oFields[32].Replace('\\', Path.DirectorySeparatorChar));

                                    // 写メールへの送信上限を超えた場合、画像を変換する
                                    setFilePath = AboutUtil.ImageConvertUtil.Convert(setFilePath, sourcePath, this.m_settings.TemporaryImageSetting.GetImageFormat(), this.m_settings.TemporaryImageSetting.Size);
                                    // Convert returns the path to send, possibly converted to the
                                    // configured format and size. An empty return means conversion
                                    // failed, and the whole card step rolls back.
                                    if (string.IsNullOrEmpty(setFilePath))
                                    {
                                        // 表面の変換に失敗
                                        LogWriter.Write(LogLevel.ERROR, string.Format("表面画像の変換に失敗しました。[{0}]", Path.Combine(outputPath, oFields[32])),
                                           string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                               MethodBase.GetCurrentMethod().Name));

                                        MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", measure.Stop(), requestId, -1, -1, "表面画像の変換に失敗しました。");

                                        throw new Exception();
                                    }

                                    // The upload goes to the record just created. An error
                                    // response triggers rollback of every record created for this
                                    // request.
                                    HotProfileSetImageFileResponse recordResponseTC1 = session.SetImageFile("temporary_business_cards", recordResponse.Id, HotProfileSession.ImageFileType.Front, setFilePath);
                                    SetHotProfileResponseData(recordResponseTC1.Error, recordResponseTC1.ErrorMessage, ref m_logData);
                                    if (recordResponseTC1.Error)
                                    {
                                        // エラー処理
                                        LogWriter.Write(LogLevel.ERROR, string.Format("表面画像の登録に失敗しました。[{0}]", Path.Combine(outputPath, oFields[32])),
                                            string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                MethodBase.GetCurrentMethod().Name));

                                        MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", measure.Stop(), requestId, -1, -1, "表面画像の登録に失敗しました。");

                                        throw new Exception();
                                    }
                                }



                                // The back image follows the same rules as the front one, using
                                // column 33 and the Back image type.
                                if (!string.IsNullOrEmpty(oFields[33]))
                                {
                                    // 画像がある場合だけ
                                    string setFilePath = Path.Combine(outputPath, oFields[33].Replace('\\', Path.DirectorySeparatorChar));
                                    
                                    // 写メールへの送信上限を超えた場合、画像を変換する
                                    setFilePath = AboutUtil.ImageConvertUtil.Convert(setFilePath, sourcePath, this.m_settings.TemporaryImageSetting.GetImageFormat(), this.m_settings.TemporaryImageSetting.Size);
                                    if (string.IsNullOrEmpty(setFilePath))
                                    {
                                        // 裏面の変換に失敗
                                        LogWriter.Write(LogLevel.ERROR, string.Format("裏面画像の変換に失敗しました。[{0}]", Path.Combine(outputPath, oFields[33])),
                                           string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                               MethodBase.GetCurrentMethod().Name));

                                        MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", measure.Stop(), requestId, -1, -1, "裏面画像の変換に失敗しました。");

                                        throw new Exception();
                                    }

                                    HotProfileSetImageFileResponse recordResponseTC2 = session.SetImageFile("temporary_business_cards", recordResponse.Id, HotProfileSession.ImageFileType.Back, setFilePath);
                                    SetHotProfileResponseData(recordResponseTC2.Error, recordResponseTC2.ErrorMessage, ref m_logData);
                                    if (recordResponseTC2.Error)
                                    {
                                        // エラー処理
                                        LogWriter.Write(LogLevel.ERROR, string.Format("裏面画像の登録に失敗しました。[{0}]", Path.Combine(outputPath, oFields[33])),
                                            string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                MethodBase.GetCurrentMethod().Name));

                                        MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", measure.Stop(), requestId, -1, -1, "裏面画像の登録に失敗しました。");

                                        throw new Exception();
                                    }
                                }
                                #endregion

                                // Counts records fully created together with their images; the end
                                // timing entry reports this count.
                                interfaceCount++;
                            }
                        }


                    }
                    catch(Exception ex)
                    {
                        // The inner catch only writes the timing failure entry and rethrows, so
                        // the outer catch can roll back.
                        MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "失敗", measure.Stop(), requestId, -1, -1,
                            string.Format("例外が発生しました。{0}", ex.Message));
                        throw;
                    }
                    finally
                    {
                        // The parser is closed whether or not the rows succeeded, before the outer
                        // catch runs its rollback.
                        if (parser != null)
                        {
                            parser.Close();
                            parser.Dispose();
                        }
                    }
                    }
                    catch
                    {
                        // 登録済みの仮登録データを削除
                        m_logData.Status = -1;
                        // The failure is logged with status -1 before deletion. Because a catch
                        // runs before the outer finally, the session used for deletion is still
                        // open here.
                        HotProfileLog.Write(Path.Combine(outputPath, "result.log"), m_logData);
                        this.DeleteTemporaryData(tempIdList.Select(item => item.Item2).ToList(), session, service, contractId, outputPath, m_logData.Process);
                        // Clearing the list keeps later steps from linking or writing back ids of
                        // deleted records.
                        tempIdList.Clear();
                        return false;
                    }
                    finally
                    {
                        // Disposes the session on every path through the outer try, including the
                        // early return for a missing CSV.
                        if (session != null)
                        {
                            session.Dispose();
                        }
                    }
                }
                else
                {
                    // XMLファイルが存在しないのは許容する
                    LogWriter.Write(LogLevel.ERROR,
                        String.Format("XMLファイルが存在しないためリアルタイム報告への登録をスキップします。：ServiceName：{0} requestId：{1}", service, requestId),
                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                            MethodBase.GetCurrentMethod().Name));

                    // A request without the XML is treated as having no temporary cards; the
                    // report step then runs with an empty id list and an empty user id.
                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "終了", measure.Stop(), requestId, 0, 0, "XMLファイルが存在しないためリアルタイム報告への登録をスキップしました。");

                    return true;
                }
            LogWriter.Write(LogLevel.ERROR, string.Format("SetTemporaryBusinessCard() end：：ServiceName：{0} requestId：{1}", service, requestId),
                      string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                          MethodBase.GetCurrentMethod().Name));

            MeishiLogWriter.Write("ダウンロードOCRバッチ", "リアルタイム報告への登録", "終了", measure.Stop(), requestId, interfaceCount, 0);

            return true;
        }

        /// <summary>
        /// 報告管理への登録を行う
        /// </summary>
        private bool SetDailyReports(string outputPath, string service, string contractId, string userId, ref List<Tuple<string, string>> tempIdList, ref string reportId)
        {
                // Creates one daily report from reportdata.xml through the v2 API, links it to the
                // temporary cards created for this request, then attaches files and sends a
                // notification. A missing XML returns true. Any failure after the report fields
                // are sent deletes the report if it got an id and every card in tempIdList, clears
                // the list and returns false.
                LogWriter.Write(LogLevel.ERROR, string.Format("SetDailyReports() start"),
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                    MethodBase.GetCurrentMethod().Name));

                // ファイルを探す
                string filePath = Path.Combine(outputPath, XML_REPORTDATA_FILE_NAME);
                if (!File.Exists(filePath))
                {
                    // ReportData.xmlがない、仮登録だけできていることを前提とした処理なのでチェックだけして終了
                    LogWriter.Write(LogLevel.ERROR, string.Format("ReportData.xmlがないため報告管理への登録をスキップします。"),
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                    MethodBase.GetCurrentMethod().Name));

                    // Without report data there is nothing to register, and the cards already
                    // created stay as they are.
                    return true;
                }

                string nowDirectry = "";
                try
                {
                    // The log key is the last folder name of outputPath, split on backslash only.
                    // For example D:\out\sugar\c1\r9 gives r9, and a path with no backslash gives
                    // the whole string, since LastIndexOf returns -1.
                    nowDirectry = outputPath.Substring(outputPath.LastIndexOf("\\") + 1);
                }
                catch (Exception)
                {
                }
                TimeMeasure measure = new TimeMeasure();
                MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告管理への登録", "開始", measure.Start(), nowDirectry);

                //session作成
                HotProfileServer server = new HotProfileServer();

                foreach (HotProfileServer matchServer in this.m_settings.HotProfileServers)
                {
                    if (matchServer.Service.ToLower() == service.ToLower() && matchServer.CompanyCode.ToLower() == contractId.ToLower())
                    {
                        server = matchServer;
                        break;
                    }
                }

                // With no matching server this returns false without deleting the cards; they
                // remain registered and only the report is missing.
                if (server == null || string.IsNullOrEmpty(server.Url))
                {
                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告管理への登録", "失敗", measure.Stop(), nowDirectry, -1, -1, "接続情報がありません。");
                    return false;
                }

                // セッションを作る、ここでログインがリトライされたら失敗
                HotProfileSession session = new HotProfileSession();
                try
                {
                    // Reports use the v2 API prefix, while card records and deletions use v1.
                    string path = "api/v2/";
                    session.Login(server.Url + path, contractId, server.User, server.Password);
                }
                catch (Exception)
                {
                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告管理への登録", "失敗", measure.Stop(), nowDirectry, -1, -1, "ログインに失敗しました。");
                    return false;
                }



                // XMLから値を取得
                SimpleConfigManager manager = new SimpleConfigManager(filePath);
                ReportDataList reportData = null;
                // A null result covers both an unreadable file and a different root type.
                reportData = manager.Deserialize(typeof(ReportDataList), filePath) as ReportDataList;
                if (reportData == null)
                {
                    // 念のためエラーハンドリング
                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告管理への登録", "失敗", measure.Stop(), nowDirectry, -1, -1, "ReportData.xmlの解析に失敗しました。");
                    return false;
                }
                // フィールドを取得
                Dictionary<string, object> ofields = new Dictionary<string, object>();
                ofields.Add("user_id", userId);
                // File entries are left out here; SetAttachments uploads them later, and from
                // version 520 the entry named client_temporary_business_card_id is used to find
                // the card id.
                foreach (ReportData data in reportData.Data.Where(data => !data.IsFile))
                {
                    ofields.Add(data.Name, data.Value);
                }

                // 選択フィールドを取得
                foreach (ReportListData data in reportData.ListData)
                {
                    int outId = 0;
                    if (Int32.TryParse(data.Name, out outId))
                    {
                        // A list name that parses as an integer is treated as a custom field and
                        // sent as a CustomFieldParam holding its select value and values. Other
                        // names are sent as a plain string array; for example "17" becomes a
                        // custom field and "category" a plain array.
                        ofields.Add(data.Name, new CustomFieldParam(data.Select, data.Values.ToArray()));
                    }
                    else
                    {
                        ofields.Add(data.Name, data.Values.ToArray());
                    }
                }

                // Before version 520, the report links to the first created card id, or null when
                // there is none. From 520 on, the XML carries the card's image file name, which is
                // matched against Item1 of tempIdList. For example, the value card01.jpg picks the
                // id created for the row whose front image file is card01.jpg.
                if (reportData.Version < 520)
                {
                    // バージョン反映では仮登録時には戻り値でIdをつけて報告時に入力する処理だったが
                    // 520では仮登録前の値を持った入力情報でIdを除いた状態での保存を行うのでここで入れる
                    string temporaryBusinessCardId = tempIdList.Select(item => item.Item2).FirstOrDefault();
                    ofields.Add("client_temporary_business_card_id", temporaryBusinessCardId);
                }
                else
                {
                    // 520以降では、仮登録前は仮登録時に生成されたファイル名を持ち
                    // 各ファイルにDBで生成されたIdに相当する値は無い
                    ReportData tempClientData = reportData.Data.Find(data => data.IsFile && data.Name == "client_temporary_business_card_id");
                    if (tempClientData != null)
                    {
                        string id = tempIdList.Where(item => item.Item1 == tempClientData.Value).Select(item => item.Item2).FirstOrDefault();
                        ofields.Add("client_temporary_business_card_id", id);
                    }
                }

                // 空にしていると値が登録されないので空のまま登録できる値は"false"にする
                if (!ofields.ContainsKey("next_accompany_flg"))
                {
                    // A missing or empty flag is sent as "false", so the field is always present
                    // in the request.
                    ofields.Add("next_accompany_flg", "false");
                }
                else if (string.IsNullOrEmpty((string)ofields["next_accompany_flg"]))
                {
                    ofields["next_accompany_flg"] = "false";
                }
                if (!ofields.ContainsKey("superior_confirmation_flg"))
                {
                    ofields.Add("superior_confirmation_flg", "false");
                }
                else if (string.IsNullOrEmpty((string)ofields["superior_confirmation_flg"]))
                {
                    ofields["superior_confirmation_flg"] = "false";
                }

                //フィールドの設定
                // 報告画面を登録
                m_logData.Process = "daily_reports";
                try
                {
                    m_logData.Process = "daily_reports";
                    var tempProcess = from c in tempIdList select c.Item2;
                    if (ofields.ContainsKey("temporary_business_card_ids"))
                    {
                        // An existing temporary_business_card_ids value from the XML lists is
                        // merged with the created ids by Union, which drops duplicates; for
                        // example created {a,b} with XML {b,c} gives {a,b,c}. The cast expects
                        // that value to be a string array, as the non-numeric list branch
                        // produces.
                        ofields["temporary_business_card_ids"] = tempProcess.Union((string[])ofields["temporary_business_card_ids"]).ToArray();
                    }
                    else
                    {
                        ofields["temporary_business_card_ids"] = tempProcess.ToArray();
                    }

                    // One report record is created in the daily_reports module with all collected
                    // fields.
                    HotProfileSetEntryResponse response = session.SetEntry("daily_reports", ofields);

                    // reportId is set before the error check, so the rollback below can delete a
                    // report the server created even when it returned an error.
                    reportId = response.Id;

                    m_logData.RecordId = response.Id;
                    SetHotProfileResponseData(response.Error, response.ErrorMessage, ref m_logData);
                    HotProfileLog.Write(Path.Combine(outputPath, "result.log"), m_logData);
                    if (response.Error)
                    {
                        MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告管理への登録", "失敗", measure.Stop(), nowDirectry, -1, -1,
                            "報告管理への登録処理に失敗しました。" + response);
                        // 失敗した場合
                        throw new Exception();
                    }

                    // SetAttachments throws on any failed upload, which rolls back the report and
                    // the cards. ReportNotification never throws, so a failed notification leaves
                    // everything registered.
                    SetAttachments(session, response.Id, outputPath, reportData);
                    ReportNotification(session, response.Id, outputPath, reportData.DisplayTemplateId, response.ConfirmationUserIds);
                }
                catch (Exception ex)
                {
                    // Deletion uses the still-open session: the report goes first, then all card
                    // ids. The list is then cleared so RegistTemporaryData sees no cards.
                    m_logData.Status = -1;
                    HotProfileLog.Write(Path.Combine(outputPath, "result.log"), m_logData);

                    // ロールバック
                    if (!string.IsNullOrEmpty(reportId))
                    {
                        // 報告データを削除
                        this.DeleteTemporaryData(new List<string>() { reportId }, session, service, contractId, outputPath, "daily_reports");
                    }
                    DeleteTemporaryData(tempIdList.Select(item => item.Item2).ToList(), session, service, contractId, outputPath, "temporary_business_cards");
                    tempIdList.Clear();

                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告管理への登録", "失敗", measure.Stop(), nowDirectry, -1, -1,
                            "例外が発生しました。" + ex.Message);

                    return false;
                }
                finally
                {
                    if (session != null)
                    {
                        session.Dispose();
                    }
                }
            LogWriter.Write(LogLevel.ERROR, string.Format("SetDailyReports() end"),
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                    MethodBase.GetCurrentMethod().Name));

            // The end entry reports how many card ids were linked to the report.
            MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告管理への登録", "終了", measure.Stop(), nowDirectry, tempIdList.Count, -1);
            return true;
        }

        /// <summary>
        /// Uploads each file entry of the report data from the Attachment folder under the output
        /// folder to the report just created. Entries whose file is missing or whose name is empty
        /// are skipped without a log line. The first failed upload logs and throws, which makes
        /// SetDailyReports roll back.
        /// </summary>
        private void SetAttachments(HotProfileSession session,string reportId,  string fileRootPath, ReportDataList reportData)
        {
            // ファイルを添付する処理
            // パスを組み立て
            string attachmentDir = Path.Combine(fileRootPath, "Attachment");
            ReportData[] fileReportData =
                reportData.Data.Where(
                    data =>
                        data.IsFile && File.Exists(Path.Combine(attachmentDir, data.Value)) && !string.IsNullOrEmpty(data.Name))
                    .ToArray();
            // A local log record copied from the shared one, so attachment logging leaves the
            // shared record's Process, RecordId and Description unchanged.
            HotProfileLogData m_logData = new HotProfileLogData
            {
                ContractId = this.m_logData.ContractId,
                ImageFile = this.m_logData.ImageFile,
                Process = "daily_reports/set_file",
                ServiceName = this.m_logData.ServiceName,
                RequestId = this.m_logData.RequestId,
            };
            int fileNum = 0;
            // fileNum counts successful uploads and is logged as the position of the file being
            // handled.
            foreach (ReportData iData in fileReportData)
            {
                // 処理時間を測定
                TimeMeasure fileMeasure = new TimeMeasure();
                MeishiLogWriter.Write("ダウンロードOCRバッチ", "ファイル添付の登録", "開始", fileMeasure.Start(), iData.Name, fileNum, -1);
                // ファイルを送る
                HotProfileSetFileResponse fileResponse;
                try
                {
                    m_logData.Created = true;
                    m_logData.RecordId = iData.Name;
                    m_logData.Description = iData.Value;
                    // Name is the report field the file attaches to, and Value is the file name
                    // relative to the Attachment folder.
                    fileResponse = session.SetFileDailyReportsModule(reportId, iData.Name, Path.Combine(attachmentDir, iData.Value));
                    SetHotProfileResponseData(fileResponse.Error, fileResponse.ErrorMessage, ref m_logData);
                }
                catch (Exception ex)
                {
                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "ファイル添付の登録", "失敗", fileMeasure.Stop(), iData.Name, fileNum, 1, ex.Message);
                    throw;
                }

                if (fileResponse.Error)
                {
                    m_logData.Created = false;
                    HotProfileLog.Write(Path.Combine(fileRootPath, "result.log"), m_logData);

                    // ファイル追加に失敗しました。
                    StringBuilder message = new StringBuilder();
                    // The server messages are joined with " / ", for example ["size","type"]
                    // becomes "size / type", and the text goes into the failure timing entry.
                    foreach (string informationUserId in fileResponse.ErrorMessage)
                    {
                        if (message.Length > 0)
                        {
                            message.Append(" / ");
                        }
                        message.Append(informationUserId);
                    }
                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "ファイル添付の登録", "失敗", fileMeasure.Stop(), iData.Name, fileNum, 1, message.ToString());

                    throw new Exception("ファイル添付の登録処理に失敗しました。");
                }
                HotProfileLog.Write(Path.Combine(fileRootPath, "result.log"), m_logData);
                fileNum++;

                MeishiLogWriter.Write("ダウンロードOCRバッチ", "ファイル添付の登録", "終了", fileMeasure.Stop(), iData.Name, fileNum, -1);

            }
        }

        /// <summary>
        /// Sends a side-menu notification for the new report to the confirmation users returned
        /// when the report was created, using the report's display template id. Thrown and reported
        /// failures are only logged, so the registration still counts as successful.
        /// </summary>
        private void ReportNotification(HotProfileSession session, string reportId, string fileRootPath, string displayTemplateId, string[] confirmationUserIds)
        {
            // ファイルを送る
            HotProfileLogData m_logData = new HotProfileLogData
            {
                ContractId = this.m_logData.ContractId,
                ImageFile = this.m_logData.ImageFile,
                Process = "daily_reports/notification",
                ServiceName = this.m_logData.ServiceName,
                RequestId = this.m_logData.RequestId,
                Created = true,
                RecordId = reportId,
                Description = displayTemplateId
            };
            // 処理時間を測定

            TimeMeasure fileMeasure = new TimeMeasure();

            MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告の通知", "開始", fileMeasure.Start(), reportId, 0, -1);
            HotProfileNotificationResponse informationResponse;
            try
            {
                informationResponse = session.Notification("daily_reports", reportId, displayTemplateId, HotProfileSession.NotificationMethod.SideMenuNotification, confirmationUserIds);
                SetHotProfileResponseData(informationResponse.Error, informationResponse.ErrorMessage, ref m_logData);
            }
            catch (Exception ex)
            {
                MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告の通知", "失敗", fileMeasure.Stop(), reportId, 0, 1, ex.Message);
                return;
            }

            if (informationResponse.Error)
            {
                m_logData.Created = false;
                HotProfileLog.Write(Path.Combine(fileRootPath, "result.log"), m_logData);

                StringBuilder message = new StringBuilder();

                // お知らせ追加に失敗しました。
                foreach (string informationUserId in informationResponse.ErrorMessage)
                {
                    if (message.Length > 0)
                    {
                        message.Append(" / ");
                    }
                    message.Append(informationUserId);
                }
                MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告の通知", "失敗", fileMeasure.Stop(), reportId, 0, 1, message.ToString());

                return;
            }
            // Success is logged with Created true and the report id in RecordId.
            HotProfileLog.Write(Path.Combine(fileRootPath, "result.log"), m_logData);
            MeishiLogWriter.Write("ダウンロードOCRバッチ", "報告の通知", "終了", fileMeasure.Stop(), reportId, 1, -1);

        }

        /// <summary>
        /// ScannedProfile.csvに仮登録IDを追記する
        /// </summary>
        /// <param name="outputPath"></param>
        /// <param name="recordIdList"></param>
        private bool AddTemporaryMeishiIdToScannedProfile(string outputPath, ref List<Tuple<string,string>> recordIdList )
        {

            // Rewrites ScannedProfile.csv with each created card id placed in the column whose
            // header matches the literal given to IndexOf. Data row n receives
            // recordIdList[n].Item2; this lines up because SetTemporaryBusinessCard created one id
            // per data row, reading the same file in the same order.
            LogWriter.Write(LogLevel.ERROR, string.Format("AddRecordIdToScannedProfile() start"),
                             string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                 MethodBase.GetCurrentMethod().Name));

            TextFieldParser parser = null;
            string scanFilePath = System.IO.Path.Combine(outputPath, "ScannedProfile.csv");

            // No ids means no cards were created or they were rolled back, so the file is left
            // unchanged and true is returned.
            if(recordIdList == null || recordIdList.Count <=0)
            {
                LogWriter.Write(LogLevel.ERROR, string.Format("AddRecordIdToScannedProfile() end (仮登録がないためスキップします)"),
                            string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                MethodBase.GetCurrentMethod().Name));

                return true;
            }

            // 処理時間測定開始
            TimeMeasure measure = new TimeMeasure();

            MeishiLogWriter.Write("ダウンロードOCRバッチ", "ScannedProfile更新", "開始", measure.Start(), "");

            try
            {
                parser = new TextFieldParser(scanFilePath, System.Text.Encoding.GetEncoding("UTF-8"));
                parser.HasFieldsEnclosedInQuotes = true;
                parser.SetDelimiters(",");
                parser.TrimWhiteSpace = false;
                bool skip = false;
                int cnt = 0;
                string newCsvData = "";
                // A header without the id column leaves idColumn at -1, and the first data row
                // then throws IndexOutOfRangeException, so false is returned. More data rows than
                // ids fails the same way on recordIdList.
                int idColumn = int.MinValue;
                while (!parser.EndOfData)
                {
                    if (skip == false)
                    {
                        string[] headers = parser.ReadFields();
                        idColumn = headers.ToList().IndexOf("仮登録ID");

                        // Every field, the header included, is written quoted with CRLF line ends,
                        // so the rewritten file can differ in quoting from the original even where
                        // no value changed.
                        newCsvData = this.ArrayToCsvLine(headers, ",", true) + "\r\n";

                        skip = true;
                        continue;
                    }
                    else
                    {
                        string[] values = parser.ReadFields();

                        values[idColumn] = recordIdList[cnt].Item2;
                        newCsvData = newCsvData + this.ArrayToCsvLine(values, ",", true) + "\r\n";
                        cnt++;
                    }
                }


                // The whole file is built in memory and only then overwritten in UTF-8. If
                // anything above throws, the original file is left as it was.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(Path.Combine(outputPath, "ScannedProfile.csv"), false, System.Text.Encoding.GetEncoding("UTF-8")))
                {
                    sw.Write(newCsvData);
                }

            }
            catch (Exception ex)
            {

                if (parser != null)
                {
                    parser.Close();
                    parser.Dispose();
                }

                // Any exception becomes a false result, which RegistTemporaryData stores as
                // UpdateScennedProfile and which turns the request into a warning.
                MeishiLogWriter.Write("ダウンロードOCRバッチ", "ScannedProfile更新", "失敗", measure.Stop(), "", -1, -1,
                               string.Format("例外が発生しました。{0}", ex.Message));
                return false;
            }
            finally
            {
                if (parser != null)
                {
                    parser.Close();
                    parser.Dispose();
                }
            }


            LogWriter.Write(LogLevel.ERROR, string.Format("AddRecordIdToScannedProfile() end"),
                                          string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));

            MeishiLogWriter.Write("ダウンロードOCRバッチ", "ScannedProfile更新", "終了", measure.Stop(), "");
            return true;
        }

        private string ArrayToCsvLine(string[] strings, string delimiter, bool hasFieldsEnclosedInQuotes)
        {
            // Joins fields with the delimiter. When quoting is on, each field is wrapped in quotes
            // and embedded quotes are doubled; for example ["a", "b\"c", null] gives
            // "a","b""c","", since string.Format renders null as empty. When quoting is off,
            // fields are joined unchanged.
            string result = string.Empty;
            string quote = string.Empty;

            if (hasFieldsEnclosedInQuotes)
            {
                quote = "\"";
            }

            int count = 0;
            foreach (string item in strings)
            {
                if (count > 0)
                {
                    result += delimiter;
                }

                result += string.Format("{0}{1}{2}", quote, hasFieldsEnclosedInQuotes && item != null ? item.Replace(quote, quote + quote) : item, quote);

                count++;
            }

            return result;
        }
        /// <summary>
        /// 仮登録データを削除する
        /// </summary>
        /// <param name="recordIdList"></param>
        /// <param name="session"></param>
        /// <param name="service"></param>
        /// <param name="contractId"></param>
        /// <param name="dirPath"></param>
        private void DeleteTemporaryData(List<string> recordIdList, HotProfileSession session, string service, string contractId, string dirPath,string process)
        {
            // Deletes each id from the given module through the session, writing one result.log
            // line per id with status 0 or -1; a failed delete does not stop the others. When no
            // session is passed, it logs in through v1 with the matching server, and returns
            // without deleting anything if no server matches or the login fails.
            LogWriter.Write(LogLevel.ERROR,string.Format("DeleteTemporaryData() start"),
                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name));

            // 処理時間測定開始
            TimeMeasure measure = new TimeMeasure();

            MeishiLogWriter.Write("ダウンロードOCRバッチ", "仮登録データのロールバック", "開始", measure.Start(), "");

            
            // セッションを作っていなければ作る
            if (session == null)
            {
                HotProfileServer server = new HotProfileServer();
                foreach (HotProfileServer mserver in this.m_settings.HotProfileServers)
                {
                    if (mserver.Service.ToLower() == service.ToLower() &&
                        mserver.CompanyCode.ToLower() == contractId.ToLower())
                    {
                        server = mserver;
                        break;
                    }
                }
                if (server == null || string.IsNullOrEmpty(server.Url))
                {
                    return;
                }

                session = new HotProfileSession();
                try
                {
                    string path = "api/v1/";
                    session.Login(server.Url + path, contractId, server.User, server.Password);
                }
                catch (Exception)
                {

                    // 処理時間の出力
                    MeishiLogWriter.Write("ダウンロードOCRバッチ", "仮登録データのロールバック", "失敗", measure.Stop(), "", -1, -1, "ログインできませんでした。");
                    return;
                }
            }

            // Sets the shared log record's Process to the module name, so later writes by the
            // caller carry this value unless they reset it.
            m_logData.Process = process;

            string logPath = Path.Combine(dirPath, "result.log");

            foreach (string id in recordIdList)
            {
                // 一つずつの処理を行う
                try
                {
                    session.DeleteEntry(process, id);
                }
                catch (Exception)
                {
                    // 失敗パターン
                    m_logData.Status = -1;
                    HotProfileLog.Write(logPath, m_logData);
                    continue;
                }

                // 成功パターン
                m_logData.Status = 0;
                HotProfileLog.Write(logPath, m_logData);
            }

            LogWriter.Write(LogLevel.ERROR, string.Format("DeleteTemporaryData() end"),
                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name));

            MeishiLogWriter.Write("ダウンロードOCRバッチ", "仮登録データのロールバック", "終了", measure.Stop(), "");
            return;
        }

        /// <summary>
        /// ハッシュテーブルにHOTPROFILE通信の結果を解析して設定する関数
        /// </summary>
        /// <param name="error">エラー</param>
        /// <param name="message">メッセージ</param>
        /// <param name="logData">ログ</param>
        /// <returns>ステータス</returns>
        private void SetHotProfileResponseData(bool error, string[] message, ref HotProfileLogData logData)
        {
            // Sets status -1 on error and 0 otherwise, then appends each message to Description
            // with " / " between. For example, Description "120ms" with messages ["x","y"] becomes
            // "120ms / x / y", and an empty Description with ["x"] becomes "x". A caller that
            // reuses a log record must reset Description itself, or messages pile up.
            logData.Status = error
                ? -1
                : 0;

            foreach (string messageItem in message)
            {
                if (!string.IsNullOrEmpty(logData.Description))
                {
                    // 記録済みのメッセージに連結
                    logData.Description += " / ";
                }
                logData.Description += messageItem;
            }
        }

        private List<DuplicationCheckValue> GetDuplicatedRequestValues(List<SugarCrmEntry> scanDataEntryList)
        {
          
            // Walks the entries once, keeping a list of the service/request pairs seen so far, and
            // adds a pair to the result for each repeat, so three entries with the same pair yield
            // two result items. Empty service names are replaced with SERVICE_NAME_DEFAULT before
            // comparing. Each lookup is linear, so the cost grows with the square of the entry
            // count.
            List<DuplicationCheckValue> result = new List<DuplicationCheckValue>();
            List<DuplicationCheckValue> requestValueList = new List<DuplicationCheckValue>();

            foreach (SugarCrmEntry scanDataEntry in scanDataEntryList)
            {
                string requestId = GetString(scanDataEntry.Get(SCAN_FIELD_REQUEST_ID));
                string serviceName = GetString(scanDataEntry.Get(SCAN_FIELD_SERVICE_NAME));
                if (string.IsNullOrEmpty(serviceName))
                {
                    serviceName = SERVICE_NAME_DEFAULT;
                }

                // チェックリストをつくる
                if (requestValueList.Exists(s=>s.RequestId == requestId && s.ServiceName == serviceName))
                {
                    // 重複していた
                    result.Add(new DuplicationCheckValue() { ServiceName = serviceName, RequestId = requestId});
                }
                else
                {
                    requestValueList.Add(new DuplicationCheckValue() { ServiceName = serviceName, RequestId = requestId });
                }
            }
            return result;
        }

        /// <summary>
        /// 接続先サーバーの設定値が正しくない場合trueを返す
        /// </summary>
        /// <param name="sugarCrmServer"></param>
        /// <returns></returns>
        private bool ExistIncorrectServerSetting(SugarCrmServer sugarCrmServer)
        {
            // Checks Module, Url and User in that order and returns true at the first empty one,
            // after logging which is missing. Password is not checked, so an empty one shows up
            // only as a failed login.
            if (string.IsNullOrEmpty(sugarCrmServer.Module))
            {
                LogWriter.Write(
                    LogLevel.ERROR,
                    string.Format("モジュール名が設定されていません。"),
                    string.Format(
                        "{0}.{1}",
                        MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name
                        )
                    );

                return true;
            }
            if (string.IsNullOrEmpty(sugarCrmServer.Url))
            {
                LogWriter.Write(
                     LogLevel.ERROR,
                     string.Format("接続先のアドレスが設定されていません。"),
                     string.Format(
                         "{0}.{1}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName,
                         MethodBase.GetCurrentMethod().Name
                         )
                     );
                return true;
            }
            if (string.IsNullOrEmpty(sugarCrmServer.User))
            {
                LogWriter.Write(
                     LogLevel.ERROR,
                     string.Format("接続ユーザーが設定されていません。"),
                     string.Format(
                         "{0}.{1}",
                         MethodBase.GetCurrentMethod().DeclaringType.FullName,
                         MethodBase.GetCurrentMethod().Name
                         )
                     );
                return true;
            }

            return false;
        }

        private void WriteScanDataLog(IAboutWriter indexWriter, DocumentSource source, SugarCrmEntry entry, RequestSerializeResultValueStep1 resultValue, ref ResultInfo result)
        {
            // Adds one index document per processed request: a new GUID id, timestamps, the app
            // title and the source name, then the result's error text and error count, then each
            // configured entry field formatted by StringFormatter. The configured values and the
            // source name are also joined into a text field for full-text search.
            IAboutDocument doc = indexManager.CreateDocument();
            DateTime now = DateTime.Now;

            // id(Guid), 登録時刻, 更新時刻, アプリ名, 更新日付, 更新時刻は固定
            doc.Add(indexManager.CreateField("id", Guid.NewGuid().ToString(), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NO));   // 1
            doc.Add(indexManager.CreateField("storedtime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ"), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));  // 2
            doc.Add(indexManager.CreateField("lastupdate", now.ToString("yyyy-MM-ddTHH:mm:ssZ"), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));  // 3
            // updatedate and updatetime split the same moment into yyMMdd and HHmmss; for example
            // 2:05:09 PM gives 140509 as the time part.
            doc.Add(indexManager.CreateField("updatedate", now.ToString("yyMMdd"), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NO));    // 4
            doc.Add(indexManager.CreateField("updatetime", now.ToString("HHmmss"), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NO));    // 5
            doc.Add(indexManager.CreateField("appname", AppTitle, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));   // 6

            doc.Add(indexManager.CreateField("name", source.Name, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));   // 7

            /* ここまで */

            if (resultValue != null)
            {

                // ErrorDescription is added only when it is non-empty, while RequestErrorCount is
                // added for every non-null result, including a count of 0.
                if (string.IsNullOrEmpty(resultValue.ErrorDescription) == false)
                {
                    doc.Add(indexManager.CreateField("ErrorDescription", resultValue.ErrorDescription, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));   // 7

                }
                doc.Add(indexManager.CreateField("RequestErrorCount", resultValue.RequestErrorCount.ToString(), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));   // 7
            }


            // 指定されたフィールドの値を取り出してインデックスに加える
            StringBuilder sb = new StringBuilder();
            sb.Remove(0, sb.Length);
            foreach (DocumentField field in source.DefaultSetting.Fields)
            {
                // A failure on one field is swallowed, so the rest of the document is still
                // written.
                try
                {
                    string name = field.Value;
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    string str = GetString(entry.Get(name));
                    // Empty values are skipped entirely and leave no field and no text in the
                    // document.
                    if (string.IsNullOrEmpty(str))
                    {
                        continue;
                    }

                    // 書式・タイプに沿って書式化を実行
                    str = StringFormatter.Format(doc, field.Type, field.SubType, str, field.Formats, field.Default);

                    sb.Append(str);
                    sb.Append(" ");

                    doc.Add(indexManager.CreateField(field.Name, str, field.Store, field.Index));
                }
                catch (Exception)
                {
                }
            }

            // テーブル名を含める
            if (string.IsNullOrEmpty(source.Name) == false)
            {
                sb.Append("\n");
                sb.Append(source.Name);
            }

            // テキストが指定されていれば
            if (source.TextField != null)
            {
                // The source's configured text field decides storage and indexing. Without one,
                // the text is indexed unanalyzed and not stored.
                doc.Add(indexManager.CreateField("text", sb.ToString(), source.TextField.Store, source.TextField.Index));
            }
            else
            {
                doc.Add(indexManager.CreateField("text", sb.ToString(), DocumentField.FieldStore.NO, DocumentField.FieldIndex.NOT_ANALYZED));
            }

            try
            {
                // fileCount rises only when the document was added. A write failure is logged to
                // both error logs and does not stop the run.
                indexWriter.AddDocument(doc);
                result.fileCount++;
            }
            catch (Exception ex)
            {
                ErrorlogManager.WriteLine("インデックスの書き込みに失敗しました。", ErrorlogManager.LogLevel.SYSTEM, ex);
                LogWriter.WriteException("インデックスの書き込みに失敗しました。", ex,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name)
                    );
            }
        }

        /// <summary>
        /// Saves the downloaded bytes into the Input folder under the attachment's file name,
        /// decrypts them when the name ends in .enc, extracts the archive into Temp/service/request
        /// and returns that folder. Decryption and extraction failures are rethrown as plain
        /// exceptions with a fixed message, which the main loop turns into a code 6 result.
        /// </summary>
        private string DataUnpacking(SugarCrmGetScanDataResponse data, string requestId, string serviceName)
        {

            // フォルダチェック
            string downloadDir = GetResolvedPath(m_settings.ZipDirectory.Input);

            if (!Directory.Exists(downloadDir))
            {
                // なかったら作る
                Directory.CreateDirectory(downloadDir);
            }

            // Path.GetFileName keeps only the last segment of the name supplied by the server, so
            // the file is placed directly in the Input folder, and an existing file with the same
            // name is overwritten.
            string downloadPath = Path.Combine(downloadDir, Path.GetFileName(data.FileName));

            LogWriter.Write(LogLevel.INFO, String.Format("ZIPファイル保存の実行 ファイルパス：{0}", downloadPath),
                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    MethodBase.GetCurrentMethod().Name));
            // ファイルを出力
            using (FileStream fs = new FileStream(downloadPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                fs.Write(data.File, 0, data.File.Length);
            }


            // The check ignores letter case. For example, cards.zip.enc is decrypted to cards.zip
            // and the encrypted file deleted, while cards.zip is extracted directly.
            if (downloadPath.ToLower().EndsWith(".enc"))
            {
                // 暗号化ファイルを復号化
                // 拡張子を取る
                string deploymentPath = downloadPath.Substring(0, downloadPath.Length - 4);

                LogWriter.Write(LogLevel.INFO, String.Format("暗号化解除の実行 ファイルパス：{0}", deploymentPath),
               string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   MethodBase.GetCurrentMethod().Name));

                try
                {
                    using (Stream oInputStream = ConfigManager.GetInputStream(deploymentPath))
                    {
                        using (FileStream oFs = new FileStream(deploymentPath, FileMode.Create))
                        {
                            byte[] buffer = new byte[1024];
                            int readSize;
                            while ((readSize = oInputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                oFs.Write(buffer, 0, readSize);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException("依頼データの復号に失敗しました。", ex,
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        MethodBase.GetCurrentMethod().Name));
                    throw new Exception("依頼データが復号できません。");
                }

                //  復号化後の暗号化ファイルを削除
                File.Delete(downloadPath);

                // 復号化されたファイルのパスを設定
                downloadPath = deploymentPath;
            }

            // 解凍フォルダのセット
            string extractDir = Path.Combine(GetResolvedPath(m_settings.ZipDirectory.Temp), serviceName, requestId);

            // A folder left by an earlier attempt is removed so stale files do not mix with the
            // new extraction.
            if (Directory.Exists(extractDir))
            {
                // さっきの削除処理で消えるはずだけど、念のため
                Directory.Delete(extractDir, true);
            }

            LogWriter.Write(LogLevel.INFO, String.Format("ZIPファイル解凍の実行 解凍先：{0}", extractDir),
              string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                  MethodBase.GetCurrentMethod().Name));
            try
            {
                // 解凍
                ExtractZipFile(extractDir, downloadPath);
                // The archive is deleted only after a successful extraction; on failure it stays
                // in the Input folder.
                File.Delete(downloadPath);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("依頼データの解凍に失敗しました。", ex,
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        MethodBase.GetCurrentMethod().Name));

                throw new Exception("依頼データが解凍できません。");
            }

            return extractDir;
        }

        /// <summary>
        /// Reads the entries in order with SharpZipLib's ZipInputStream and writes each file entry
        /// under extractDir, creating parent folders as needed. Every entry path goes through
        /// GetExtractPath first.
        /// </summary>
        private void ExtractZipFile(string extractDir, string zipPath)
        {
            using (FileStream fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read))
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipInputStream zipInputStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fs))
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
                    while ((entry = zipInputStream.GetNextEntry()) != null)
                    {
                        // entryがファイル名の場合はファイルを作成する
                        if (entry.IsDirectory == false)
                        {
                            // GetExtractPath throws IOException for an entry that resolves outside
                            // extractDir. That stops extraction, and files already written stay in
                            // place.
                            string filePath = GetExtractPath(extractDir, entry.Name);
                            string dir = Path.GetDirectoryName(filePath);

                            // entryの階層を考慮したディレクトリを作成する。
                            Directory.CreateDirectory(dir);

                            using (FileStream fsUnzip = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                            {
                                byte[] buffer = new byte[2048];
                                int size;
                                while ((size = zipInputStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    fsUnzip.Write(buffer, 0, size);
                                }
                            }
                        }
                        else
                        {
                            // entryがディレクトリ名の場合はそのディレクトリを作成する。
                            Directory.CreateDirectory(GetExtractPath(extractDir, Path.GetDirectoryName(entry.Name)));
                        }
                    }
                }
            }
        }

        private static string GetExtractPath(string extractDir, string entryPath)
        {
            // Resolves the entry against extractDir and accepts it only if it equals the root or
            // lies below it, ignoring case. With root C:\t\r1, img/a.jpg gives C:\t\r1\img\a.jpg,
            // while ../x.jpg resolves to C:\t\x.jpg and throws. Appending the separator before
            // StartsWith keeps a sibling such as C:\t\r10 from passing.
            string root = Path.GetFullPath(extractDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(extractDir, entryPath ?? string.Empty));
            if (!string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), root, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("解凍先フォルダの外を指すエントリがあります。[{0}]", entryPath));
            }
            return fullPath;
        }

        /// <summary>
        /// objをstringにして返す
        /// 
        /// toString用のメソッド
        /// null対応（空白を返す）
        /// </summary>
        /// <param name="obj">オブジェクト</param>
        /// <returns></returns>
        public static string GetString(object obj)
        {
            // Returns the object's ToString, or an empty string for null, so callers never receive
            // null.
            if (obj != null)
            {
                return obj.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// objをStringにして、Falseは空白に変換し返す
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string GetStringWithoutFalse(object obj)
        {
            // Only "False" in any letter case is blanked: a boolean false from the CRM becomes "",
            // while "0" stays "0".
            string objStr = obj == null ? string.Empty : obj.ToString();
            if (objStr.Equals("False", StringComparison.CurrentCultureIgnoreCase))
            {
                objStr = string.Empty;
            }
            return objStr;
        }

        /// <summary>
        /// objがbool値になる文字列ならそれをparseして返す
        /// 
        /// 基本"1"の文字列を見る
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static bool GetBool(object obj)
        {
            // Exact comparison with "1": an int 1 also gives true because its ToString is "1",
            // while "01" or " 1" gives false.
            return GetString(obj) == "1";
        }

        private string GetResolvedPath(string targetPath)
        {
            // Uses the same resolution as the nested class's GetResolvedPath; both depend on
            // sharing AppPath so their folder paths match.
            return new DirectoryInfo(Path.GetFullPath(Path.Combine(AppPath, targetPath))).FullName;
        }

        private SugarCrmSession LoginSugarCrm(SugarCrmServer sugarCrmServer)
        {
            SugarCrmSession session = new SugarCrmSession();
            // The REST path is appended directly to Url, so the configured Url must end with a
            // separator.
            session.Login(sugarCrmServer.Url + "service/v2/rest.php", sugarCrmServer.User, sugarCrmServer.Password);
            return session;
        }

        private List<SugarCrmEntry> GetScanDataEntries(SugarCrmSession session, SugarCrmServer sugarCrmServer)
        {
            // Pages through the module with the server's query, sorted by date_entered ascending,
            // taking max entries per page for at most totalPage pages. Settings that are zero or
            // negative default to 10000 pages and 10 entries per page. For example, MaxPage 2 and
            // Max 10 with 35 matches returns only the first 20.
            int totalPage = sugarCrmServer.MaxPage <= 0 ? 10000 : sugarCrmServer.MaxPage;
            int max = sugarCrmServer.Max <= 0 ? 10 : sugarCrmServer.Max;
            List<SugarCrmEntry> result = new List<SugarCrmEntry>();
            int offset = 0;

            LogWriter.Write(LogLevel.INFO, String.Format("対象依頼の取得クエリ：{0} モジュール：{1}", sugarCrmServer.Query, sugarCrmServer.Module),
               string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   MethodBase.GetCurrentMethod().Name));

            // The post-decrement test runs the body at most totalPage times.
            for (; totalPage-- > 0; )
            {
                SugarCrmGetEntryListResponse response = session.GetEntryList(sugarCrmServer.Module, sugarCrmServer.Query, "date_entered asc", offset, max);
                List<SugarCrmEntry> entries = response.Entries;
                if (entries.Count == 0)
                {
                    break;
                }
                result.AddRange(entries);
                // Paging stops on an empty page or when NextOffset is 0, and each following
                // request starts at the offset the server returned.
                offset = (int)response.NextOffset;
                if (offset == 0)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Key pair for duplicate detection. The class does not override equality, so lookups
        /// compare its two properties in lambdas.
        /// </summary>
        private class DuplicationCheckValue
        {
            public string ServiceName { get; set; }
            public string RequestId { get; set; }
        }
    }
}
