/*
 * Drives an external scanner manager application by sending WM_COPYDATA messages to its main
 * window. Initialize must run first: it finds the window by class name, or starts the manager from
 * the path registered under its App Paths registry key and polls for the window. Scan then
 * brackets one scan with a reserve command, a start-scan message and a release command, each built
 * by marshalling a small struct into unmanaged memory, and reports through the begin and end
 * callbacks. The registry key name and executable name given to the constructor are written into
 * those structs.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AboutUtil;
using AboutUtil.UpdateTool;
using AboutWpfControl.Properties;

namespace RenroVan.Model
{
    public class ScanSnapController
    {
        public System.Windows.Window Current { get; private set; }
        public string RegKey { get; private set; }
        public string ExeName { get; private set; }
        /// <summary>
        /// Scan invokes both callbacks directly, so both must be non-null.
        /// </summary>
        public ScanSnapController(System.Windows.Window current, string regKey, string exeName, Action<object> beginScanAction, Action<object> endScanAction)
        {
            this.Current = current;
            this.RegKey = regKey;
            this.ExeName = exeName;
            this.BeginScanAction = beginScanAction;
            this.EndScanAction = endScanAction;
        }
        /// <summary>
        /// Sends a release command when the object is collected. All exceptions are swallowed,
        /// because an exception escaping a finalizer ends the process.
        /// </summary>
        ~ScanSnapController()
        {
            try
            {
                this.SendReleaseCommand();
            }
            catch (Exception)
            {
            }
        }

        public void Initialize()
        {
            // The handle is reset first, so a failed Initialize leaves m_hWnd at zero rather than
            // holding an earlier window.
            m_hWnd = IntPtr.Zero;

            m_hWnd = FindWindow("ScanSnap Manager MainWndClass", null);

            // When the window is missing, the manager's path is read from the registry. With no
            // path, nothing is started, and the zero handle leads to the ProcessNotFound exception
            // below.
            if (m_hWnd == IntPtr.Zero)
            {
                var manager_Path = this.GetSsManagerPath();
                if (!string.IsNullOrEmpty(manager_Path))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(manager_Path);

                        // Polls up to five times at one-second intervals, so the wait after
                        // starting is at most about five seconds.
                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(1000);

                            this.m_hWnd = FindWindow("ScanSnap Manager MainWndClass", null);
                            if (m_hWnd != IntPtr.Zero)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A start failure is rethrown with the LoadingFailed message as a prefix;
                        // only the original exception's message is kept.
                        throw new Exception(Resources.Main_Message_ScanSnap_LoadingFailed + ex.Message);
                    }
                }
                if (m_hWnd == IntPtr.Zero)
                {
                    throw new Exception(Resources.Main_Message_ScanSnap_ProcessNotFound);
                }
            }
        }
        public void Scan()
        {
            // BeginScanAction receives null. EndScanAction later receives errorNumber, which is
            // always 0 at that point because any non-zero result throws first; after a throw,
            // EndScanAction is not called.
            this.BeginScanAction(null);
            // The result of this mode 2 command is overwritten by the next call and never checked.
            int errorNumber = this.SendControlCommand(m_hWnd, 2);

            //(*1) (*2)　SSMエラーでなければ継続、エラーなら中断
            errorNumber = this.SendControlCommand(m_hWnd, 0);
            // The mode 0 result is explained with the Reserve message table.
            if (errorNumber != 0)
            {
                throw new Exception(Resources.Main_Message_ScanSnap_StartFaild + "\r\n" + GetErrorMessage(ScanSnapMessageType.Reserve, errorNumber));
            }

            //ScanSnap実行
            errorNumber = SendStartScan(m_hWnd);
            // Start-scan failures are explained with the Scan message table.
            if (errorNumber != 0)
            {
                throw new Exception(Resources.Main_Message_ScanSnap_CanNotStart + "\r\n" + GetErrorMessage(ScanSnapMessageType.Scan, errorNumber));
            }
            //予約取り消し
            errorNumber = this.SendControlCommand(m_hWnd, 1);
            // The mode 1 result is explained with the Release table. If an earlier step throws,
            // Scan does not send this release.
            if (errorNumber != 0)
            {
                throw new Exception(Resources.Main_Message_ScanSnap_CanNotEnd + "\r\n" + GetErrorMessage(ScanSnapMessageType.Release, errorNumber));
            }
            // The return value of the auto-connect message is ignored.
            SendAutoConnect(m_hWnd);

            this.EndScanAction(errorNumber);
        }
        /// <summary>
        /// Public release for callers and for the finalizer; it uses whatever handle Initialize
        /// stored.
        /// </summary>
        public void SendReleaseCommand()
        {
            this.SendControlCommand(m_hWnd, 1);
        }
        public void SendAutoConnect()
        {
            this.SendAutoConnect(m_hWnd);
        }
        /// <summary>
        /// Finds a top-level window by class name; a zero handle means no such window was found.
        /// </summary>
        [DllImport("USER32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// SendMessage blocks until the target window has processed the message, which lets the
        /// callers free the payload memory as soon as it returns.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, uint wParam, ref COPY_DATA_STRUCT lParam);

        /// <summary>
        /// Registry access goes through advapi32 directly and is used only by GetSsManagerPath; a
        /// return value of 0 means success.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, uint samDesired, out UIntPtr phkResult);

        [DllImport("advapi32.dll")]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, IntPtr lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

        [DllImport("advapi32.dll")]
        public static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Managed layout of the Win32 COPYDATASTRUCT carried by WM_COPYDATA: a tag, the byte count
        /// and a pointer to the payload.
        /// </summary>
        public struct COPY_DATA_STRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Selects which error-code table GetErrorMessage uses.
        /// </summary>
        public enum ScanSnapMessageType
        {
            Reserve,
            Scan,
            Release
        }


        // ”WM_COPYDATA”変数
        public const int WM_COPYDATA = 0x4a;

        // ScanSnapドライバから渡された構造体
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct SS_NOTIFY
        {
            /// <summary>
            /// Fields are laid out in order with 4-byte packing, and AppName is marshalled inline
            /// as a fixed 255-byte block.
            /// </summary>
            public int Mode;                                    // 処理モード
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public Byte[] AppName;      // 起動アプリケーション名
        }

        // [SSDKEvt.SS_NOTIFY_AUTOCONNECT]構造体
        // ScanSnapドライバから渡された構造体
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct SS_NOTIFY_AUTOCONNECT
        {
            /// <summary>
            /// Same header as SS_NOTIFY, followed by a second 255-byte block for the executable
            /// name.
            /// </summary>
            public int Mode;                                    // 処理モード
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public Byte[] AppName;      // 起動アプリケーション名
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public Byte[] ExeName;      // 連携アプリケーション名
        }

        // SS_SCAN構造体
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct SS_SCAN
        {
            /// <summary>
            /// ScanningSide is a Boolean, which the marshaller writes as a 4-byte Win32 BOOL by
            /// default.
            /// </summary>
            public Int32 Mode;				    // スキャンモード
            public Boolean ScanningSide;	    // 両面スキャンフラグ
        }

        /// <summary>
        /// Predefined handle value of the HKEY_LOCAL_MACHINE root key.
        /// </summary>
        private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        /// <summary>
        /// Window handle of the manager; Initialize sets it and every send uses it.
        /// </summary>
        private IntPtr m_hWnd;
        private readonly Action<object> BeginScanAction;
        private readonly Action<object> EndScanAction;

        // 予約または予約取消を行う
        private int SendControlCommand(IntPtr hWnd, int mode)
        {
            // The RegKey bytes are copied into the zero-filled 255-byte AppName. A key longer than
            // 255 ASCII bytes makes Array.Copy throw, and ASCII encoding turns non-ASCII
            // characters into '?'.
            COPY_DATA_STRUCT send;
            send.dwData = new IntPtr(2);
            SS_NOTIFY ssNotify;
            ssNotify.Mode = mode;
            ssNotify.AppName = new Byte[255];
            byte[] regKey = Encoding.ASCII.GetBytes(RegKey);
            Array.Copy(regKey, ssNotify.AppName, regKey.Length);
            // The struct is copied into CoTaskMem sized by Marshal.SizeOf and freed after
            // SendMessage returns; cbData tells the receiver how many bytes to read.
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(ssNotify));
            send.lpData = ptr;
            Marshal.StructureToPtr(ssNotify, send.lpData, true);
            send.cbData = Marshal.SizeOf(ssNotify);
            // PushBusy and PopBusy bracket the blocking send on the shared TransferToolBridge.
            TransferToolBridgeManager.TransferToolBridge.PushBusy();
            // The window's reply to WM_COPYDATA is returned as the error code, and callers treat 0
            // as success.
            int intrtn = SendMessage(hWnd, WM_COPYDATA, 0, ref send);
            TransferToolBridgeManager.TransferToolBridge.PopBusy();
            Marshal.FreeCoTaskMem(send.lpData);
            return intrtn;
        }
        // スタートイベントを発生させる
        private static int SendStartScan(IntPtr hWnd)
        {
            COPY_DATA_STRUCT send;
            send.dwData = new IntPtr(3);
            // Unlike the other two payloads, SS_SCAN carries no application name, only a mode and
            // the side flag.
            SS_SCAN ssScan;
            ssScan.Mode = 0;
            ssScan.ScanningSide = false;
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(ssScan));
            send.lpData = ptr;
            Marshal.StructureToPtr(ssScan, send.lpData, true);
            send.cbData = Marshal.SizeOf(ssScan);
            TransferToolBridgeManager.TransferToolBridge.PushBusy();
            int intrtn = SendMessage(hWnd, WM_COPYDATA, 0, ref send);
            TransferToolBridgeManager.TransferToolBridge.PopBusy();
            Marshal.FreeCoTaskMem(send.lpData);
            return intrtn;
        }

        // 初期化中の予約を行う
        int SendAutoConnect(IntPtr hWnd)
        {
            COPY_DATA_STRUCT send;
            send.dwData = new IntPtr(1);
            // Carries both RegKey and ExeName in 255-byte blocks; each must fit in 255 ASCII
            // bytes, or Array.Copy throws.
            SS_NOTIFY_AUTOCONNECT ssNotify;
            ssNotify.Mode = 0;
            ssNotify.AppName = new Byte[255];
            byte[] regKey = System.Text.Encoding.ASCII.GetBytes(this.RegKey);
            System.Array.Copy(regKey, ssNotify.AppName, regKey.Length);
            ssNotify.ExeName = new Byte[255];
            byte[] exeName = System.Text.Encoding.ASCII.GetBytes(this.ExeName);
            System.Array.Copy(exeName, ssNotify.ExeName, exeName.Length);
            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(ssNotify));
            send.lpData = ptr;
            Marshal.StructureToPtr(ssNotify, send.lpData, true);
            send.cbData = Marshal.SizeOf(ssNotify);
            TransferToolBridgeManager.TransferToolBridge.PushBusy();
            int intrtn = SendMessage(hWnd, WM_COPYDATA, 0, ref send);
            TransferToolBridgeManager.TransferToolBridge.PopBusy();
            Marshal.FreeCoTaskMem(send.lpData);
            return intrtn;
        }

        private string GetSsManagerPath()
        {
            // The manager's path is the default value of its App Paths key under
            // HKEY_LOCAL_MACHINE, opened with KEY_READ access.
            string regKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\PfuSsMon.exe";
            UIntPtr hKey;
            int KEY_READ = 0x20019;
            if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, regKey, 0, (uint)KEY_READ, out hKey) == 0)
            {
                // dataLength passes the buffer size in and receives the stored size back. The key
                // is closed whether or not the read succeeds.
                uint dataLength = 1024;
                uint regType;
                string result = null;
                StringBuilder regResult = new StringBuilder((int)dataLength);
                if (RegQueryValueEx(hKey, "", IntPtr.Zero, out regType, regResult, ref dataLength) == 0)
                {
                    result = regResult.ToString();
                }
                RegCloseKey(hKey);

                // Null means the key or its default value could not be read, and Initialize then
                // skips starting the process.
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// エラーメッセージを取得する
        /// </summary>
        /// <param name="type">メッセージの種類</param>
        /// <param name="n">エラー番号</param>
        /// <returns>メッセージ</returns>
        public string GetErrorMessage(ScanSnapMessageType type, int n)
        {
            // Returns fixed text for 0. A code missing from a type's table returns an empty
            // string, so the caller's exception text then ends after the prefix and line break.
            if (n == 0)
                return "成功";

            string ret = string.Empty;

            switch (type)
            {
                case ScanSnapMessageType.Reserve:
                    switch (n)
                    {
                        // Code 1 maps to the Scan1 message in all three tables.
                        case 1:
                            ret = Resources.Main_Message_ScanSnapError_Scan1;
                            break;
                        case 2:
                            ret = Resources.Main_Message_ScanSnapError_Reserve2;
                            break;
                        case 3:
                            ret = Resources.Main_Message_ScanSnapError_Reserve3;
                            break;
                        case 5:
                            ret = Resources.Main_Message_ScanSnapError_Reserve5;
                            break;
                    }
                    break;
                case ScanSnapMessageType.Scan:
                    switch (n)
                    {
                        case 1:
                            ret = Resources.Main_Message_ScanSnapError_Scan1;
                            break;
                        case 5:
                            ret = Resources.Main_Message_ScanSnapError_Scan5;
                            break;
                        case 6:
                            ret = Resources.Main_Message_ScanSnapError_Scan6;
                            break;
                    }
                    break;
                case ScanSnapMessageType.Release:
                    switch (n)
                    {
                        case 1:
                            ret = Resources.Main_Message_ScanSnapError_Scan1;
                            break;
                        case 2:
                            ret = Resources.Main_Message_ScanSnapError_Release2;
                            break;
                        case 4:
                            ret = Resources.Main_Message_ScanSnapError_Release4;
                            break;
                        case 5:
                            ret = Resources.Main_Message_ScanSnapError_Release5;
                            break;
                    }
                    break;
            }

            return ret;
        }
    }
}
