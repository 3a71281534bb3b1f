/*
 * Shared constants for building and sending request packages: archive entry names, a retry count
 * and a size limit.
 */
using System;
using System.Globalization;

namespace HotProfile.MeishiCenter.Request.Core
{
    internal static class Variables
    {
        /// <summary>
        /// Rebuilt on every read from the company code and the current UTC time down to the
        /// millisecond, so two reads can give different names.
        /// </summary>
        public static string ZipName => $"ScannedProfile_{MeishiRequest.Current.Config.HotProfileConnectionConfig.CompanyCode}_{DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)}";
        public const int Version = 810;
        public const string MeishiFileNameFormat = "\"R\"T00000000";
        public const string MeishiImagesEntryName = "ScannedImage";
        public const string AttachmentFilesEntryName = "Attachment";
        public const string ScannedProfileEntryName = "ScannedProfile.csv";
        public const string AdditionalDataEntryName = "AdditionalData.xml";
        public const string ReportDataEntryName = "ReportData.xml";
        public const string DealDataEntryName = "DealData.xml";
        public const string DealDetailDataEntryName = "DealDetailData.xml";
        public const int RetryLimit = 3;
        public const int ZipSizeMBLimit = 200;
        /// <summary>
        /// 200 MB in bytes: 1024 * 1024 * 200 = 209,715,200; the long cast keeps the product
        /// 64-bit.
        /// </summary>
        public const long ZipSizeBLimit = ((long)1024 * 1024) * ZipSizeMBLimit;
    }
}
