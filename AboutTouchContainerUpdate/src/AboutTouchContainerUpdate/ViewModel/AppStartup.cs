/*
 * Builds the main window's view model before any window exists and picks its first state from the
 * boot type. The context gets the arguments, a version checker for the target file and an
 * UpdateResult seeded with the target's current version. A scheduled boot asks the update server
 * for the latest version and returns null when auto update is off or nothing is newer. An
 * after-update boot reads the saved result file once, then deletes it. Every other boot type
 * starts at the update check.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AboutTouchContainerUpdate.Properties;
using AboutTouchContainerUpdate.ViewModel.State;
using AboutUtil.UpdateTool;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// What App's Startup does before it shows the window, kept free of WPF types.
    /// </summary>
    public static class AppStartup
    {
        /// <summary>
        /// Builds the context and picks the first state for the boot type; null when a scheduled boot has nothing to do.
        /// </summary>
        public static async Task<MainWindowViewModel> CreateViewModel(CommandLineArguments arguments)
        {
            // The constructor reads the target file's version at once, so a missing target file
            // throws here, before any state is chosen.
            var checker = new UpdateNecessityChecker(arguments.FileInfo);
            var viewModel = new MainWindowViewModel
            {
                ViewModelContext = new RunUpdateContext
                {
                    Arguments = arguments,
                    UpdateResult = new UpdateResult { BeforeUpdateVersion = checker.CurrentVersion.ToString() },
                    UpdateNecessityChecker = checker,
                },
            };

            switch (arguments.BootType)
            {
                case BootType.Scheduled:
                    var updateConfig = UpdateConfigManager.Create(new DirectoryInfo(Settings.Default.UpdateConfigDirectory)).Read();
                    if (updateConfig.AutoUpdateDisabled || !await checker.CheckNecessity())
                    {
                        return null;
                    }
                    // This downloads the latest version a second time, because CheckNecessity does
                    // not keep the value it fetched.
                    viewModel.State = new ScheduleUpdate(await checker.GetLatestVersion(), checker.CurrentVersion);
                    break;
                case BootType.AfterUpdate:
                    // The result that SaveInstallResultState wrote beside the target is shown once.
                    var resultFile = UpdateResultReader.GetUpdateResultFile(new DirectoryInfo(Directory.GetCurrentDirectory()).Parent);
                    UpdateResult result;
                    // The updater's working directory is its own UpdateTool subfolder, so Parent
                    // is the target's folder, where the result file lies.
                    using (var stream = resultFile.OpenRead())
                    {
                        result = (UpdateResult)new XmlSerializer(typeof(UpdateResult)).Deserialize(stream);
                    }
                    // The delete comes only after a successful read, so a file that fails to
                    // deserialize is left in place.
                    resultFile.Delete();
                    // An error message wins over the exit code. The result counts as a success
                    // only with no message and exit code 0.
                    if (result.ErrorMessage != null)
                    {
                        viewModel.State = new UpdateFailed(Version.Parse(result.BeforeUpdateVersion), result.EndDateTime, result.ErrorMessage);
                    }
                    else if (result.ExitCode != 0)
                    {
                        viewModel.State = new UpdateFailed(Version.Parse(result.BeforeUpdateVersion), result.EndDateTime, result.ExitCode);
                    }
                    else
                    {
                        // Version.Parse throws if AfterUpdateVersion is missing or malformed.
                        viewModel.State = new UpdateSucceeded(Version.Parse(result.AfterUpdateVersion), Version.Parse(result.BeforeUpdateVersion), result.EndDateTime);
                    }
                    break;
                default:
                    // None and Manual boots both end up here.
                    viewModel.State = new CheckupdateStatus();
                    break;
            }
            return viewModel;
        }
    }
}
