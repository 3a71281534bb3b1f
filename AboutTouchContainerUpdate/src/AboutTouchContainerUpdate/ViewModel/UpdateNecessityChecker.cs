using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using AboutTouchContainerUpdate.Properties;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// Compares the update target's file version with the latest version that the update server names (Settings.LatestVersionUrl).
    /// </summary>
    public class UpdateNecessityChecker
    {
        public UpdateNecessityChecker(FileInfo targetFile)
        {
            var info = FileVersionInfo.GetVersionInfo(targetFile.FullName);
            this.CurrentVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        public Version CurrentVersion { get; }

        public async Task<bool> CheckNecessity()
        {
            return this.CurrentVersion < await this.GetLatestVersion();
        }

        /// <summary>
        /// Throws WebException when the server can't be reached or answers with an error.
        /// </summary>
        public Task<Version> GetLatestVersion()
        {
            return Task.Run(() =>
            {
                using (var webClient = new CustomWebClient { Encoding = Encoding.GetEncoding(Settings.Default.LatestVersionUrlEncoding) })
                {
                    return Version.Parse(webClient.DownloadString(Settings.Default.LatestVersionUrl).Trim());
                }
            });
        }
    }
}
