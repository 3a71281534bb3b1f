using System;
using System.IO;

namespace About.Tests.HotProfile
{
	/// <summary>
	/// A plug-in folder of Data/&lt;area&gt;/&lt;name&gt; copied to a temporary folder, its settings pointed at the
	/// stand-ins (http://127.0.0.1:8090/ in the data becomes the in-process host's address).
	/// </summary>
	public sealed class PluginFolder : IDisposable
	{
		public string Path { get; }

		public PluginFolder(string area, string name, string baseUrl)
		{
			string source = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", area, name);
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string target = System.IO.Path.Combine(Path, file.Substring(source.Length + 1));
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
				if (file.EndsWith(".txt") && baseUrl != null)
					File.WriteAllText(target, File.ReadAllText(file).Replace("http://127.0.0.1:8090/", baseUrl));
				else
					File.Copy(file, target);
			}
		}

		public string this[string relative] => System.IO.Path.Combine(Path, relative);

		public void Dispose()
		{
			try { Directory.Delete(Path, true); } catch (IOException) { }
		}
	}
}
