/*
 * Shares one TransferToolBridge object between processes over .NET Remoting IPC.
 * TransferToolBridgeManager.Initialize registers or reuses the server channel and fills the bridge
 * with this process's command line, admin flag and user-switch flag. It then publishes the bridge
 * under IpcServerUrl. Clients use the bridge to read those values, mark the update target busy
 * with paired PushBusy/PopBusy calls, show warnings and raise ShutdownRequested in the hosting
 * process.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Collections;
using System.Runtime.Remoting;

namespace AboutUtil.UpdateTool
{
    public class TransferToolBridge : MarshalByRefObject
    {
        public bool LoggedIn { get; set; }

        public void RequestShutdown()
        {
            ShutdownRequested(this, EventArgs.Empty);
        }
        public override object InitializeLifetimeService()
        {
            var lease = base.InitializeLifetimeService() as ILease;

            // A zero initial lease time makes the lease never expire, so an idle published bridge
            // is not released; lease times can only be changed while the lease is still Initial.
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.Zero;
            }

            return lease;
        }

        public bool HasToSwitchUser { get; set; } //ユーザーを切り替えしないとファイルを取り扱えない可能性がある

        public virtual bool IsUpdateTargetBusy
        {
            // The stack acts as a counter: each PushBusy adds an item and each PopBusy removes
            // one, so nested callers stay busy until every push is matched.
            get { return 0 < busyStack.Count; }
        }

        public void PushBusy()
        {
            busyStack.Push(0);
        }

        public void PopBusy()
        {
            int i;
            // TryPop on an empty stack does nothing, so an extra PopBusy cannot push the count
            // below zero.
            busyStack.TryPop(out i);
        }

        public void ShowWarningMessage(string message)
        {
            // The box appears only when the current user differs from the installing user.
            if (!HasToSwitchUser)
            {
                return;
            }
            System.Windows.MessageBox.Show(message, "HotProfile", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Starts with an empty handler, so RequestShutdown can invoke it with no null check even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler ShutdownRequested = (o, e) => { };

        private ConcurrentStack<int> busyStack = new ConcurrentStack<int>();

        public string[] CommandlineArgs { get; set; }

        public bool IsAdmin { get; set; }
    }

    public static class TransferToolBridgeManager
    {
        public static TransferToolBridge TransferToolBridge { get; private set; }
        public static IpcServerChannel ServerChannel { get; private set; }
        private const string serverName = "AboutTouchContainer";
        private const string serviceName = "TransferToolBridge";

        /// <summary>
        /// ユーザ情報取得クラス
        /// </summary>
        public static UserInfoLoader UserInfoLoader { get; set; }

        /// <summary>
        /// インストールしたユーザ管理クラス
        /// </summary>
        public static InstallUserChecker InstallUserChecker { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        static TransferToolBridgeManager()
        {
            UserInfoLoader = new UserInfoLoader();
            InstallUserChecker = new InstallUserChecker();
        }

        public static void Initialize()
        {
            var created = CreateServerChannel();
            ServerChannel = created.Item1;
            TransferToolBridge = new TransferToolBridge();

            // コマンドライン引数を渡す
            TransferToolBridge.CommandlineArgs = Environment.GetCommandLineArgs();
            // 管理者権限を持っているか
            TransferToolBridge.IsAdmin = (new AuthorityChecker()).IsAdministrator();

            //インストールユーザをもっているか
            TransferToolBridge.HasToSwitchUser = UserInfoLoader.GetUserInfo().SID.Equals(InstallUserChecker.ReadInstallUserSid()) == false;

            // The bridge is published only when this call registered the channel; when a matching
            // channel already existed in this process, nothing is marshaled here.
            if (created.Item2)
            {
                RemotingServices.Marshal(TransferToolBridge, serviceName);
            }
        }

        private static Tuple<IpcServerChannel, bool> CreateServerChannel()
        {
            var serverChannelUrl = $"ipc://{serverName}";
            var existsServerChannel =
                ChannelServices.RegisteredChannels.OfType<IpcServerChannel>()
                    .FirstOrDefault(
                        c =>
                            ((c.ChannelData as ChannelDataStore)?.ChannelUris != null) &&
                            ((c.ChannelData as ChannelDataStore).ChannelUris.Contains(serverChannelUrl,
                                StringComparer.OrdinalIgnoreCase)));
            if (existsServerChannel != null)
            {
                return Tuple.Create(existsServerChannel, false);
            }

            var properties = new Hashtable();
            properties.Add("portName", serverName);
            properties.Add("authorizedGroup", "Users");
            properties.Add("exclusiveAddressUse", "false");
            var serverChannel = new IpcServerChannel(properties, null);
            ChannelServices.RegisterChannel(serverChannel, true);
            return Tuple.Create(serverChannel, true);
        }

        public static string IpcServerUrl => $"ipc://{serverName}/{serviceName}";
    }
}
