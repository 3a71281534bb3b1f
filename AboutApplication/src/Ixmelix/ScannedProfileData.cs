/*
 * Drives one outsourcing request record through local processing. It downloads the request's ZIP
 * through a SugarCrmSession, unpacks it into a per-profile temp folder, and rewrites
 * ScannedProfile.csv with OCR results from MeishiData files. It then zips the folder again and
 * uploads it, updating the record's status and request count along the way. Both constructors call
 * SetTempFolder, which wipes <root>\temp, creates <root>\temp\<ScannedProfileName> and points
 * RawDataPath at its unzip subfolder. Unzip fills RawDataPath, which Update, Zip and
 * CopyMeishiImageFiles read; Download or Zip set ZipPath, which Unzip and Upload need. Remote and
 * unzip failures are logged and rethrown as a plain Exception holding only the message, while
 * Update returns false instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AboutSugarCrm;
using AboutUtil;
using Microsoft.VisualBasic.FileIO;

namespace AboutApplication.Ixmelix
{
    /// <summary>
    /// All instances created with the same root share &lt;root&gt;\temp, so creating a second
    /// instance deletes the first one's files.
    /// </summary>
    public class ScannedProfileData
    {
        #region 定数

        /// <summary>
        /// 名刺画像のディレクトリ名
        /// </summary>
        public const string SCANNED_IMAGE_FOLDER = "ScannedImage";

        /// <summary>
        /// 名刺データのファイル名
        /// </summary>
        public const string SCANNED_PROFILE_NAME = "ScannedProfile.csv";

        /// <summary>
        /// 外注依頼のステータスカラム名
        /// </summary>
        private const string STATUS_FIELD = "status_id";

        /// <summary>
        /// 外注依頼モジュール
        /// </summary>
        protected const string FILE_SHARE_MODULE = "hmk2_FileShares";

        /// <summary>
        /// 外注依頼の画像ファイル名カラム名
        /// </summary>
        internal const string FILE_NAME_FIELD_NAME = "filename";

        /// <summary>
        /// 外注依頼のリクエスト送信回数カラム名
        /// </summary>
        private const string REQUEST_PROCESS_COUNT_FIELD_NAME = "request_process_count_c";

        /// <summary>
        /// 外注依頼のステータス：確認済み
        /// </summary>
        public const string STATUS_VERIFIED = "verified";

        /// <summary>
        /// 外注依頼のステータス：確認中
        /// </summary>
        public const string STATUS_UNDER_VERIFICATION = "under_verification";

        /// <summary>
        /// 外注依頼のステータス：エラー
        /// </summary>
        public const string STATUS_ERROR = "error";

        #endregion

        #region プロパティ

        /// <summary>
        /// 名刺データ名
        /// </summary>
        public string ScannedProfileName { get; set; }

        /// <summary>
        /// 外注依頼レコードID
        /// </summary>
        /// <remarks>SugarCRMの返却値がnullの場合は外注依頼の一覧再取得を行う際に使用</remarks>
        public string OutsoucingRecordId { get; set; }

        /// <summary>
        /// リクエスト送信回数
        /// </summary>
        public int RequestProcessCount { get; private set; }

        /// <summary>
        /// 処理用ルートディレクトリ
        /// </summary>
        public string TempFolder { get; private set; }

        /// <summary>
        /// 処理用ZIPファイルフルパス
        /// </summary>
        public string ZipPath { get; private set; }

        /// <summary>
        /// 名刺データファイルフルパス
        /// </summary>
        public string RawDataPath { get; set; }

        /// <summary>
        /// スキャン画像の絶対パス
        /// </summary>
        public string[] ScanndImageFileNames
        {
            // Returns null rather than an empty array when RawDataPath is unset or the
            // ScannedImage folder is absent, for example before Unzip, so callers must test for
            // null. Otherwise it lists only the top-level files of that folder.
            get
            {
                if (string.IsNullOrEmpty(RawDataPath))
                {
                    return null;
                }
                var scannedImageFolder = Path.Combine(RawDataPath, SCANNED_IMAGE_FOLDER);
                if (Directory.Exists(scannedImageFolder) == false)
                {
                    return null;
                }
                return Directory.GetFiles(scannedImageFolder, "*.*", System.IO.SearchOption.TopDirectoryOnly);
            }
        }
        #endregion

        #region メソッド

        /// <summary>
        /// Used when no record is at hand: RequestProcessCount stays 0, and OutsoucingRecordId
        /// stays unset until the caller assigns it.
        /// </summary>
        public ScannedProfileData(string scannedProfileName, string tempRootPath)
        {
            ScannedProfileName = scannedProfileName;
            SetTempFolder(tempRootPath);
        }

        /// <summary>
        /// The profile name is the record's filename field without its extension, so
        /// ScannedProfile_A.zip gives ScannedProfile_A. A missing filename yields an empty name,
        /// which makes the temp folder the temp root itself. A missing or non-numeric request count
        /// reads as 0.
        /// </summary>
        public ScannedProfileData(SugarCrmEntry entry, string tempRootPath)
        {
            ScannedProfileName = Path.GetFileNameWithoutExtension(entry.GetString(FILE_NAME_FIELD_NAME));
            RequestProcessCount = entry.GetInt(REQUEST_PROCESS_COUNT_FIELD_NAME);
            OutsoucingRecordId = entry.Id;
            SetTempFolder(tempRootPath);
        }


        private void SetTempFolder(string dir)
        {
            // 解析用のテンポラリフォルダを作成
            var tempRoot = Path.Combine(dir, "temp");
            // Deletes the whole temp tree, including other profiles' folders, so every instance
            // starts from an empty folder. This fresh folder is also why Download can use
            // FileMode.CreateNew.
            if (Directory.Exists(tempRoot))
            {
                Directory.Delete(tempRoot, true);
            }

            var tempFolder = Path.Combine(tempRoot, ScannedProfileName);
            Directory.CreateDirectory(tempFolder);

            TempFolder = tempFolder;
            // Only the path is set here; the unzip folder itself is created by Unzip as entries
            // are written.
            RawDataPath = Path.Combine(TempFolder, "unzip");
        }


        /// <summary>
        /// Returns an open parser on ScannedProfile.csv that the caller must dispose. It uses the
        /// same settings as Update, so both read rows the same way.
        /// </summary>
        public TextFieldParser CreateScannedProfileCsvParser()
        {
            var parser = new TextFieldParser(Path.Combine(RawDataPath, SCANNED_PROFILE_NAME), Encoding.GetEncoding("UTF-8"))
            {
                HasFieldsEnclosedInQuotes = true,
            };
            parser.SetDelimiters(",");

            // データの前後の空白は除去しない
            parser.TrimWhiteSpace = false;
            return parser;
        }

        /// <summary>
        /// Copies only the record ID and profile name; the mapping and list path stay empty until
        /// the IxmelixIdData is filled.
        /// </summary>
        public IxmelixIdData CreateIxmelixIdData()
        {
            return new IxmelixIdData
            {
                OutsoucingRecordId = this.OutsoucingRecordId,
                ScannedProfileName = this.ScannedProfileName,
            };
        }

        /// <summary>
        /// 名刺画像をコピーする
        /// </summary>
        /// <param name="dstDir">反映先フォルダ</param>
        public void CopyMeishiImageFiles(string dstDir)
        {
            // ScannedProfileディレクトリのパス
            var srcDir = Path.Combine(RawDataPath, SCANNED_IMAGE_FOLDER);

            // The target is created first, so it exists even when the image check below throws.
            if (!Directory.Exists(dstDir))
            {
                Directory.CreateDirectory(dstDir);
            }

            // GetFiles throws DirectoryNotFoundException when the ScannedImage folder is missing,
            // before the no-image check is reached.
            var meishiImageFiles = Directory.GetFiles(srcDir);
            if (meishiImageFiles.Length < 1)
            {
                throw new Exception(
                    string.Format("名刺画像が見つかりませんでした。処理をスキップします。 ScannedProfile:{0}", ScannedProfileName));
            }

            foreach (var srcFile in meishiImageFiles)
            {
                var fileName = Path.GetFileName(srcFile);
                var dstFile = Path.Combine(dstDir, fileName);
                // overwrite: true replaces same-named files already in the target.
                File.Copy(srcFile, dstFile, true);
            }
        }

        /// <summary>
        /// 外注依頼のリクエスト送信回数をインクリメントする
        /// </summary>
        /// <param name="session">セッション</param>
        public void IncrementRequestProcessCount(SugarCrmSession session)
        {
            try
            {
                // The count is raised in memory before the remote call. After a failure the
                // instance therefore keeps the raised value, while the record may still hold the
                // old one.
                RequestProcessCount++;
                var dictionary = new Dictionary<string, object>
                                     {
                                         { REQUEST_PROCESS_COUNT_FIELD_NAME, RequestProcessCount },
                                     };
                // ThrowApiErrorIfExist turns a reply that has an error description into
                // SugarCrmApiException, which the second catch handles.
                session.SetEntry(FILE_SHARE_MODULE, dictionary, OutsoucingRecordId).ThrowApiErrorIfExist();
            }
            catch (WebException e)
            {
                // GetHttpError gives 0 when the failure carries no HTTP response.
                var statusCode = e.GetHttpError();
                var message = string.Format("依頼リトライ回数のインクリメントに失敗しました。処理をスキップします。 ScannedProfile：{0} HTTPエラー：{1}", ScannedProfileName, statusCode);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
            catch (SugarCrmApiException e)
            {
                var message = string.Format("依頼リトライ回数のインクリメントに失敗しました。処理をスキップします。 ScannedProfile：{0} APIエラー：{1}", ScannedProfileName, e.Message);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
        }
        /// <summary>
        /// SugarCRMから外注依頼のファイルをダウンロードする
        /// </summary>
        public void Download(SugarCrmSession session)
        {
            try
            {
                // A reply with an error description throws here, before any file is written.
                var response = session.GetSharedData(OutsoucingRecordId, "get_shareddata");
                response.ThrowApiErrorIfExist();

                // ZIPファイルのフルパスを生成
                var zipPath = Path.Combine(TempFolder, response.FileName);

                // ダウンロードしたファイルを一時ディレクトリに保存
                var file = response.File;
                // CreateNew throws IOException if the file already exists. That exception is not
                // one of the caught types, so it leaves the method as it is.
                using (var stream = new FileStream(zipPath, FileMode.CreateNew))
                {
                    stream.Write(file, 0, file.Length);
                }
                // インスタンスに一時ZIPファイルパスを格納
                ZipPath = zipPath;
                LogWriter.Write(LogLevel.Info, "Success downloading file from SugarCRM.", Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
            }
            catch (WebException e)
            {
                var statusCode = e.GetHttpError();
                var message = string.Format("ScannedProfile.zipのダウンロードに失敗しました。処理をスキップします。 ScannedProfile：{0} HTTPエラー：{1}", ScannedProfileName, statusCode);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
            catch (SugarCrmApiException e)
            {
                var message = string.Format("ScannedProfile.zipのダウンロードに失敗しました。処理をスキップします。 ScannedProfile：{0} APIエラー：{1}", ScannedProfileName, e.Message);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
        }

        /// <summary>
        /// SugarCRMに外注依頼ファイルをアップロードする
        /// </summary>
        /// <param name="session">SugarCRMセッション</param>
        public void Upload(SugarCrmSession session)
        {
            // SugarCRMに外注依頼ファイルをアップロード
            try
            {
                // ZipPath must be set by Download or Zip first. The whole archive is read into
                // memory and sent in one call with just its file name, not the full path.
                using (var zipFileStream = new FileStream(ZipPath, FileMode.Open))
                {
                    var body = new byte[zipFileStream.Length];
                    zipFileStream.Read(body, 0, body.Length);

                    var response = session.SetSharedData(OutsoucingRecordId, Path.GetFileName(ZipPath), body, "1");
                    response.ThrowApiErrorIfExist();
                }
            }
            catch (WebException e)
            {
                var statusCode = e.GetHttpError();
                var message = string.Format("ScannedProfile.zipのアップロードに失敗しました。処理をスキップします。 ScannedProfile：{0} HTTPエラー：{1}", ScannedProfileName, statusCode);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
            catch (SugarCrmApiException e)
            {
                var message = string.Format("ScannedProfile.zipのアップロードに失敗しました。処理をスキップします。 ScannedProfile：{0} APIエラー：{1}", ScannedProfileName, e.Message);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
        }

        /// <summary>
        /// ダウンロードしたZipファイルを解凍する
        /// </summary>
        public void Unzip()
        {
            try
            {
                // Entries are read one at a time from a stream, so folders and files are handled
                // in archive order and parent folders are created on demand.
                using (var zipToOpen = new FileStream(ZipPath, FileMode.Open, FileAccess.Read))
                using (var zipInputStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(zipToOpen))
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
                    while ((theEntry = zipInputStream.GetNextEntry()) != null)
                    {
                        // Folder entries go through ReplaceZipEntryRoot and then
                        // GetPathUnderTempFolder, which throws if the result would lie outside
                        // TempFolder.
                        if (theEntry.IsDirectory)
                        {
                            // ディレクトリなら作成
                            var createFolder = GetPathUnderTempFolder(ReplaceZipEntryRoot(theEntry.Name));
                            if (!Directory.Exists(createFolder))
                            {
                                Directory.CreateDirectory(createFolder);
                            }
                        }
                        else
                        {
                            // ファイルならディレクトリ作成とファイル保存を行う
                            var fileName = Path.GetFileName(theEntry.Name);
                            // ?? "" keeps a null from reaching Path.Combine. For example, entry
                            // ScannedProfile_A/ScannedImage/1.jpg maps to
                            // unzip/ScannedImage/1.jpg, giving the unzip/ScannedImage folder and
                            // file name 1.jpg.
                            var dirName = Path.GetDirectoryName(ReplaceZipEntryRoot(theEntry.Name)) ?? "";
                            var createFolder = GetPathUnderTempFolder(dirName);
                            // The file name comes from the raw entry name but the folder from the
                            // rewritten one. The joined path is checked against TempFolder again.
                            var filePath = GetPathUnderTempFolder(Path.Combine(dirName, fileName));
                            if (!Directory.Exists(createFolder))
                            {
                                Directory.CreateDirectory(createFolder);
                            }
                            // FileMode.Create overwrites a file already written to the same path.
                            using (var streamWriter = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                            {
                                var buffer = new byte[2048];
                                while (true)
                                {
                                    // Read returns 0 at the end of the current entry, not of the
                                    // archive. That ends this inner loop so GetNextEntry can move
                                    // on.
                                    var readSize = zipInputStream.Read(buffer, 0, buffer.Length);
                                    if (readSize <= 0)
                                    {
                                        break;
                                    }
                                    streamWriter.Write(buffer, 0, readSize);
                                }
                            }
                        }
                    }
                }
                LogWriter.Write(LogLevel.Info, "Success to unzip.", Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
            }
            catch (Exception e)
            {
                // Any failure, including the IOException from GetPathUnderTempFolder, is logged in
                // full and rethrown with the message only.
                var message = string.Format("ScannedProfile.zipの解凍に失敗しました。処理をスキップします。 ScannedProfile：{0}", ScannedProfileName);
                LogWriter.WriteException(message, e, Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                throw new Exception(message);
            }
        }

        /// <summary>
        /// 処理用ルートディレクトリ配下の絶対パスを取得する
        /// </summary>
        /// <param name="relativePath">処理用ルートディレクトリからの相対パス</param>
        /// <returns>絶対パス</returns>
        private string GetPathUnderTempFolder(string relativePath)
        {
            // GetFullPath resolves .. segments. The trailing separator stops a sibling such as
            // temp\A2 from passing the prefix test for the base temp\A.
            var basePath = Path.GetFullPath(TempFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            // For example, the relative path unzip/../../x resolves above TempFolder, fails this
            // check and throws IOException. The comparison ignores case.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("zipエントリのパスが展開先ディレクトリの外を指しています。 エントリ：{0}", relativePath));
            }
            return fullPath;
        }

        /// <summary>
        /// ScannedProfile_YYYYMMDD_NNN_N/で始まるzipエントリのパスを unzip/に置換する
        /// </summary>
        /// <param name="zipEntryPath">zipエントリのパス</param>
        /// <returns>ScannedProfile_YYYYMMDD_NNN_N/で始まるzipエントリのパスの場合は置換された文字列、それ以外は unzip 配下のパス</returns>
        private static string ReplaceZipEntryRoot(string zipEntryPath)
        {
            // The lazy .+? stops at the first / or \, so only a leading folder whose name begins
            // with ScannedProfile is replaced: ScannedProfile_A/ScannedImage/1.jpg becomes
            // unzip/ScannedImage/1.jpg. Both separators are accepted because Zip writes entry
            // names with backslashes.
            if (Regex.IsMatch(zipEntryPath, @"^ScannedProfile.+?(/|\\)"))
            {
                return Regex.Replace(zipEntryPath, @"^ScannedProfile.+?(/|\\)", "unzip/");
            }
            // Entries without such a leading folder go under unzip. This includes a root-level
            // ScannedProfile.csv, which has no separator after the prefix and becomes unzip joined
            // with ScannedProfile.csv.
            return Path.Combine("unzip", zipEntryPath);
        }

        /// <summary>
        /// Sets ZipPath to &lt;TempFolder&gt;\&lt;ScannedProfileName&gt;.zip, which lies outside
        /// RawDataPath and so is never packed into itself. Only the top-level files of RawDataPath
        /// and of its ScannedImage folder are packed; other subfolders are left out. The
        /// ScannedImage folder must exist, or GetFiles throws. By default entries sit under a
        /// ScannedProfileName folder; skipZipMiddleFolder places them at the archive root instead.
        /// </summary>
        public void Zip(bool skipZipMiddleFolder = false)
        {
            // zipファイルのフルパスを生成
            ZipPath = Path.Combine(TempFolder, string.Format("{0}.zip", ScannedProfileName));

            var scannedProfileFilePaths = Directory.GetFiles(RawDataPath, "*.*", System.IO.SearchOption.TopDirectoryOnly);
            var scannnedImageFiles = Directory.GetFiles(Path.Combine(RawDataPath, SCANNED_IMAGE_FOLDER), "*.*", System.IO.SearchOption.TopDirectoryOnly);

            // ZipFileを作成
            using (var fileStreamOut = File.Create(ZipPath))
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStreamOut))
            {
                // 9 is SharpZipLib's highest compression level.
                zip.SetLevel(9);

                // 名刺データファイル
                foreach (var path in scannedProfileFilePaths)
                {
                    // Entry names use a backslash separator: P\ScannedProfile.csv, or just
                    // ScannedProfile.csv when the middle folder is skipped. ReplaceZipEntryRoot
                    // accepts this separator when the archive is unpacked again.
                    var entryName = skipZipMiddleFolder ? Path.GetFileName(path) : string.Format("{0}\\{1}",ScannedProfileName,Path.GetFileName(path));
                    EntryZip(zip, path, entryName);
                }

                // 名刺画像ファイル
                foreach (var path in scannnedImageFiles)
                {
                    var entryName = skipZipMiddleFolder
                                        ? string.Format("{0}\\{1}", SCANNED_IMAGE_FOLDER, Path.GetFileName(path))
                                        : string.Format("{0}\\{1}\\{2}",ScannedProfileName,SCANNED_IMAGE_FOLDER, Path.GetFileName(path));
                    EntryZip(zip, path, entryName);
                }

                // Close writes the end of the archive and also closes the file stream, which the
                // outer using then disposes once more.
                zip.Close();
            }
        }

        /// <summary>
        /// ScannedProfile.csvにユニメディアのデータを反映する
        /// </summary>
        /// <param name="ixmelixIdData">ユニメディアIDデータ</param>
        /// <param name="meishiDataList">名刺データディレクトリ配下のすべてのデータ</param>
        /// <returns>成功:true 失敗:false</returns>
        public bool Update(IxmelixIdData ixmelixIdData, List<MeishiData> meishiDataList)
        {
            // Rewrites ScannedProfile.csv in place. The header is kept, and a 37-column header
            // gains a handwritten-memo column. Each data row whose zero-based index is a key in
            // the ID mapping is filled from the matching MeishiData file, and all other rows are
            // copied unchanged. CombineCsvData quotes every output field. All returns of false
            // inside the loop happen before anything is written.
            var tm = new TimeMeasure(true);
            MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "ScannedProfile.csv更新", "開始", tm.Start(), ixmelixIdData.ScannedProfileName);

            try
            {
                // The mapping must already be filled, by ReadIxmelixIdListFile or
                // AppendIxmelixListFile. A null mapping throws at the first data row and ends in
                // the catch below.
                var outsidResearchIdMapping = ixmelixIdData.IxmelixIdMappling;
                var fileToRead = Path.Combine(RawDataPath, SCANNED_PROFILE_NAME);
                var headerRecord = "";
                var moddedFieldRecords = "";

                using (var parser = new TextFieldParser(fileToRead, Encoding.GetEncoding("UTF-8")))
                {
                    parser.HasFieldsEnclosedInQuotes = true;
                    parser.SetDelimiters(",");
                    parser.TrimWhiteSpace = false;

                    // index counts data rows only, starting at 0 after the header, and is the key
                    // looked up in the mapping.
                    var index = 0;

                    while (!parser.EndOfData)
                    {
                        // ヘッダー行判定
                        if (string.IsNullOrEmpty(headerRecord))
                        {
                            // The first row read is always taken as the header, because
                            // headerRecord is still empty at that point.
                            var headerFieldData = parser.ReadFields();
                            headerRecord = CombineCsvData(headerFieldData);

                            // ヘッダー行に「手書きメモ」の列を補完する 補完した場合は処理を終了して次行へ
                            if (headerFieldData.Length == 37)
                            {
                                // A 37-column header ends up with 38 quoted columns, matching data
                                // rows that are padded to 38 below.
                                headerRecord += ",\"手書きメモ\"";
                                continue;
                            }

                            // 列数が37より多い場合はそのまま次行へ
                            if (headerFieldData.Length >= 37)
                            {
                                // Any header wider than 37 columns is kept as read; fewer than 37
                                // columns fails the whole file.
                                continue;
                            }

                            var message = string.Format("ScannedProfileの列数が不正です。 ScannedProfile：{0} 列数：{1}", ixmelixIdData.ScannedProfileName, headerFieldData.Length);
                            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", tm.Stop(), ixmelixIdData.ScannedProfileName, message);
                            return false;
                        }

                        // ScannedProfile.csvで現在処理中の行番号を元に、ユニメディアIDマッピングを参照する
                        // IDリストにない行(委託先が受け付けなかった名刺)はそのまま残して次行へ
                        if (outsidResearchIdMapping.ContainsKey(index.ToString()) == false)
                        {
                            // Unmapped rows are re-quoted but otherwise unchanged, and they still
                            // advance index.
                            moddedFieldRecords += CombineCsvData(parser.ReadFields()) + "\r\n";
                            index++;
                            continue;
                        }

                        // 名刺画像IDに紐づくユニメディアIDを取得
                        var ixmelixId = outsidResearchIdMapping[index.ToString()];

                        // 受信データを取得
                        var meishiData = meishiDataList.Find(item => item.UnimediId == ixmelixId);
                        // The first mapped row without a matching MeishiData, or whose file is
                        // missing, stops the update with false. Earlier rows are dropped, since
                        // nothing has been written yet.
                        if (meishiData == null || File.Exists(meishiData.MeishiDataFilePath) == false)
                        {
                            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", tm.Stop(), ixmelixIdData.ScannedProfileName,
                                                  string.Format("受信データ：{0}が見つかりません。", meishiData));
                            return false;
                        }

                        // FieldValues is loaded from the file again for every matched row.
                        meishiData.ReadMeishiDataFile();
                        var meishiFieldValues = meishiData.FieldValues;

                        // ToList makes the row growable, so a missing 38th column can be added.
                        var fieldValues = parser.ReadFields().ToList();

                        if (fieldValues.Count < 37)
                        {
                            var message = string.Format("ScannedProfileの列数が不正です。ScannedProfile：{0} 列数：{1}", ixmelixIdData.ScannedProfileName, fieldValues.Count);
                            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", tm.Stop(), ixmelixIdData.ScannedProfileName, message);
                            return false;
                        }
                        // After the check above a row has at least 37 fields. Padding to 38 makes
                        // sure index 37 exists for the assignments below, and rows with more than
                        // 38 fields keep their extras.
                        if (fieldValues.Count < 38)
                        {
                            // 受渡しファイル(ScannedProfile.csv)が37列の場合は、手書きメモの列を空で補完する
                            fieldValues.Add(string.Empty);
                        }

                        // 名刺データの値に基づいて、後続の処理を制御する
                        if (IsFailedMeishiImageUpload(GetValue(meishiFieldValues, "MsgId")))
                        {
                            // An upload-failure code on any matched row fails the whole file, not
                            // just that row.
                            var message = string.Format("名刺画像のアップロードに失敗しました。処理をスキップします。 ScannedProfile：{0} ユニメディア画像ID：{1}", ixmelixIdData.ScannedProfileName, meishiData.UnimediId);
                            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", tm.Stop(), ixmelixIdData.ScannedProfileName, message);
                            return false;
                        }

                        // 課金対象外に該当する場合は名刺データは空で反映
                        if (IsNoCharge(meishiFieldValues))
                        {
                            // Both branches touch the same columns; columns 0, 8, 15 and 20 to 36
                            // are never changed by either.
                            fieldValues[1] = "";
                            fieldValues[2] = "";
                            fieldValues[3] = "";
                            fieldValues[4] = "";
                            fieldValues[5] = "";
                            fieldValues[6] = "";
                            fieldValues[7] = "";
                            fieldValues[9] = "";
                            fieldValues[10] = "";
                            fieldValues[11] = "";
                            fieldValues[12] = "";
                            fieldValues[13] = "";
                            fieldValues[14] = "";
                            fieldValues[16] = "";
                            fieldValues[17] = "";
                            fieldValues[18] = "";
                            fieldValues[19] = "";
                            fieldValues[37] = "";
                        }
                        else
                        {
                            fieldValues[1] = GetValue(meishiFieldValues, "lastname");
                            fieldValues[2] = GetValue(meishiFieldValues, "firstname");
                            fieldValues[3] = GetValue(meishiFieldValues, "lastname_kana");
                            fieldValues[4] = GetValue(meishiFieldValues, "firstname_kana");
                            fieldValues[5] = GetValue(meishiFieldValues, "company");
                            fieldValues[6] = GetValue(meishiFieldValues, "company_kana");
                            fieldValues[7] = GetValue(meishiFieldValues, "department");
                            fieldValues[9] = GetValue(meishiFieldValues, "section");
                            fieldValues[10] = GetValue(meishiFieldValues, "zip");
                            fieldValues[11] = GetValue(meishiFieldValues, "prefectures");
                            // The two address parts are joined by a full-width space and then
                            // trimmed. Trim also removes that space, so an empty address2 leaves
                            // just address1, and both empty give an empty field.
                            fieldValues[12] = string.Format("{0}　{1}", GetValue(meishiFieldValues, "address1"), GetValue(meishiFieldValues, "address2")).Trim();
                            // Column 13 is always cleared in this branch.
                            fieldValues[13] = string.Empty;
                            fieldValues[14] = GetValue(meishiFieldValues, "telephone");
                            fieldValues[16] = GetValue(meishiFieldValues, "fax");
                            fieldValues[17] = GetValue(meishiFieldValues, "cellphone");
                            fieldValues[18] = GetValue(meishiFieldValues, "email");
                            fieldValues[19] = GetValue(meishiFieldValues, "url");
                            fieldValues[37] = GetValue(meishiFieldValues, "hand_written_date");
                        }

                        moddedFieldRecords += CombineCsvData(fieldValues);
                        moddedFieldRecords += "\r\n";

                        index++;
                    }
                }

                // The parser's using block has closed the file before this point, so the same file
                // can be reopened and overwritten (append: false).
                using (var writer = new StreamWriter(fileToRead, false, Encoding.GetEncoding("UTF-8")))
                {
                    // Header and rows are joined with CRLF; every row, including the last, already
                    // ends with CRLF.
                    moddedFieldRecords = string.Format("{0}\r\n{1}", headerRecord, moddedFieldRecords);
                    writer.Write(moddedFieldRecords);
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteException(string.Format("ScannedProfile.csvの反映に失敗しました。処理をスキップします。 ScannedProfile：{0}", ixmelixIdData.ScannedProfileName), e,
                                         string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "ScannedProfile.csv更新", "失敗", tm.Stop(), ixmelixIdData.ScannedProfileName, e.Message);
                // Update reports failure with false rather than throwing, unlike the other
                // operations in this class.
                return false;
            }

            MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "ScannedProfile.csv更新", "終了", tm.Start(), ixmelixIdData.ScannedProfileName);
            return true;
        }

        /// <summary>
        /// 外注依頼のステータスを更新する
        /// </summary>
        /// <param name="session">SugarCrmセッション</param>
        /// <param name="status">ステータス</param>
        public void UpdateStatus(SugarCrmSession session, string status)
        {
            try
            {
                // status is written as given; the STATUS_* constants hold the values this class
                // defines for it.
                var dictionary = new Dictionary<string, object>
                                     {
                                         { STATUS_FIELD, status },
                                     };
                session.SetEntry(FILE_SHARE_MODULE, dictionary, OutsoucingRecordId).ThrowApiErrorIfExist();
            }
            catch (WebException e)
            {
                var statusCode = e.GetHttpError();
                var message = string.Format("外注依頼ステータス更新に失敗しました。処理をスキップします。 ScannedProfile：{0} HTTPエラー：{1}", ScannedProfileName, statusCode);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
            catch (SugarCrmApiException e)
            {
                var message = string.Format("外注依頼ステータス更新に失敗しました。処理をスキップします。 ScannedProfile：{0} APIエラー：{1}", ScannedProfileName, e.Message);
                LogWriter.WriteException(message, e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception(message);
            }
        }

        #endregion

        #region private static メソッド

        /// <summary>
        /// 課金対象可否を判定する処理
        /// </summary>
        /// <param name="meishiData">名刺の登録情報</param>
        /// <returns>課金対象外の場合はtrue</returns>
        private static bool IsNoCharge(IDictionary<string, string> meishiData)
        {
            // Checked in order: an empty or missing lastname counts as no-charge before any
            // message code is looked at.
            var msgId = GetValue(meishiData, "MsgId");

            // 名刺データが登録されていない場合は課金対象外
            if (string.IsNullOrEmpty(GetValue(meishiData, "lastname")))
            {
                return true;
            }

            // 名刺以外の画像は課金対象外
            if (msgId == "E101026" ||
                msgId == "E101027" ||
                msgId == "E101034" ||
                msgId == "W101001" ||
                msgId == "W101003")
            {
                // Any of the five listed message codes also counts as no-charge, even when a
                // lastname is present.
                return true;
            }

            return false;
        }

        /// <summary>
        /// レスポンスコードから名刺画像のアップロードに失敗したかを判断する
        /// </summary>
        /// <param name="msgId">ユニメディアのレスポンスコード</param>
        private static bool IsFailedMeishiImageUpload(string msgId)
        {
            // アップロード失敗を示すコード
            if (msgId == "E101024" ||
                msgId == "E101033")
            {
                // Only these two codes count as failure; an empty or any other code returns false.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dictionaryからnull安全にvalueを取りだす
        /// </summary>
        /// <param name="dic">検索対象ディクショナリ</param>
        /// <param name="key">検索キー</param>
        /// <returns>dicにkeyがなければstring.Empty</returns>
        private static string GetValue(IDictionary<string, string> dic, string key)
        {
            // dic must not be null. A present key returns its stored value as it is, including
            // null.
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// 行データを1行のCSVデータに変換
        /// </summary>
        /// <param name="rowData">CSV反映対象データ</param>
        /// <returns>CSVデータ</returns>
        private static string CombineCsvData(IList<string> rowData)
        {
            // Every field is quoted and inner quotes are doubled, and null becomes empty. For
            // example, [a, b"c, null] gives "a","b""c","". An empty list gives an empty string.
            var builder = "";
            for (var i = 0; i < rowData.Count; i++)
            {
                if (i > 0)
                {
                    builder += ",";
                }
                builder += string.Format("\"{0}\"", (rowData[i] ?? string.Empty).Replace("\"", "\"\""));
            }
            return builder;
        }
       

        /// <summary>
        /// 指定したファイルをzip圧縮する
        /// </summary>
        /// <param name="zip">zip</param>
        /// <param name="path">ファイルパス</param>
        /// <param name="entryName">エントリに登録する名前</param>
        private static void EntryZip(ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip, string path, string entryName)
        {
            // No size or time is set on the entry here. Data is copied in 1024-byte chunks until
            // Read returns 0.
            var zipEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(entryName);

            zip.PutNextEntry(zipEntry);

            using (var fileSourceStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var buffer = new byte[1024];

                int nowDatalength;
                while ((nowDatalength = fileSourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    zip.Write(buffer, 0, nowDatalength);
                }
            }
        }
        #endregion
    }
}
