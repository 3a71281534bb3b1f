/*
 * Reads and writes values in a single INI file through the kernel32 profile functions, with the
 * file path fixed at construction.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace AboutWpfControl.Workers {
    public class InifileUtil {
        private readonly string m_filePath;
        public InifileUtil(string filePath) {
            m_filePath = filePath;
        }

        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName
        );

        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileInt(
            string lpAppName,
            string lpKeyName,
            int nDefault,
            string lpFileName
        );

        [DllImport("kernel32.dll")]
        private static extern int WritePrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpstring,
            string lpFileName
        );

        /// <summary>
        /// Uses a 1024-character buffer, so longer values come back truncated. A missing key yields
        /// the empty default string.
        /// </summary>
        public string GetValueString(string section, string key) {
            var builder = new StringBuilder(1024);
            GetPrivateProfileString(
                section,
                key,
                "",
                builder,
                Convert.ToUInt32(builder.Capacity),
                m_filePath
            );
            return builder.ToString();
        }


        /// <summary>
        /// The default is returned when the key is absent; the unsigned result is cast back to int,
        /// so -1 round-trips.
        /// </summary>
        public int GetValueInt(string section, string key, int defalut = -1) {
            return (int)GetPrivateProfileInt(section, key, defalut, m_filePath);
        }


        /// <summary>
        /// Formats with the invariant culture, so the text written does not depend on the current
        /// locale.
        /// </summary>
        public void SetValue(string section, string key, int val) {
            SetValue(section, key, val.ToString(CultureInfo.InvariantCulture));
        }


        /// <summary>
        /// The native return value is discarded, so a failed write raises no error.
        /// </summary>
        public void SetValue(string section, string key, string val) {
            WritePrivateProfileString(section, key, val, m_filePath);
        }
    }
}
