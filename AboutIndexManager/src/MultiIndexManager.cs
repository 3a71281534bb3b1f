namespace AboutIndexManager
{
	/// <summary>
	/// An index manager over several indexes; FileSystemSearcher.Close reads only its AutoClose.
	/// </summary>
	public class MultiIndexManager
	{
		public bool AutoClose { get; set; }
	}
}
