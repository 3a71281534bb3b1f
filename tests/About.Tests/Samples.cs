using System;
using System.IO;

namespace About.Tests
{
	/// <summary>The repository's samples/ folder, which the tests copy before they run a sample.</summary>
	static class Samples
	{
		/// <summary>samples/, found upward from the test output folder.</summary>
		public static readonly string Folder = Find();

		static string Find()
		{
			var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "samples", "index"))) dir = dir.Parent;
			return Path.Combine(dir.FullName, "samples");
		}

		/// <summary>A fresh copy of samples/name in a temp folder.</summary>
		public static string Copy(string name)
		{
			var home = Path.Combine(Path.GetTempPath(), "about-tests", Guid.NewGuid().ToString("N"));
			CopyFolder(Path.Combine(Folder, name), home);
			return home;
		}

		/// <summary>Copies a folder with its subfolders.</summary>
		public static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (var sub in Directory.GetDirectories(from)) CopyFolder(sub, Path.Combine(to, Path.GetFileName(sub)));
		}
	}
}
