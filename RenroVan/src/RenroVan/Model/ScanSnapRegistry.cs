/*
 * Checks for and writes an application registration key under a fixed path in HKEY_LOCAL_MACHINE,
 * named by the key passed to the constructor. CreateScanSnapRegistry records where
 * AboutTouchContainer.exe and its .ini file live, taken from this assembly's directory. IsAdmin
 * reports whether the current user is in the Administrators role.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace RenroVan.Model
{
    public class ScanSnapRegistry
    {
        private string m_regKey;

        public ScanSnapRegistry(string key)
        {
            m_regKey = key;
        }

        /// <summary>
        /// 指定したScanSnap連携設定用のレジストリキーが存在するかを判定する
        /// </summary>
        /// <returns></returns>
        public bool IsRecordedScanSnapKey()
        {
            // OpenSubKey returns null when the key is absent, which gives false; the using
            // statement accepts null.
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\PFU\ScanSnap Extension\" + m_regKey))
            {
                bool isRecorded = (subKey != null);
                if (subKey != null)
                    subKey.Close();
                return isRecorded;
            }
        }

        public void CreateScanSnapRegistry()
        {
            // Uses the directory of the executing assembly; if that is null or empty, the
            // process's current directory is used instead.
            String currentdir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(currentdir))
            {
                currentdir = Directory.GetCurrentDirectory();
            }

            var tcFile = System.IO.Path.Combine(currentdir, "AboutTouchContainer.exe");
            var tcSetting = System.IO.Path.Combine(currentdir, "AboutTouchContainer.ini");

            // CreateSubKey opens the key if it already exists, so each call overwrites the three
            // values. Writing under HKEY_LOCAL_MACHINE normally needs administrator rights, which
            // IsAdmin can check beforehand.
            using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(@"Software\PFU\ScanSnap Extension\" + m_regKey))
            {
                // The unnamed default value holds the executable path, Config holds the .ini path,
                // and Path holds the directory.
                subKey.SetValue(string.Empty, tcFile);
                subKey.SetValue("Config", tcSetting);
                subKey.SetValue("Path", currentdir);
                subKey.Close();
            }
        }

        public bool IsAdmin()
        {
            WindowsIdentity login = WindowsIdentity.GetCurrent();

            // ログインしているユーザーが存在しない場合は false を返す
            if (login == null)
                return false;

            // 現在のユーザーが Administrators に存在しているかをチェック
            WindowsPrincipal principal = new WindowsPrincipal(login);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
