// Stand-in for the Lucene.Net 2.x search API (Lucene.Net.Search: Searcher, IndexSearcher, MultiSearcher, Hits, TopDocs,
// ScoreDoc, Query and the query classes the code builds or tests for, BooleanClause.Occur, Filter, QueryFilter, Sort,
// SortField, HitCollector), over the 4.8 searcher. A parsed 4.8 query comes back as the 2.x class of the same name.
// Hits loads its hits a batch at a time as they are asked for, as 2.x did.
extern alias L48;
using System;
using System.Linq;
using S48 = L48::Lucene.Net.Search;
using I48 = L48::Lucene.Net.Index;
using Lucene.Net.Index;

namespace Lucene.Net.Search
{
	public abstract class Query
	{
		internal readonly S48.Query Inner;

		internal Query(S48.Query inner) { Inner = inner; }

		public override string ToString() { return Inner.ToString(); }

		internal static Query Wrap(S48.Query q)
		{
			if (q is S48.BooleanQuery) return new BooleanQuery((S48.BooleanQuery)q);
			if (q is S48.TermQuery) return new TermQuery((S48.TermQuery)q);
			if (q is S48.TermRangeQuery) return new TermRangeQuery((S48.TermRangeQuery)q);
			if (q is S48.MatchAllDocsQuery) return new MatchAllDocsQuery();
			return new OtherQuery(q);
		}

		private sealed class OtherQuery : Query
		{
			public OtherQuery(S48.Query q) : base(q) { }
		}
	}

	public class BooleanClause
	{
		public sealed class Occur
		{
			public static readonly Occur MUST = new Occur(S48.Occur.MUST), MUST_NOT = new Occur(S48.Occur.MUST_NOT), SHOULD = new Occur(S48.Occur.SHOULD);
			internal readonly S48.Occur Inner;
			private Occur(S48.Occur inner) { Inner = inner; }
			internal static Occur Of(S48.Occur o) { return o == S48.Occur.MUST ? MUST : o == S48.Occur.MUST_NOT ? MUST_NOT : SHOULD; }
		}

		private readonly Query query;
		private readonly Occur occur;

		public BooleanClause(Query query, Occur occur)
		{
			this.query = query;
			this.occur = occur;
		}

		public Query GetQuery() { return query; }
		public Occur GetOccur() { return occur; }
	}

	public class BooleanQuery : Query
	{
		public BooleanQuery() : base(new S48.BooleanQuery()) { }
		internal BooleanQuery(S48.BooleanQuery q) : base(q) { }

		public void Add(Query query, BooleanClause.Occur occur) { ((S48.BooleanQuery)Inner).Add(query.Inner, occur.Inner); }

		public BooleanClause[] GetClauses()
		{
			return ((S48.BooleanQuery)Inner).GetClauses().Select(c => new BooleanClause(Wrap(c.Query), BooleanClause.Occur.Of(c.Occur))).ToArray();
		}
	}

	public class TermQuery : Query
	{
		/// <summary>
		/// Built only by wrapping a parsed 4.8 query; unlike 2.x, this stub has no public
		/// TermQuery(Term) constructor.
		/// </summary>
		internal TermQuery(S48.TermQuery q) : base(q) { }

		public Term GetTerm()
		{
			I48.Term t = ((S48.TermQuery)Inner).Term;
			return new Term(t.Field, t.Text);
		}
	}

	public class TermRangeQuery : Query
	{
		internal TermRangeQuery(S48.TermRangeQuery q) : base(q) { }

		private S48.TermRangeQuery Range { get { return (S48.TermRangeQuery)Inner; } }
		public string GetField() { return Range.Field; }
		public string GetLowerTerm() { return Range.LowerTerm == null ? null : Range.LowerTerm.Utf8ToString(); }
		public string GetUpperTerm() { return Range.UpperTerm == null ? null : Range.UpperTerm.Utf8ToString(); }
		public bool IncludesLower() { return Range.IncludesLower; }
		public bool IncludesUpper() { return Range.IncludesUpper; }
	}

	/// <summary>2.x RangeQuery: the terms between two terms of one field (either end may be null: open).</summary>
	public class RangeQuery : Query
	{
		/// <summary>
		/// 2.x throws ArgumentException when both terms are null or their fields differ; this stub
		/// takes the field from the lower term (or the upper one if the lower is null), ignores a
		/// different field on the upper term, and fails with a NullReferenceException when both are
		/// null.
		/// </summary>
		public RangeQuery(Term lowerTerm, Term upperTerm, bool inclusive)
			: base(S48.TermRangeQuery.NewStringRange((lowerTerm ?? upperTerm).Field(), lowerTerm == null ? null : lowerTerm.Text(),
				upperTerm == null ? null : upperTerm.Text(), inclusive, inclusive)) { }
	}

	public class MatchAllDocsQuery : Query
	{
		public MatchAllDocsQuery() : base(new S48.MatchAllDocsQuery()) { }
	}

	public abstract class Filter
	{
		internal readonly S48.Filter Inner;
		internal Filter(S48.Filter inner) { Inner = inner; }
	}

	public class QueryFilter : Filter
	{
		public QueryFilter(Query query) : base(new S48.QueryWrapperFilter(query.Inner)) { }
	}

	public class Sort
	{
		internal readonly S48.Sort Inner;
		public Sort(SortField field) { Inner = new S48.Sort(field.Inner); }
	}

	/// <summary>2.x SortField(field, reverse): sorts by the field's term as a string.</summary>
	public class SortField
	{
		internal readonly S48.SortField Inner;
		/// <summary>
		/// 2.x's SortField(field, reverse) uses the AUTO type, which guesses integer, float or
		/// string from the field's terms; this stub always sorts as strings, so numbers order as
		/// text, "10" before "9".
		/// </summary>
		public SortField(string field, bool reverse) { Inner = new S48.SortField(field, S48.SortFieldType.STRING, reverse); }
	}

	public class ScoreDoc
	{
		public int doc;
		public float score;
	}

	public class TopDocs
	{
		public int totalHits;
		public ScoreDoc[] scoreDocs;

		internal static T Of<T>(S48.TopDocs top) where T : TopDocs, new()
		{
			return new T
			{
				totalHits = top.TotalHits,
				scoreDocs = top.ScoreDocs.Select(d => new ScoreDoc { doc = d.Doc, score = d.Score }).ToArray(),
			};
		}
	}

	public class TopFieldDocs : TopDocs { }

	public abstract class HitCollector
	{
		public abstract void Collect(int doc, float score);
	}

	/// <summary>2.x Hits: every hit of a query, fetched in growing batches as Doc, Id or Score reach past them.</summary>
	public sealed class Hits
	{
		private readonly Searcher searcher;
		private readonly S48.Query query;
		private readonly S48.Sort sort;
		private S48.TopDocs top;

		internal Hits(Searcher searcher, Query query, Sort sort)
		{
			this.searcher = searcher;
			this.query = query.Inner;
			this.sort = sort == null ? null : sort.Inner;
			Fetch(50);
		}

		private void Fetch(int n)
		{
			top = sort == null ? searcher.Inner.Search(query, null, n) : searcher.Inner.Search(query, null, n, sort, true, false);
		}

		private S48.ScoreDoc Hit(int n)
		{
			if (n >= top.ScoreDocs.Length && top.ScoreDocs.Length < top.TotalHits) Fetch(Math.Max(n + 1, top.ScoreDocs.Length * 2));
			return top.ScoreDocs[n];
		}

		public int Length() { return top.TotalHits; }
		/// <summary>
		/// Each call loads the stored document again, whereas 2.x Hits kept recently fetched
		/// documents in a cache.
		/// </summary>
		public Lucene.Net.Documents.Document Doc(int n) { return searcher.Doc(Hit(n).Doc); }
		public int Id(int n) { return Hit(n).Doc; }
		public float Score(int n) { return Hit(n).Score; }
	}

	public abstract class Searcher
	{
		internal S48.IndexSearcher Inner;

		public Hits Search(Query query) { return new Hits(this, query, null); }
		public Hits Search(Query query, Sort sort) { return new Hits(this, query, sort); }

		public TopDocs Search(Query query, Filter filter, int n)
		{
			return TopDocs.Of<TopDocs>(Inner.Search(query.Inner, filter == null ? null : filter.Inner, n));
		}

		public TopFieldDocs Search(Query query, Filter filter, int n, Sort sort)
		{
			S48.Filter f = filter == null ? null : filter.Inner;
			return TopDocs.Of<TopFieldDocs>(sort == null ? Inner.Search(query.Inner, f, n) : Inner.Search(query.Inner, f, n, sort.Inner));
		}

		public void Search(Query query, Filter filter, HitCollector results)
		{
			Inner.Search(query.Inner, filter == null ? null : filter.Inner, new CollectorBridge(results));
		}

		public Lucene.Net.Documents.Document Doc(int n) { return new Lucene.Net.Documents.Document(Inner.Doc(n)); }

		public abstract void Close();

		private sealed class CollectorBridge : S48.ICollector
		{
			private readonly HitCollector results;
			private S48.Scorer scorer;
			private int docBase;

			public CollectorBridge(HitCollector results) { this.results = results; }
			public void SetScorer(S48.Scorer scorer) { this.scorer = scorer; }
			public void Collect(int doc) { results.Collect(docBase + doc, scorer.GetScore()); }
			public void SetNextReader(I48.AtomicReaderContext context) { docBase = context.DocBase; }
			public bool AcceptsDocsOutOfOrder { get { return false; } }
		}
	}

	public class IndexSearcher : Searcher
	{
		private readonly IndexReader reader;
		private readonly bool closeReader;

		/// <summary>Opens the index in that folder; Close closes it.</summary>
		public IndexSearcher(string path) : this(OpenPath(path), true) { }

		public IndexSearcher(Lucene.Net.Store.Directory directory)
			: this(new DirectoryIndexReader(I48.DirectoryReader.Open(directory.Inner), directory, false), true) { }

		public IndexSearcher(IndexReader r) : this(r, false) { }

		private IndexSearcher(IndexReader r, bool closeReader)
		{
			reader = r;
			this.closeReader = closeReader;
			Inner = new S48.IndexSearcher(r.Inner);
		}

		private static IndexReader OpenPath(string path)
		{
			Lucene.Net.Store.FSDirectory dir = Lucene.Net.Store.FSDirectory.GetDirectory(path);
			try
			{
				return new DirectoryIndexReader(I48.DirectoryReader.Open(dir.Inner), dir, true);
			}
			catch
			{
				dir.Close();
				throw;
			}
		}

		public IndexReader GetIndexReader() { return reader; }

		public override void Close()
		{
			if (closeReader) reader.Close();
		}
	}

	/// <summary>2.x MultiSearcher: searches its searchers as one index; Close closes them.</summary>
	public class MultiSearcher : Searcher
	{
		private readonly Searcher[] searchables;

		public MultiSearcher(Searcher[] searchables)
		{
			this.searchables = searchables;
			Inner = new S48.IndexSearcher(new I48.MultiReader(searchables.Select(s => s.Inner.IndexReader).ToArray(), false));
		}

		public override void Close()
		{
			Inner.IndexReader.Dispose();
			foreach (Searcher s in searchables) s.Close();
		}
	}
}
