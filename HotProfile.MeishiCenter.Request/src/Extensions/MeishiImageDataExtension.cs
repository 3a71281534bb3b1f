/*
 * Produces the scanned-profile CSV for a request: each image entry becomes a ScannedProfile row
 * naming the front and optional back image by folder and file name, written with a header through
 * the ScannedProfileMapper class map. The owner id is read from
 * MeishiRequest.Current.MeishiRequestData, which RunAsync sets only for the duration of a run and
 * is null otherwise.
 */
using CsvHelper;
using CsvHelper.Configuration;
using HotProfile.MeishiCenter.Request.Data;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class MeishiImageDataExtension
    {
        public static ScannedProfile ConvertScannedProfile(this MeishiImageData source)
        {
            var scannedProfile = new ScannedProfile()
            {
                OwnerUserId = MeishiRequest.Current.MeishiRequestData.Owner.Id,
                FrontImageName = source.Front.File.GetRelativePathFromGrandparents(),
                DevideOption = source.DevideOption
            };

            // A card without a back image leaves BackImageName unset.
            if (source.Back != null)
            {
                scannedProfile.BackImageName = source.Back.File.GetRelativePathFromGrandparents();
            }

            return scannedProfile;
        }

        public static async Task<FileInfo> WriteCsv(this IEnumerable<MeishiImageData> source, DirectoryInfo outputDir)
        {
            // CsvHelper writes synchronously here, so the work runs on a pool thread and the
            // caller awaits it instead of blocking.
            return await Task.Run(() =>
            {
                var file = new FileInfo(Path.Combine(outputDir.FullName, Core.Variables.ScannedProfileEntryName));
                var csvCofigration = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = true
                };
                using (var s = new StreamWriter(file.FullName))
                using (var csv = new CsvWriter(s, csvCofigration))
                {
                    csv.Context.RegisterClassMap<Core.ScannedProfileMapper>();
                    csv.WriteRecords(source.Select(i => i.ConvertScannedProfile()));
                }
                return file;
            }).ConfigureAwait(false);
        }
    }
}
