/*
 * Loads the visible PNG files in the Windows wallpaper folder when constructed. The collection
 * stays empty if WINDIR is unset or the folder does not exist.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace RenroVan.Styles
{
    public sealed class FileCollection : ObservableCollection<FileSystemInfo>
    {
        #region Constructors

        public FileCollection()
        {
            string directory = Environment.GetEnvironmentVariable("WINDIR");

            if (string.IsNullOrEmpty(directory))
                return;

            // For example, a WINDIR of C:\Windows gives C:\Windows\Web\Wallpaper.
            string wallDir = string.Format("{0}\\Web\\Wallpaper", directory);
            var diWall = new DirectoryInfo(wallDir);

            if (!diWall.Exists)
                return;

            // Add the readable files.
            foreach (FileSystemInfo cFile in diWall.GetFileSystemInfos("*.png"))
            {
                // Hidden files are skipped, and only the top folder is searched.
                if ((cFile.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    Add(cFile);
                }
            }
        }

        #endregion
    }
}
