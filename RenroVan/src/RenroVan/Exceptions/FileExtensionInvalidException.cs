/*
 * Exception whose message lists the extensions of the given files.
 */
using AboutWpfControl.Properties;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace RenroVan.Exceptions
{
    public class FileExtensionInvalidException : Exception
    {
        public FileExtensionInvalidException(IEnumerable<FileInfo> invalidFilePaths) : base(CreateMessage(invalidFilePaths)) { }

        static string CreateMessage(IEnumerable<FileInfo> invalidFilePaths)
        {
            // Files missing on disk are dropped and duplicates removed, so two existing ".pdf"
            // files give ".pdf" once.
            var exts = invalidFilePaths.Where(i => i.Exists).Select(i => i.Extension).Distinct();
            return string.Format(Resources.Missing_FIle_Extension, string.Join(",", exts));
        }
    }
}
