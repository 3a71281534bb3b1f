/*
 * Drives the updater's view model from start to finish against an UpdateServerStandIn. Tests
 * upload ver.txt and setup.zip to it with PUT, and the settings point the version and installer
 * URLs at it. The update target is this test assembly, so the server reports either its own file
 * version or one with the next major number. When a running target is needed, TargetBridgeHost
 * runs in a second AppDomain, serves a TransferToolBridge on the IPC URL and counts shutdown
 * requests; Dispose unloads that domain. Run presses OK through the states and returns the state
 * types visited, and the saved UpdateResult file is deleted before and after each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AboutTouchContainerUpdate.Properties;
using AboutTouchContainerUpdate.ViewModel;
using AboutTouchContainerUpdate.ViewModel.State;
using AboutUtil.UpdateTool;
using StandIns;
using Xunit;

namespace About.Tests.Updater
{
    /// <summary>
    /// The update target's side of the IPC: a TransferToolBridge served in an AppDomain of its own, as the target's process serves it.
    /// </summary>
    public class TargetBridgeHost : MarshalByRefObject
    {
        /// <summary>
        /// Read through the proxy from the test's domain, so the count reflects shutdown events
        /// raised in the target domain.
        /// </summary>
        public int ShutdownRequests { get; private set; }

        public void Serve(bool busy)
        {
            var names = TransferToolBridgeManager.IpcServerUrl.Substring("ipc://".Length).Split('/');
            ChannelServices.RegisterChannel(new IpcServerChannel(new Hashtable { { "portName", names[0] }, { "exclusiveAddressUse", "false" } }, null), false);
            var bridge = new TransferToolBridge { LoggedIn = true, CommandlineArgs = new[] { "/bin/true" } };
            // A busy bridge makes a scheduled update stop at TargetProgramIsNotReadyToUpdate
            // without asking for a shutdown.
            if (busy)
                bridge.PushBusy();
            // The handler runs in the target domain and increments the counter on this
            // MarshalByRefObject.
            bridge.ShutdownRequested += (o, e) => ShutdownRequests++;
            RemotingServices.Marshal(bridge, names[1]);
        }
    }

    // Shares the static LogWriter with the AboutUtil tests; the updater writes its result beside the current folder (..).
    [Collection("StaticLogs")]
    public class UpdaterTests : IDisposable
    {
        readonly StandInHost m_host = new StandInHost(0, new UpdateServerStandIn());
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "about-tests", Guid.NewGuid().ToString("N"));
        AppDomain m_target;

        /// <summary>
        /// The result file lives under the parent of the current directory, as the collection
        /// comment notes.
        /// </summary>
        static FileInfo ResultFile => UpdateResultReader.GetUpdateResultFile(new DirectoryInfo(Directory.GetCurrentDirectory()).Parent);

        public UpdaterTests()
        {
            // Set before any view model is created so countdowns use ThreadingTimerGenerator.
            Countdowner.TimerGenerator = new ThreadingTimerGenerator();
            Settings.Default.LatestVersionUrl = m_host.BaseUrl + "update/ver.txt";
            Settings.Default.InstallerAddress = m_host.BaseUrl + "update/setup.zip";
            Settings.Default.RetryInterval = 10;
            Settings.Default.TotalRetry = 300;
            Directory.CreateDirectory(m_dir);
            // Removes a result left by an earlier run, so the ResultFile.Exists checks start from
            // false.
            ResultFile.Delete();
        }

        public void Dispose()
        {
            // Unloading the domain also removes the IPC server the target registered there.
            if (m_target != null)
                AppDomain.Unload(m_target);
            m_host.Dispose();
            ResultFile.Delete();
        }

        void Put(string name, byte[] body)
        {
            using (var client = new WebClient())
                client.UploadData(m_host.BaseUrl + "update/" + name, "PUT", body);
        }

        TargetBridgeHost ServeTarget(bool busy)
        {
            // The new domain gets this domain's setup information so it can load the test assembly
            // and create TargetBridgeHost.
            m_target = AppDomain.CreateDomain("target", null, AppDomain.CurrentDomain.SetupInformation);
            var host = (TargetBridgeHost)m_target.CreateInstanceAndUnwrap(typeof(TargetBridgeHost).Assembly.FullName, typeof(TargetBridgeHost).FullName);
            host.Serve(busy);
            return host;
        }

        // The update target is this test assembly; the server names its version or a newer one.
        static readonly string Target = typeof(UpdaterTests).Assembly.Location;
        static readonly Version Current = new Version(FileVersionInfo.GetVersionInfo(Target).FileVersion);
        static readonly byte[] Newer = Encoding.UTF8.GetBytes(new Version(Current.Major + 1, 0, 0, 0).ToString());

        Task<MainWindowViewModel> Start(string bootType)
        {
            // bootType selects the flow (Manual, Scheduled or AfterUpdate), filePath is the target
            // whose version is compared, and directory is the per-test folder.
            return AppStartup.CreateViewModel(new CommandLineParser().Parse(new[] { "/bootType", bootType, "/filePath", Target, "/directory", m_dir }));
        }

        // Runs the states as the window does, pressing OK whenever a state shows it.
        static async Task<Type[]> Run(MainWindowViewModel viewModel)
        {
            var update = viewModel.Update();
            // Polls every 20 ms and presses OK on any state that shows the button, so states
            // waiting for the user move on.
            while (!update.IsCompleted)
            {
                (viewModel.State as HasOkButtonState)?.OkButtonCommand.Execute(null);
                await Task.Delay(20);
            }
            // Awaiting the completed task rethrows any exception from Update.
            await update;
            return viewModel.States.Select(s => s.GetType()).ToArray();
        }

        static UpdateResult ReadResult()
        {
            using (var stream = ResultFile.OpenRead())
                return (UpdateResult)new XmlSerializer(typeof(UpdateResult)).Deserialize(stream);
        }

        [Fact]
        public async Task Manual_check_with_the_latest_version_installed_ends_at_NoUpdates()
        {
            // The version is followed by CRLF, so the check must tolerate a trailing line ending.
            Put("ver.txt", Encoding.UTF8.GetBytes(Current + "\r\n"));
            var viewModel = await Start("Manual");
            Assert.Equal(new[] { typeof(CheckupdateStatus), typeof(NoUpdates) }, await Run(viewModel));
            Assert.True(viewModel.WindowClosed);
            // Finding no update saves no result.
            Assert.False(ResultFile.Exists);
        }

        [Fact]
        public async Task Scheduled_update_downloads_and_unzips_the_installer_and_saves_the_failed_install()
        {
            var target = ServeTarget(busy: false);
            Put("ver.txt", Newer);
            // The installer zip ships with the tests under Data/Updater.
            Put("setup.zip", File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(UpdaterTests).Assembly.Location), "Data", "Updater", "zaltaLixTransferToolSetup.zip")));

            var viewModel = await Start("Scheduled");
            Assert.Equal(new[] { typeof(ScheduleUpdate), typeof(StopProgramState), typeof(DownloadInstallerState), typeof(RunUpdateState), typeof(SaveInstallResultState) }, await Run(viewModel));

            // Exactly one shutdown request reached the target before the download.
            Assert.Equal(1, target.ShutdownRequests);
            // The installer was unzipped into a folder of its own and is deleted after its run.
            var installer = viewModel.ViewModelContext.InstallerFile;
            Assert.Equal("zaltaLixTransferToolSetup.msi", installer.Name);
            Assert.True(installer.Directory.Exists);
            Assert.False(File.Exists(installer.FullName));
            // The updater leaves the installer's folder behind, so the test deletes it.
            installer.Directory.Delete(true);
            // msiexec can't be started here: the installer step records why, with no exit code and no new version.
            var result = ReadResult();
            Assert.Equal(Current.ToString(), result.BeforeUpdateVersion);
            Assert.Null(result.AfterUpdateVersion);
            Assert.Equal(0, result.ExitCode);
            Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
            // LoggedIn on the bridge is recorded as UpdateTargetState.Login.
            Assert.Equal(UpdateTargetState.Login, result.UpdateTargetStatus);

            // The target, started again, has the updater show the saved result once.
            var shown = await Start("AfterUpdate");
            Assert.IsType<UpdateFailed>(shown.State);
            Assert.Contains(result.ErrorMessage, shown.State.Message);
            // Showing the saved result deletes the file, so the result is shown only once.
            Assert.False(ResultFile.Exists);
        }

        [Fact]
        public async Task Installer_download_error_is_retried_and_saved_as_the_result()
        {
            // No setup.zip is uploaded, so every installer request fails with 404.
            ServeTarget(busy: false);
            Put("ver.txt", Newer);

            var viewModel = await Start("Scheduled");
            Assert.Equal(new[] { typeof(ScheduleUpdate), typeof(StopProgramState), typeof(DownloadInstallerState), typeof(SaveInstallResultState) }, await Run(viewModel));

            var requests = m_host.Get<UpdateServerStandIn>().Requests;
            // The first attempt plus RetryCount retries; for example, a RetryCount of 3 gives 4
            // requests for setup.zip.
            Assert.Equal(Settings.Default.RetryCount + 1, requests.Count(r => r == "setup.zip"));
            Assert.Contains("404", ReadResult().ErrorMessage);
        }

        [Fact]
        public async Task Manual_check_without_an_answer_from_the_server_ends_at_CheckUpdateErrorState()
        {
            // No ver.txt is uploaded, so the version check gets no usable answer.
            var viewModel = await Start("Manual");
            Assert.Equal(new[] { typeof(CheckupdateStatus), typeof(CheckUpdateErrorState) }, await Run(viewModel));
        }

        [Fact]
        public async Task Scheduled_update_of_a_busy_target_is_skipped()
        {
            var target = ServeTarget(busy: true);
            Put("ver.txt", Newer);

            var viewModel = await Start("Scheduled");
            Assert.Equal(new[] { typeof(ScheduleUpdate), typeof(TargetProgramIsNotReadyToUpdate) }, await Run(viewModel));
            // The busy target receives no shutdown request, and no result is saved.
            Assert.Equal(0, target.ShutdownRequests);
            Assert.False(ResultFile.Exists);
        }
    }
}
