/*
 * Indexes a folder's files as documents built from their names and attributes, with an optional
 * folder for files that break the rules. Load reads optional settings. CreateDocumentItemIndex
 * validates the source and the move folder, creates the move folder and lists files either
 * directly in the folder or one level down. It then adds one document per file built by
 * CreateFileDocument. GetResolvedPath anchors relative paths at the application folder, and
 * WriteMoveLog appends move records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using AboutPlugin;

namespace AboutHotProfile
{
    /// <summary>
    /// 取得対象外のファイルの移動先
    /// </summary>
    public class FileNameDirectories
    {
        /// <summary>規則に合わないファイルの移動先 (取得フォルダからの相対、または絶対)</summary>
        public string Failed { get; set; }

        /// <summary>
        /// This is not serialized and is filled only by SetDirectories, so it stays null until a
        /// source has been processed.
        /// </summary>
        [XmlIgnore]
        public string FailedPath { get; private set; }

        /// <summary>
        /// 取得フォルダ basePath から移動先の絶対パスを決め、フォルダを作る
        /// </summary>
        public void SetDirectories(string basePath)
        {
            // An absolute Failed replaces basePath in Path.Combine, while a relative one lands
            // under it. CreateDirectory does nothing for an existing folder.
            FailedPath = Path.GetFullPath(Path.Combine(basePath, Failed));
            Directory.CreateDirectory(FailedPath);
        }
    }

    /// <summary>
    /// filename-settings.txt
    /// </summary>
    public class FileNameSettings
    {
        /// <summary>取得フォルダの 1 階層下のフォルダのファイルを対象にする</summary>
        public bool IsTargetNextFolders { get; set; }

        public FileNameDirectories Directories { get; set; }

        /// <summary>移動ログのファイル (アプリケーションフォルダからの相対)</summary>
        public string MoveLog { get; set; } = "move-log.txt";
    }

    /// <summary>
    /// 文書ソースのフォルダのファイルを、ファイル名から 1 件ずつ文書にする (appname, name, path, filename, folder,
    /// size, lastupdate, 既定フィールドはファイル名 (拡張子なし) を書式化した値, text はファイル名)
    /// </summary>
    public class FileNameApplication : SimpleApplication
    {
        private const string SETTING_FILE_NAME = "filename-settings.txt";

        protected FileNameSettings m_fileSettings;

        public override void Load(string path)
        {
            base.Load(path);
            // Without a settings file every option keeps its default: only direct files are read
            // and, with Directories null, no move folder is checked or created.
            m_fileSettings = ConfigManager.Exists(SETTING_FILE_NAME)
                ? (FileNameSettings)ConfigManager.Deserialize(typeof(FileNameSettings), SETTING_FILE_NAME)
                : new FileNameSettings();
        }

        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            ThrowExceptionIfExistWrongSettings(source);
            string folder = GetResolvedPath(source.Path);
            if (m_fileSettings.Directories != null)
            {
                m_fileSettings.Directories.SetDirectories(folder);
            }
            // Cancellation is checked before each file; returning early keeps the documents
            // already added and the counts so far.
            foreach (string path in m_fileSettings.IsTargetNextFolders ? GetFilePathListOneStep(folder) : GetFilePathList(folder))
            {
                if (bw != null && bw.CancellationPending)
                {
                    return;
                }
                FileInfo file = new FileInfo(path);
                indexWriter.AddDocument(CreateFileDocument(file, source));
                result.fileCount++;
                result.fileSize += file.Length;
                WriteMessage(bw, 0, file.FullName);
            }
        }

        private IAboutDocument CreateFileDocument(FileInfo file, DocumentSource source)
        {
            // The name without extension, e.g. "report.pdf" → "report", is the default source for
            // formatted fields and the text of the default field.
            string text = Path.GetFileNameWithoutExtension(file.Name);
            // Gathered in memory, so that what the converters change through Fields is written (see IndexApplication).
            IAboutDocument doc = new CommonInternalDocument();
            doc.Add(indexManager.CreateField("appname", AppTitle, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            doc.Add(indexManager.CreateField("name", source.Name, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            doc.Add(indexManager.CreateField("path", file.FullName, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            doc.Add(indexManager.CreateField("filename", file.Name, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
            doc.Add(indexManager.CreateField("folder", file.Directory.Name, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            doc.Add(indexManager.CreateField("size", file.Length.ToString(), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            doc.Add(indexManager.CreateField("lastupdate", file.LastWriteTime.ToString("yyyyMMddHHmmss"), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
            if (source.DefaultSetting != null)
            {
                foreach (DocumentField field in source.DefaultSetting.Fields)
                {
                    // Type is compared case-sensitively, so only "Fixed" takes Value as given. Any
                    // other type is formatted from the named Source field of the document built so
                    // far, or from the file name when Source is null, and a null result is stored
                    // as empty.
                    string value = string.Compare(field.Type, "Fixed", false) == 0
                        ? field.Value
                        : StringFormatter.Format(doc, field.Type, field.SubType, field.Source == null ? text : doc.Get(field.Source), field.Formats, field.Default);
                    doc.Add(indexManager.CreateField(field.Name, value ?? string.Empty, field.Store, field.Index));
                }
            }
            // Without a TextField setting the text is indexed analyzed but not stored.
            doc.Add(indexManager.CreateField(defaultField, text,
                source.TextField == null ? DocumentField.FieldStore.NO : source.TextField.Store,
                source.TextField == null ? DocumentField.FieldIndex.ANALYZED : source.TextField.Index));
            IAboutDocument written = indexManager.CreateDocument();
            doc.Fields.ForEach(written.Add);
            return written;
        }

        /// <summary>
        /// 取得フォルダが無い、移動先が未設定か取得対象の中にある場合は例外
        /// </summary>
        protected void ThrowExceptionIfExistWrongSettings(DocumentSource source)
        {
            // Checks run in order: the path is set, then the folder exists, then, only when
            // Directories is configured, Failed is set and lies outside the scanned area.
            if (string.IsNullOrEmpty(source.Path))
            {
                throw new Exception(string.Format("取得フォルダが設定されていません。[{0}]", source.Name));
            }
            string folder = GetResolvedPath(source.Path);
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException(string.Format("取得フォルダが見つかりません。[{0}]", folder));
            }
            FileNameDirectories directories = m_fileSettings.Directories;
            if (directories == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(directories.Failed))
            {
                throw new Exception(string.Format("移動先フォルダが設定されていません。[{0}]", SETTING_FILE_NAME));
            }
            string failed = Path.GetFullPath(Path.Combine(folder, directories.Failed)).TrimEnd(Path.DirectorySeparatorChar);
            string parent = Path.GetDirectoryName(failed);
            // Trailing separators are trimmed so "in" and "in\" compare equal. Failed equal to the
            // source folder always throws. A direct subfolder throws only with
            // IsTargetNextFolders, because only then are subfolder files read, e.g. source "in"
            // with Failed "failed".
            if (failed == folder.TrimEnd(Path.DirectorySeparatorChar) || (m_fileSettings.IsTargetNextFolders && parent == folder.TrimEnd(Path.DirectorySeparatorChar)))
            {
                throw new Exception(string.Format("移動先フォルダが取得対象の中にあります。[{0}]", failed));
            }
        }

        /// <summary>
        /// アプリケーションフォルダからの相対パスを絶対パスにする
        /// </summary>
        protected string GetResolvedPath(string path)
        {
            // A rooted path passes through unchanged, because Path.Combine keeps a rooted second
            // argument; ".." segments are resolved by GetFullPath.
            return Path.GetFullPath(Path.Combine(AppPath, path));
        }

        /// <summary>フォルダ直下のファイル (名前順)</summary>
        protected List<string> GetFilePathList(string folder)
        {
            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        /// <summary>フォルダの 1 階層下の各フォルダ直下のファイル (名前順)</summary>
        protected List<string> GetFilePathListOneStep(string folder)
        {
            // Subfolders are sorted the same way and their files are concatenated folder by
            // folder; loose files in folder and deeper levels are not read.
            return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).SelectMany(GetFilePathList).ToList();
        }

        /// <summary>
        /// ファイルの移動を移動ログに 1 行 (日時, 状態, ファイル名, 内容) 追記する
        /// </summary>
        protected void WriteMoveLog(string status, string fileName, string log)
        {
            // Each line holds local time, status, file name and text separated by tabs; the log
            // path resolves from the application folder.
            string line = string.Join("\t", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), status, fileName, log);
            File.AppendAllText(GetResolvedPath(m_fileSettings.MoveLog ?? "move-log.txt"), line + Environment.NewLine, Encoding.UTF8);
        }
    }
}
