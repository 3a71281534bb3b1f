// Stand-in for the MeCab analyzer (Japanese morphological analysis through native MeCab and its dictionary, which can't
// be had here): it segments Japanese words with Lucene.Net.ICU's ICUTokenizer (4.8.0-beta00017, through the Lucene 2.x
// stand-in) and lower-cases them. The MeCab option is kept but not used, and no part-of-speech payload is written.
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Icu;

namespace AboutAnalyzer
{
	/// <summary>
	/// The default analyzer of FileSystemIndexManager (writers and query parsers).
	/// </summary>
	public class MeCabAnalyzer : Analyzer
	{
		protected string option;

		public MeCabAnalyzer(string option)
		{
			this.option = option;
		}

		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			return new LowerCaseFilter(new ICUTokenizer(reader));
		}
	}
}
