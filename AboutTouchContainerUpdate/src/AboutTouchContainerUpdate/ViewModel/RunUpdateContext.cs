/*
 * Carries shared, mutable data between states. Only the controller is created here, and
 * UpdateResult must be set before the download and save states use it.
 */
using System.IO;
using AboutUtil.UpdateTool;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// 更新を実行するコンテキスト情報を扱います。
    /// </summary>
    public class RunUpdateContext
    {
        public RunUpdateContext()
        {
            this.UpdateTargetController = new UpdateTargetController();
        }

        public UpdateResult UpdateResult { get; set; }
        public FileInfo InstallerFile { get; set; }
        public UpdateNecessityChecker UpdateNecessityChecker { get; set; }
        public UpdateTargetController UpdateTargetController { get; set; }
        public CommandLineArguments Arguments { get; set; }
    }
}
