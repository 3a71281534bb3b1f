/*
 * Provides a scratch folder for image processing at temp/i beside the entry assembly. The folder
 * is emptied when the manager is created and again by Delete, and failed deletions are logged
 * instead of thrown.
 */
using AboutUtil;
using System.IO;
using System.Reflection;
using System.Security;

namespace RenroVan.Model
{
    public class TempImageFileManager
    {
        private static TempImageFileManager _current;
        public static TempImageFileManager Current
        {
            get
            {
                // The first access runs the constructor, which wipes the folder; later accesses
                // reuse that instance.
                _current = _current ?? new TempImageFileManager();
                return _current;
            }
        }

        public DirectoryInfo Directory { get; private set; }

        public TempImageFileManager()
        {
            // Location is the assembly file, so Parent is its folder: App/RenroVan.exe gives
            // App/temp/i.
            var application = new DirectoryInfo(Assembly.GetEntryAssembly().Location);
            var tempPath = Path.Combine(application.Parent.FullName, "temp", "i");
            Directory = new DirectoryInfo(tempPath);
            if (Directory.Exists)
            {
                // Anything left from a previous run, subfolders included, is removed before the
                // folder is created empty.
                Directory.Delete(true);
            }
            Directory.Create();
        }

        /// <summary>
        /// 画像処理専用ディレクトリ内に残っている画像を削除する
        /// </summary>
        public void Delete()
        {
            // Searches subfolders too but removes only files, so the folder tree stays; IO and
            // security failures are logged per file and the loop continues.
            var files = Directory.GetFiles("*.*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                try
                {
                    if (file.Exists)
                    {
                        file.Delete();
                    }
                }
                catch (IOException ex)
                {
                    IOExceptionRaised(file.FullName, ex);
                }
                catch (SecurityException ex)
                {
                    SecurityExceptionRaised(file.FullName, ex);
                }
            }
        }

        public static void SecurityExceptionRaised(string filePath, SecurityException ex)
        {
            LogWriter.WriteException($"アクセス権がないためファイルを削除できません。{filePath}", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
        }

        public static void IOExceptionRaised(string filePath, IOException ex)
        {
            LogWriter.WriteException($"ファイルを開いているため、削除できません。{filePath}", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
        }
    }
}
