/*
 * Finds PDF files referenced by documents. For each document, every configured image field is
 * read, and only values naming an existing file are kept. Those with a .pdf extension go into the
 * out list, and true means at least one was found. A wait cursor is shown throughout.
 */
using RenroVan.Exceptions;
using AboutPlugin;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace RenroVan.Extensions
{
    /// <summary>
    ///     <see cref="IAboutDocument"/>のExtensionClass
    ///
    /// </summary>
    internal static class AboutDocumentExtension
    {
        /// <summary>
        ///     PDFファイルが、指定した<see cref="IAboutDocument"/>リストに存在するかバリデーションを行います。
        ///
        ///     <para>
        ///     引数に指定した<see cref="IEnumerable{IAboutDocument}"/>に対し、<see cref="BusinessCardTransferSettings.FileZipperSetting.ImageFields"/> Getを
        ///     </para>
        /// 
        /// </summary>
        public static bool CheckFileExtensionForFiles(this IEnumerable<IAboutDocument> source, out List<FileInfo> hitFilePaths)
        {
            // Assigned first so callers get an empty list even on the early return.
            hitFilePaths = new List<FileInfo>();
            var isHit = false;
            // Contains compares case-sensitively, so ".PDF" is not matched.
            var fileExtentions = new[] {
                ".pdf"
            };
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // MEMO: そもそもソースデータ(名刺リスト)がない場合は処理をスキップする
                if (source == null || !source.Any())
                {
                    // The finally block still resets the cursor on this early return.
                    return false;
                }

                foreach (var doc in source)
                {
                    // The query is lazy, so doc.Get and File.Exists run again each time path is
                    // enumerated.
                    var path = BusinessCardTransferSettings.Current.InsideSetting.FileZipperSetting.ImageFields.Select(i => doc.Get(i)).Where(i =>
                    File.Exists(i));
                    if (path.Any())
                    {
                        var files = path.Select(i => new FileInfo(i)).Where(i => fileExtentions.Contains(i.Extension));
                        if (files.Any())
                        {
                            hitFilePaths.AddRange(files);
                            isHit = true;
                        }
                    }
                }

                return isHit;
            }
            finally
            {
                // Runs on every exit, including exceptions from the settings or doc.Get.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
