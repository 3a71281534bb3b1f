/*
 * Serializes the additional-data list to XML and writes it into the output directory under the
 * fixed entry name from Core.Variables, replacing any existing file, then returns that file.
 */
using HotProfile.MeishiCenter.Request.Data;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class BusinessCardAdditionalDataListExtension
    {
        public static async Task<FileInfo> SerializeAsync(this BusinessCardAdditionalDataList source, DirectoryInfo outputDir)
        {
            var file = new FileInfo(Path.Combine(outputDir.FullName, Core.Variables.AdditionalDataEntryName));
            await file.WriteAsync(source.ToXml()).ConfigureAwait(false);
            return file;
        }
    }
}
