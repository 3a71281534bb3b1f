namespace AboutPlugin
{
	/// <summary>
	/// A reader that lists the terms of a field (008 QueryIndexPackage); FileSystemReader is one.
	/// </summary>
	public interface MultiFileReader : IAboutReader3
	{
	}
}
