namespace AboutAnalyzer
{
	/// <summary>
	/// Bigrams of CJK characters (filesystemindexmanager-settings.txt Analyzer Type "CJKAnalyzer").
	/// </summary>
	public class CJKAnalyzer : Lucene.Net.Analysis.CJK.CJKAnalyzer
	{
	}
}
