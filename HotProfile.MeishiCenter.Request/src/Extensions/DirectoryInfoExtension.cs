/*
 * Packs every file under a directory, subfolders included, at the highest compression level into a
 * zip named after the directory with a .zip suffix, each entry named by its path relative to the
 * directory.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class DirectoryInfoExtension
    {
        public static async Task<FileInfo> ZipAsync(this DirectoryInfo directory)
        {
            // The zip is placed beside the folder rather than inside it, so it is not among the
            // files enumerated below; Create overwrites an existing zip of that name.
            var zipFile = new FileInfo(directory.FullName + ".zip");
            using (var stream = zipFile.Create())
            using (var zip = new ZipOutputStream(stream))
            {
                zip.SetLevel(9);
                var files = directory.GetFiles("*.*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    // Example: with directory C:\work\req, file C:\work\req\images\a.jpg is given
                    // the entry name images\a.jpg.
                    var entry = new ZipEntry(file.FullName.Remove(0, directory.FullName.Length).TrimStart(Path.DirectorySeparatorChar));
                    zip.PutNextEntry(entry);

                    using (var target = file.OpenRead())
                    {
                        var buffer = new byte[1024];
                        int size;
                        while ((size = await target.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                        {
                            await zip.WriteAsync(buffer, 0, size).ConfigureAwait(false);
                        }
                    }
                }
            }
            return zipFile;
        }
    }
}
