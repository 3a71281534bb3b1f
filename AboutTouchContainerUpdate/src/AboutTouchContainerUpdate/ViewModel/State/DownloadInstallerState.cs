/*
 * Downloads the installer zip to a temp file, extracts it into a fresh temp folder, deletes the
 * zip, and points at the MSI inside. The work runs on the thread pool, and any exception is
 * captured in a DownloadResult rather than thrown. On failure the message is stored in
 * UpdateResult.ErrorMessage and the chain moves to SaveInstallResultState. On success
 * InstallerFile is set and the chain moves to RunUpdateState.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AboutTouchContainerUpdate.Properties;
using AboutUtil;
using ICSharpCode.SharpZipLib.Zip;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class DownloadInstallerState : ViewModelStateBase
    {
        public DownloadInstallerState()
        {
            this.ShowHyperlink = false;
            this.ShowLoadingIcon = true;
            this.Message = MainWindowResource.NowUpdating;
        }

        public override async Task<ViewModelStateBase> MoveNext(RunUpdateContext context)
        {
            // Download never throws; the result carries either the file or the exception.
            var result = await Download();
            if (result.Exception != null)
            {
                LogWriter.WriteException(result.Exception.Message, result.Exception, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

                // UpdateResult must already exist in the context, since only its ErrorMessage is
                // set here.
                context.UpdateResult.ErrorMessage = result.Exception.Message;
                return new SaveInstallResultState();
            }

            LogWriter.Write(LogLevel.Normal, string.Format("ダウンロードと解凍に成功しました。Installer:{0}", result.DownloadedFile.FullName), $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

            context.InstallerFile = result.DownloadedFile;
            return new RunUpdateState();
        }

        private static async Task<DownloadResult> Download()
        {
            return await Task<DownloadResult>.Factory.StartNew(() =>
            {
                try
                {
                    string tempZipFilePath = DownloadZipFile();
                    string extractDir = ExtractZip(tempZipFilePath);
                    File.Delete(tempZipFilePath);
                    // The MSI path is the extract folder plus MsiFileRelativePath, for example
                    // <temp>/<new guid>/<MsiFileRelativePath>. The extracted folder is left in
                    // place.
                    return new DownloadResult() { DownloadedFile = new FileInfo(Path.Combine(extractDir, Settings.Default.MsiFileRelativePath)) };
                }
                catch (Exception e)
                {
                    return new DownloadResult() { Exception = e };
                }
            });
        }

        private static string ExtractZip(string tempZipFilePath)
        {
            // A new GUID for each run keeps extracts from different runs apart.
            string extractDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            LogWriter.Write(LogLevel.Normal, string.Format("ダウンロードしたzipファイルを解凍します。zip:{0} / 解凍先:{1}", tempZipFilePath, extractDir), $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

            var fastZip = new FastZip();
            fastZip.ExtractZip(tempZipFilePath, extractDir, string.Empty);

            return extractDir;
        }

        private static string DownloadZipFile()
        {
            // GetTempFileName creates an empty file, which the download then overwrites.
            var tempZipFilePath = Path.GetTempFileName();
            using (CustomWebClient webClient = new CustomWebClient())
            {
                LogWriter.Write(LogLevel.Normal,
                    string.Format("zipファイルをダウンロードします。URL:{0}。(再試行上限回数:{1} / 再試行間隔:{2})", Settings.Default.InstallerAddress, RetryManager.RetryCount, RetryManager.RetryInterval), $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
                // Only WebException is passed to RetryManager as the retried type. The log line
                // above reports its RetryCount and RetryInterval.
                RetryManager.Retry<System.Net.WebException>(() => webClient.DownloadFile(new Uri(Settings.Default.InstallerAddress), tempZipFilePath));
            }

            return tempZipFilePath;
        }
    }
}
