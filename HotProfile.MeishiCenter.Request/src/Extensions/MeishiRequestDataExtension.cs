/*
 * Carries a request through its stages: package files written to a directory, the zip, the upload
 * to the MCenter API and the entry registered with the scan server. ZipAsync, UploadAsync and
 * RequestAsync return the same object for chaining, and the entry reads what earlier stages
 * stored: Name from the zip and ImageFilePath from the uploaded object path.
 */
using HotProfile.MeishiCenter.Request.Core;
using HotProfile.MeishiCenter.Request.Core.HotProfile;
using HotProfile.MeishiCenter.Request.Core.ScanServer;
using HotProfile.MeishiCenter.Request.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class MeishiRequestDataExtension
    {
        public static async Task<IEnumerable<FileInfo>> SerializeAsync(this MeishiRequestData source, DirectoryInfo outputDir)
        {
            var files = new List<FileInfo>();
            // Additional data, the CSV and request.json are always written; report and deal lists
            // only when present.
            files.Add(await source.AdditionalDataList.SerializeAsync(outputDir).ConfigureAwait(false));
            files.Add(await source.MeishiImageFiles.WriteCsv(outputDir).ConfigureAwait(false));
            files.Add(await source.ConvertScanServerRequestData().ToJsonAndSaveAsync(outputDir, "request.json").ConfigureAwait(false));

            if (source.ReportDataList != null) files.Add(await source.ReportDataList.SerializeAsync(outputDir).ConfigureAwait(false));
            if (source.DealDataList != null) files.Add(await source.DealDataList.SerializeAsync(outputDir).ConfigureAwait(false));
            if (source.DealDetailDataList != null) files.Add(await source.DealDetailDataList.SerializeAsync(outputDir).ConfigureAwait(false));

            return files;
        }

        public static async Task<MeishiRequestData> ZipAsync(this MeishiRequestData source)
        {
            var zipper = new ReqestDataZipper();
            // ScannedProfileZip is read next by the size check in RunAsync and by the upload.
            source.ScannedProfileZip = await zipper.ZipAsync(source).ConfigureAwait(false);
            return source;
        }

        public static ScanServerRequestData ConvertScanServerRequestData(this MeishiRequestData source)
        {
            // Name is null while no zip is set, and ImageFilePath stays empty until UploadAsync
            // stores the object path; both counts equal the number of image files, enum values are
            // sent as lowercased names, the two flags as "1" or "0", and RequestDate as current
            // UTC time.
            return new ScanServerRequestData()
            {
                Name = source.ScannedProfileZip?.Name,
                RegistCount = source.MeishiImageFiles.Count,
                Count = source.MeishiImageFiles.Count,
                RequestType = source.RequestType.ToString().ToLowerInvariant(),
                RequestDevice = MeishiRequest.Current.Config.ApplicationType.GetName(),
                CustomerId = MeishiRequest.Current.Config.HotProfileConnectionConfig.CompanyCode,
                CompanyName = MeishiRequest.Current.Config.HotProfileConnectionConfig.CompanyName,
                Owner = source.Owner.Name,
                OwnerUserId = source.Owner.Id,
                OwnerDepartment = source.Owner.Department,
                AssignedUserId = MeishiRequest.Current.Config.ScanServerConnectionConfig.UserId,
                PriorityLanguage = source.PriorityLanguageType.ToString().ToLowerInvariant(),
                PriorityHandWritten = source.PriorityHandWritten ? "1" : "0",
                SecondLanguage = source.SecondLanguage ? "1" : "0",
                ImageFilePath = source.ScannedProfileUri,
                OemInfo = MeishiRequest.Current.Config.ServiceName,
                RequestDate = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                CameraType = source.CameraType.GetStringValue()
            };
        }

        /// <summary>
        /// Uploads the zip to the MCenter API and keeps the object path it answers; a transport failure
        /// becomes a coded exception, an error status in the answer a FaildUploadFileException.
        /// </summary>
        public static async Task<MeishiRequestData> UploadAsync(this MeishiRequestData source)
        {
            MCenterApiSetRequestFilesResponse response;
            try
            {
                // Any exception here, HTTP or not, is rewritten with the HotProfile prefix,
                // reading the error body when an HTTP response has one.
                response = await MCenterApi.SetRequestFiles(source.ScannedProfileZip).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw await ex.CreateMeishiRequestException<MCenterApiSetRequestFilesResponse>(CodePrefixType.HotProfile).ConfigureAwait(false);
            }

            // A reply can arrive without a transport error yet still report failure; only then is
            // an exception thrown.
            var error = response.CreateFaildUploadFileException();
            if (error != null) throw error;

            // Sent later as ImageFilePath when RequestAsync builds the scan server entry.
            source.ScannedProfileUri = response.ObjectPath;
            return source;
        }

        public static async Task<MeishiRequestData> RequestAsync(this MeishiRequestData source)
        {
            try
            {
                var userApi = new UserApi();
                // The scan server login is awaited before the entry is sent.
                await UserApi.LoginAsync().ConfigureAwait(false);

                await RequestApi.SetEntryAsync(source.ConvertScanServerRequestData()).ConfigureAwait(false);
                return source;
            }
            catch (Exception ex)
            {
                // T is not the MCenter response type, so the message comes from the exception text
                // and any HTTP status.
                throw await ex.CreateMeishiRequestException<RequestSetEntryResponse>(CodePrefixType.ScanServer).ConfigureAwait(false);
            }
        }
    }
}
