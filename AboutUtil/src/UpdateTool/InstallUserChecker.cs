/*
 * Returns the SID stored as trimmed text in installuser.txt next to this assembly's file; if that
 * file is missing, File.ReadAllText throws.
 */
using System;
using System.IO;
using System.Reflection;

namespace AboutUtil.UpdateTool
{
    public class InstallUserChecker
    {
        public string ReadInstallUserSid()
        {
            var assemblyFile = new FileInfo(new Uri(GetType().Assembly.CodeBase).LocalPath);
            var installDir = assemblyFile.Directory;
            var installUserFilePath = Path.Combine(installDir.FullName, "installuser.txt");
            return File.ReadAllText(installUserFilePath).Trim();
        }
    }
}
