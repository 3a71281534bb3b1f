using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace AboutPlugin
{
	/// <summary>
	/// Settings of one home folder: names are relative to HomePath (absolute names are used as
	/// they are), XML files are read and written by XmlSerializer.
	/// Files named X.enc are encrypted with a cipher that is not in the code: only plain files are read.
	/// </summary>
	public class SimpleConfigManager : IAboutConfigManager
	{
		protected string m_homePath;

		public SimpleConfigManager(string path)
		{
			m_homePath = System.IO.Path.GetFullPath(path);
		}

		public virtual string HomePath
		{
			get { return m_homePath; }
		}

		public virtual string WriteablePath
		{
			get { return m_homePath; }
		}

		protected virtual string GetFullPath(string name)
		{
			return System.IO.Path.Combine(HomePath, name);
		}

		public virtual bool Exists(string name)
		{
			return File.Exists(GetFullPath(name));
		}

		public virtual object Deserialize(Type type, string name)
		{
			using (Stream stream = GetInputStream(name))
			{
				return new XmlSerializer(type).Deserialize(stream);
			}
		}

		public virtual void Serialize(Type type, string name, object obj)
		{
			string path = GetFullPath(name);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
			{
				new XmlSerializer(type).Serialize(writer, obj);
			}
		}

		public virtual Stream GetInputStream(string name)
		{
			string path = GetFullPath(name);
			if (!File.Exists(path) && File.Exists(path + ".enc"))
			{
				throw new NotSupportedException("暗号化された設定ファイルは読み込めません。 : " + path + ".enc");
			}
			return File.OpenRead(path);
		}

		public virtual System.Drawing.Image GetImage(string name)
		{
			return System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(GetFullPath(name))));
		}

		/// <summary>
		/// Full paths of the files matching pattern in folder (HomePath when folder is null).
		/// </summary>
		public virtual List<string> GetFiles(string folder, string pattern)
		{
			string dir = folder == null ? HomePath : GetFullPath(folder);
			if (!Directory.Exists(dir))
			{
				return new List<string>();
			}
			return new List<string>(Directory.GetFiles(dir, pattern));
		}

		public virtual TemplateSettings GetTemplate(string name)
		{
			if (!Exists(name))
			{
				return null;
			}
			return Deserialize(typeof(TemplateSettings), name) as TemplateSettings;
		}

		/// <summary>
		/// Loads module.Path (absolute, or relative to HomePath, the current folder or the folder of
		/// AboutPlugin.dll, first found) and creates module.Type with its parameterless constructor.
		/// </summary>
		public virtual object CreateModuleInstance(PluginModule module)
		{
			Type type;
			if (string.IsNullOrEmpty(module.Path))
			{
				type = System.Type.GetType(module.Type, true);
			}
			else
			{
				Assembly assembly = Assembly.LoadFrom(FindModulePath(module.Path));
				type = assembly.GetType(module.Type, true);
			}
			return Activator.CreateInstance(type);
		}

		protected virtual string FindModulePath(string path)
		{
			path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
			var candidates = new[] {
				GetFullPath(path),
				System.IO.Path.GetFullPath(path),
				System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(SimpleConfigManager).Assembly.Location), path),
			};
			foreach (string candidate in candidates)
			{
				if (File.Exists(candidate))
				{
					return candidate;
				}
			}
			throw new FileNotFoundException("モジュールが見つかりません。", path);
		}
	}
}
