namespace AboutAnalyzer
{
	/// <summary>
	/// Letters only, lower-cased: the fallback analyzer, and the parser analyzer that only splits a query by field.
	/// The callers always pass null as the option.
	/// </summary>
	public class SimpleAnalyzer : Lucene.Net.Analysis.SimpleAnalyzer
	{
		public SimpleAnalyzer(string option)
		{
		}
	}
}
