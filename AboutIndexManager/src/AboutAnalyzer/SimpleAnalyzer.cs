using System.IO;
using System.Text;
using Lucene.Net.Analysis;

namespace AboutAnalyzer
{
	/// <summary>
	/// Runs of letters or digits, lower-cased: the fallback analyzer, and the parser analyzer that only splits a query by
	/// field (the keys that join a log to its masters are numbers). The callers always pass null as the option.
	/// </summary>
	public class SimpleAnalyzer : Lucene.Net.Analysis.SimpleAnalyzer
	{
		public SimpleAnalyzer(string option)
		{
		}

		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			return new LetterOrDigitTokenizer(reader);
		}

		private sealed class LetterOrDigitTokenizer : TokenStream
		{
			private readonly TextReader reader;
			private int offset;

			public LetterOrDigitTokenizer(TextReader reader)
			{
				this.reader = reader;
			}

			public override Token Next()
			{
				StringBuilder text = new StringBuilder();
				int start = offset, c;
				while ((c = reader.Read()) != -1)
				{
					offset++;
					if (char.IsLetterOrDigit((char)c))
					{
						if (text.Length == 0) start = offset - 1;
						text.Append(char.ToLowerInvariant((char)c));
					}
					else if (text.Length > 0)
					{
						break;
					}
				}
				return text.Length == 0 ? null : new Token(text.ToString(), start, start + text.Length);
			}
		}
	}
}
