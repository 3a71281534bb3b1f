// Stand-in for CP3APIDotNet, the Canon document scanner SDK (a .NET wrapper over the native scanner driver) that
// 004's CanonScannerController calls. No scanner or driver is here: the probed devices are the names in the
// environment variable CP3API_DEVICES (comma-separated; default one device "Canon DR-C225 (stand-in)"), and the
// scanner's feed is a folder (CP3API_FEED, default ./CanonScanner/Feed under the current folder) holding the card
// sides as PNG files (the format the controller asks for and watches). ScanBatch takes every file of the feed in name
// order (front, back, front, back ...), writes each as <file name prefix set by SetParamString(1, ..)><0001, 0002 ...>
// <its extension>, removes it from the feed (the cards leave the feed), and after the files exist raises the
// batch-finish callback (event 32900, lParam 0) of the CPAPISCANINFO given to SetScanParam. Results are 0 on success,
// negative codes as the SDK's CP_E_* values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace CP3APIDotNet
{
    /// <summary>The driver's event callback: nEvent 32900 is the batch finish, lParam its result.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int CPAPICALLBACK(int nEvent, int wParam, int lParam, uint dwParam1);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CPAPISCANINFO
    {
        public int dwSize;
        public string lpszProfile;
        public CPAPICALLBACK dwCallbackFunc;
    }

    public static class CPAPI
    {
        private const int NotInitialize = -4001, BadScanner = -4002, Parameter = -4020, ScannerNotFound = -4024;
        private const int BatchFinish = 32900, FileNameTag = 1;

        private static bool s_initialized;
        private static string s_scanner;
        private static CPAPISCANINFO? s_scanInfo;
        private static readonly Dictionary<int, string> s_strings = new Dictionary<int, string>();

        public static int Initialize(IntPtr hWnd)
        {
            s_initialized = true;
            return 0;
        }

        public static int UnloadScannerDriver()
        {
            s_scanner = null;
            return s_initialized ? 0 : NotInitialize;
        }

        public static string[] ListProbedDevice()
        {
            string devices = Environment.GetEnvironmentVariable("CP3API_DEVICES") ?? "Canon DR-C225 (stand-in)";
            string[] names = devices.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).ToArray();
            return names.Length == 0 ? null : names;
        }

        public static bool IsDeviceProbed(string device) => (ListProbedDevice() ?? new string[0]).Contains(device);

        public static int SetScanner(string device)
        {
            if (!s_initialized)
            {
                return NotInitialize;
            }
            if (!IsDeviceProbed(device))
            {
                return ScannerNotFound;
            }
            s_scanner = device;
            return 0;
        }

        public static int SetScanParam(ref CPAPISCANINFO info)
        {
            if (!s_initialized)
            {
                return NotInitialize;
            }
            s_scanInfo = info;
            return 0;
        }

        public static int SetParamNumber(int tag, int value, int reserved)
        {
            return s_initialized ? 0 : NotInitialize;
        }

        public static int SetParamString(int tag, string value)
        {
            s_strings[tag] = value;
            return s_initialized ? 0 : NotInitialize;
        }

        public static int ScanBatch()
        {
            if (!s_initialized)
            {
                return NotInitialize;
            }
            if (s_scanner == null)
            {
                return BadScanner;
            }
            if (!s_strings.TryGetValue(FileNameTag, out string prefix) || s_scanInfo?.dwCallbackFunc == null)
            {
                return Parameter;
            }
            string feed = Environment.GetEnvironmentVariable("CP3API_FEED")
                ?? Path.Combine(Directory.GetCurrentDirectory(), "CanonScanner", "Feed");
            string[] cards = Directory.Exists(feed) ? Directory.GetFiles(feed).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
            Directory.CreateDirectory(Path.GetDirectoryName(prefix));
            for (int i = 0; i < cards.Length; i++)
            {
                File.Copy(cards[i], prefix + (i + 1).ToString("0000") + Path.GetExtension(cards[i]).ToLowerInvariant(), true);
                File.Delete(cards[i]);
            }
            CPAPICALLBACK callback = s_scanInfo.Value.dwCallbackFunc;
            // The driver reports the end of the batch from its own thread, after the files are written.
            Task.Delay(500).ContinueWith(t => callback(BatchFinish, 0, 0, 0));
            return 0;
        }
    }
}
