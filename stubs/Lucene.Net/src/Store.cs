// Stand-in for the Lucene.Net 2.x store API (Lucene.Net.Store: Directory with Copy and ClearLock,
// FSDirectory.GetDirectory/Open, RAMDirectory, LockObtainFailedException), over the 4.8 directories.
extern alias L48;
using System;
using System.IO;
using S48 = L48::Lucene.Net.Store;

namespace Lucene.Net.Store
{
	public abstract class Directory
	{
		internal S48.Directory Inner { get; private set; }

		internal Directory(S48.Directory inner) { Inner = inner; }

		/// <summary>Copies every index file of src into dest (the write lock left out), overwriting files of the same name.</summary>
		public static void Copy(Directory src, Directory dest, bool closeDirSrc)
		{
			foreach (string file in src.Inner.ListAll())
			{
				if (file == "write.lock") continue;
				src.Inner.Copy(dest.Inner, file, file, S48.IOContext.DEFAULT);
			}
			if (closeDirSrc) src.Close();
		}

		public void Close() { Inner.Dispose(); }

		/// <summary>As the 2.x port did for a file-system folder: deletes the file of that name in the folder (a full path
		/// names that file itself).</summary>
		public void ClearLock(string name)
		{
			S48.FSDirectory fs = Inner as S48.FSDirectory;
			if (fs == null)
			{
				Inner.ClearLock(name);
				return;
			}
			string file = Path.Combine(fs.Directory.FullName, name);
			if (File.Exists(file)) File.Delete(file);
		}
	}

	public class FSDirectory : Directory
	{
		private FSDirectory(S48.Directory inner) : base(inner) { }

		public static FSDirectory GetDirectory(string path) { return new FSDirectory(S48.FSDirectory.Open(path)); }

		public static FSDirectory Open(DirectoryInfo path) { return new FSDirectory(S48.FSDirectory.Open(path)); }
	}

	public class RAMDirectory : Directory
	{
		public RAMDirectory() : base(new S48.RAMDirectory()) { }
	}

	public class LockObtainFailedException : IOException
	{
		public LockObtainFailedException(string message, Exception inner) : base(message, inner) { }
	}
}
