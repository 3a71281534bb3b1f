using System;
using System.IO;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// The downloaded and unzipped installer, or why it could not be had.
    /// </summary>
    public class DownloadResult
    {
        public FileInfo DownloadedFile { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// The installer's exit code, or why it could not be started.
    /// </summary>
    public class InstallerResult
    {
        public int ExitCode { get; set; }
        public Exception Exception { get; set; }
    }
}
