namespace AboutIndexManager
{
	/// <summary>
	/// A FileSystemIndexManager whose index lives in memory.
	/// </summary>
	public class RAMIndexManager : FileSystemIndexManager
	{
		private readonly Lucene.Net.Store.RAMDirectory m_directory = new Lucene.Net.Store.RAMDirectory();

		public override Lucene.Net.Store.Directory Directory
		{
			get { return m_directory; }
		}
	}
}
