/*
 * Serializes the deal data list to XML, writes it under the deal-data entry name in the output
 * directory, replacing any existing file, and returns that file.
 */
using HotProfile.MeishiCenter.Request.Data;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class DealDataListExtension
    {
        public static async Task<FileInfo> SerializeAsync(this DealDataList source, DirectoryInfo outputDir)
        {
            var file = new FileInfo(Path.Combine(outputDir.FullName, Core.Variables.DealDataEntryName));
            await file.WriteAsync(source.ToXml()).ConfigureAwait(false);
            return file;
        }
    }
}
