/*
 * Serializes the deal detail list to XML, writes it under the deal-detail entry name in the output
 * directory, replacing any existing file, and returns that file.
 */
using HotProfile.MeishiCenter.Request.Data;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class DealDetailDataListExtension
    {
        public static async Task<FileInfo> SerializeAsync(this DealDetailDataList source, DirectoryInfo outputDir)
        {
            var file = new FileInfo(Path.Combine(outputDir.FullName, Core.Variables.DealDetailDataEntryName));
            await file.WriteAsync(source.ToXml()).ConfigureAwait(false);
            return file;
        }
    }
}
