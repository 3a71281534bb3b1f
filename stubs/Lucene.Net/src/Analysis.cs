// Stand-in for the Lucene.Net 2.x analysis API (Lucene.Net.Analysis: Analyzer, TokenStream, Token, SimpleAnalyzer,
// LowerCaseFilter; contrib CJKAnalyzer), plus ICUTokenizer for the MeCab stand-in of 006. An Analyzer subclass
// overrides TokenStream(field, reader) as in 2.x; Lucene.Net 4.8 calls it through a bridging tokenizer.
extern alias L48;
using System.IO;
using A48 = L48::Lucene.Net.Analysis;
using TA48 = L48::Lucene.Net.Analysis.TokenAttributes;
using V48 = L48::Lucene.Net.Util.LuceneVersion;

namespace Lucene.Net.Analysis
{
	public abstract class Analyzer
	{
		private A48.Analyzer inner;

		public abstract TokenStream TokenStream(string fieldName, TextReader reader);

		/// <summary>The 4.8 analyzer that writers and parsers use; it asks this analyzer for each field's tokens.</summary>
		internal A48.Analyzer Inner { get { return inner ?? (inner = new Bridge(this)); } }

		private sealed class Bridge : A48.Analyzer
		{
			private readonly Analyzer owner;
			public Bridge(Analyzer owner) { this.owner = owner; }
			protected override A48.TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
			{
				return new A48.TokenStreamComponents(new BridgeTokenizer(owner, fieldName, reader));
			}
		}

		/// <summary>A 4.8 tokenizer that reads the 2.x Tokens of the owner's TokenStream(field, reader).</summary>
		private sealed class BridgeTokenizer : A48.Tokenizer
		{
			private readonly Analyzer owner;
			private readonly string field;
			private TokenStream stream;
			private int lastEnd;
			private readonly TA48.ICharTermAttribute term;
			private readonly TA48.IOffsetAttribute offset;
			private readonly TA48.IPositionIncrementAttribute posIncr;
			private readonly TA48.ITypeAttribute type;

			public BridgeTokenizer(Analyzer owner, string field, TextReader reader) : base(reader)
			{
				this.owner = owner;
				this.field = field;
				term = AddAttribute<TA48.ICharTermAttribute>();
				offset = AddAttribute<TA48.IOffsetAttribute>();
				posIncr = AddAttribute<TA48.IPositionIncrementAttribute>();
				type = AddAttribute<TA48.ITypeAttribute>();
			}

			public override void Reset()
			{
				base.Reset();
				stream = owner.TokenStream(field, m_input);
				lastEnd = 0;
			}

			public override bool IncrementToken()
			{
				ClearAttributes();
				Token t = stream == null ? null : stream.Next();
				if (t == null) return false;
				term.SetEmpty().Append(t.TermText());
				offset.SetOffset(CorrectOffset(t.StartOffset()), CorrectOffset(t.EndOffset()));
				posIncr.PositionIncrement = t.GetPositionIncrement();
				type.Type = t.Type();
				lastEnd = t.EndOffset();
				return true;
			}

			public override void End()
			{
				base.End();
				int final = CorrectOffset(lastEnd);
				offset.SetOffset(final, final);
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && stream != null)
				{
					stream.Close();
					stream = null;
				}
				base.Dispose(disposing);
			}
		}
	}

	public abstract class TokenStream
	{
		/// <summary>The next token, or null at the end.</summary>
		public abstract Token Next();
		public virtual void Reset() { }
		public virtual void Close() { }
	}

	public class Token
	{
		private string termText;
		private readonly int startOffset, endOffset;
		private readonly string type;
		private int positionIncrement = 1;

		public Token(string text, int start, int end) : this(text, start, end, "word") { }
		public Token(string text, int start, int end, string typ)
		{
			termText = text;
			startOffset = start;
			endOffset = end;
			type = typ;
		}
		public string TermText() { return termText; }
		public void SetTermText(string text) { termText = text; }
		public int StartOffset() { return startOffset; }
		public int EndOffset() { return endOffset; }
		public string Type() { return type; }
		public int GetPositionIncrement() { return positionIncrement; }
		public void SetPositionIncrement(int increment) { positionIncrement = increment; }
	}

	/// <summary>2.x TokenStream over a fresh 4.8 token stream, which it closes at its end.</summary>
	internal sealed class Stream48 : TokenStream
	{
		private readonly A48.TokenStream ts;
		private readonly TA48.ICharTermAttribute term;
		private readonly TA48.IOffsetAttribute offset;
		private readonly TA48.IPositionIncrementAttribute posIncr;
		private readonly TA48.ITypeAttribute type;
		private bool started, done;

		public Stream48(A48.TokenStream ts)
		{
			this.ts = ts;
			term = ts.AddAttribute<TA48.ICharTermAttribute>();
			offset = ts.AddAttribute<TA48.IOffsetAttribute>();
			posIncr = ts.AddAttribute<TA48.IPositionIncrementAttribute>();
			type = ts.AddAttribute<TA48.ITypeAttribute>();
		}

		public override Token Next()
		{
			if (done) return null;
			if (!started)
			{
				ts.Reset();
				started = true;
			}
			if (!ts.IncrementToken())
			{
				// Streams from SimpleAnalyzer, CJKAnalyzer and ICUTokenizer dispose the 4.8
				// tokenizer, and with it their reader, as soon as the last token has been read; in
				// 2.x the stream and its reader stay open until Close.
				ts.End();
				Close();
				return null;
			}
			Token t = new Token(term.ToString(), offset.StartOffset, offset.EndOffset, type.Type);
			t.SetPositionIncrement(posIncr.PositionIncrement);
			return t;
		}

		public override void Close()
		{
			if (done) return;
			done = true;
			ts.Dispose();
		}
	}

	/// <summary>2.x SimpleAnalyzer: letters only, lower-cased.</summary>
	public class SimpleAnalyzer : Analyzer
	{
		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			return new Stream48(new L48::Lucene.Net.Analysis.Core.LowerCaseTokenizer(V48.LUCENE_48, reader));
		}
	}

	/// <summary>2.x LowerCaseFilter.</summary>
	public sealed class LowerCaseFilter : TokenStream
	{
		private readonly TokenStream input;
		public LowerCaseFilter(TokenStream input) { this.input = input; }
		public override Token Next()
		{
			Token t = input.Next();
			if (t != null) t.SetTermText(t.TermText().ToLowerInvariant());
			return t;
		}
		public override void Close() { input.Close(); }
	}
}

namespace Lucene.Net.Analysis.CJK
{
	/// <summary>The contrib CJKAnalyzer of 2.x: bigrams of CJK characters, as 4.8's CJKAnalyzer builds them.</summary>
	public class CJKAnalyzer : Analyzer
	{
		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			A48.TokenStream ts = new L48::Lucene.Net.Analysis.Standard.StandardTokenizer(V48.LUCENE_48, reader);
			ts = new L48::Lucene.Net.Analysis.Cjk.CJKWidthFilter(ts);
			ts = new L48::Lucene.Net.Analysis.Core.LowerCaseFilter(V48.LUCENE_48, ts);
			ts = new L48::Lucene.Net.Analysis.Cjk.CJKBigramFilter(ts);
			ts = new L48::Lucene.Net.Analysis.Core.StopFilter(V48.LUCENE_48, ts, L48::Lucene.Net.Analysis.Cjk.CJKAnalyzer.DefaultStopSet);
			return new Stream48(ts);
		}
	}
}

namespace Lucene.Net.Analysis.Icu
{
	/// <summary>Not in 2.x: word segmentation by Unicode rules and dictionaries (Japanese included), from Lucene.Net.ICU.</summary>
	public sealed class ICUTokenizer : TokenStream
	{
		private readonly Stream48 inner;
		public ICUTokenizer(TextReader reader) { inner = new Stream48(new L48::Lucene.Net.Analysis.Icu.Segmentation.ICUTokenizer(reader)); }
		public override Token Next() { return inner.Next(); }
		public override void Close() { inner.Close(); }
	}
}
