using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading.Tasks;
using AboutTouchContainerUpdate.Exceptions;
using AboutTouchContainerUpdate.Properties;
using AboutUtil.UpdateTool;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// Stops, queries and restarts the update target through the TransferToolBridge that it serves over IPC
    /// (TransferToolBridgeManager.IpcServerUrl). A target that can't be reached gives DisconnectedException.
    /// </summary>
    public class UpdateTargetController
    {
        private readonly TransferToolBridge bridge;

        private string[] commandlineArgs;

        static UpdateTargetController()
        {
            // The target secures its channel; Mono's IPC channel (unix sockets) can't be secured.
            ChannelServices.RegisterChannel(new IpcClientChannel(), Type.GetType("Mono.Runtime") == null);
        }

        public UpdateTargetController()
        {
            this.bridge = (TransferToolBridge)Activator.GetObject(typeof(TransferToolBridge), TransferToolBridgeManager.IpcServerUrl);
        }

        public bool IsBusy()
        {
            return Call(b => b.IsUpdateTargetBusy);
        }

        public UpdateTargetState GetState()
        {
            return Call(b => b.LoggedIn ? UpdateTargetState.Login : UpdateTargetState.Ready);
        }

        /// <summary>
        /// Asks the target to close and waits up to CloseWaitTimeout for its process to end; Start runs it again
        /// with the command line it had.
        /// </summary>
        public async Task Shutdown()
        {
            this.commandlineArgs = Call(b => b.CommandlineArgs);
            Call(b =>
            {
                b.RequestShutdown();
                return true;
            });
            await Task.Run(() =>
            {
                foreach (var process in TargetProcesses())
                {
                    process.WaitForExit(Settings.Default.CloseWaitTimeout);
                }
            });
        }

        /// <summary>
        /// Starts the target again when this controller shut it down and it is not running.
        /// </summary>
        public void Start()
        {
            var args = this.commandlineArgs;
            this.commandlineArgs = null;
            if (args == null || TargetProcesses().Any())
            {
                return;
            }
            Process.Start(new ProcessStartInfo(args[0], string.Join(" ", args.Skip(1).Select(a => "\"" + a + "\""))) { UseShellExecute = false });
        }

        /// <summary>
        /// Enables or disables the input of the target's main windows (Windows only; no target process, nothing to do).
        /// </summary>
        public void EnableWindows(bool enable)
        {
            foreach (var process in TargetProcesses().Where(p => p.MainWindowHandle != IntPtr.Zero))
            {
                EnableWindow(process.MainWindowHandle, enable);
            }
        }

        private static Process[] TargetProcesses()
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Settings.Default.UpdateTargetProgramName));
        }

        private T Call<T>(Func<TransferToolBridge, T> call)
        {
            try
            {
                return call(this.bridge);
            }
            catch (RemotingException ex)
            {
                throw new DisconnectedException(ex);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool enable);
    }
}
