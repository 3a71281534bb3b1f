/*
 * Starts AboutConsole.exe under mono with UTF-8 output and reads its stdout until a line begins
 * with the awaited prefix. It then closes stdin and waits up to a minute for the process to exit,
 * and the tests compare the returned line with the expected report. RunConsole is also used by the
 * index tests for their larger folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace About.Tests.Core
{
	/// <summary>
	/// Runs AboutConsole.exe under Mono; stdin is closed once the awaited line is seen, which
	/// answers the console's two closing ReadLine calls.
	/// </summary>
	public class ConsoleTests
	{
		static string BaseDir => AppDomain.CurrentDomain.BaseDirectory;

		internal static string RunConsole(string args, string awaitedPrefix)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(BaseDir, "AboutConsole.exe") + "\" " + args)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8,
				WorkingDirectory = BaseDir,
			};
			// MONO_IOMAP=all makes mono tolerate differences in path case and separators. LANG
			// selects UTF-8 for the console's text.
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["LANG"] = "C.UTF-8";
			using (var process = Process.Start(psi))
			{
				string line, found = null;
				// If the prefix never shows up, found stays null and the loop ends when the
				// console closes its output.
				while ((line = process.StandardOutput.ReadLine()) != null)
				{
					if (line.StartsWith(awaitedPrefix))
					{
						found = line;
						break;
					}
				}
				process.StandardInput.Close();
				// A console that hasn't exited within 60 seconds fails the test instead of hanging
				// it.
				Assert.True(process.WaitForExit(60000));
				return found;
			}
		}

		[Fact]
		public void MissingPluginFolderIsReported()
		{
			string folder = Path.Combine(BaseDir, "Data", "Core", "nothing");
			Assert.Equal(folder + "は存在しません。", RunConsole("/p:" + folder + " /w:NEW", folder));
		}

		[Fact]
		public void UnknownActionKeepsNewAndIndexesThePlugins()
		{
			string line = RunConsole("/p:" + Path.Combine(BaseDir, "Data", "Core") + " /w:BOGUS", "file count");
			// The report counts the 2 files of Data/Core, 11 bytes in total. This shows the
			// unknown action still ran a full indexing.
			Assert.Equal("file count : 2  file size : 11  skip file : 0", line);
		}
	}
}
