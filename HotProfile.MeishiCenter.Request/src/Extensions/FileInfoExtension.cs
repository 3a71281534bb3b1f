/*
 * Gives the request pipeline what it needs from files on disk: UTF-8 text for the serializers,
 * short image paths for the CSV, and a MIME type and MD5 digest describing content.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class FileInfoExtension
    {
        /// <summary>
        /// Writes the text as UTF-8, replacing any existing content of the file.
        /// </summary>
        public static async Task WriteAsync(this FileInfo file, string content)
        {
            // Create truncates an existing file, so shorter new text leaves no old bytes; no
            // byte-order mark is written.
            using (var writer = file.Open(FileMode.Create, FileAccess.Write))
            {
                var bytes = Encoding.UTF8.GetBytes(content);
                await writer.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            }
        }

        public static string GetRelativePathFromGrandparents(this FileInfo source)
        {
            // Keeps only the parent folder and file name joined by a backslash, so images/a.jpg
            // under any root gives "images\a.jpg".
            return $"{source.Directory.Name}\\{source.Name}";
        }

        public static string GetContentType(this FileInfo source)
        {
            // Case is ignored, so .Jpg and .JPG both give image/jpeg; any other extension throws.
            switch (source.Extension.ToUpperInvariant())
            {
                case ".ZIP":
                    return "application/zip";
                case ".PNG":
                    return "image/png";
                case ".JPE":
                case ".JPEG":
                case ".JPG":
                    return "image/jpeg";
                case ".GIF":
                    return "image/gif";
                default:
                    throw new NotSupportedException($"{source.Extension} is not supported.");
            }
        }

        public static string GetMd5Hash(this FileInfo source)
        {
            using (var stream = source.OpenRead())
            using (var md5 = new MD5CryptoServiceProvider())
            {
                // Hashes the whole file stream and returns 32 lowercase hex digits.
                return md5.ComputeHash(stream).ConvertHex();
            }
        }
    }
}
