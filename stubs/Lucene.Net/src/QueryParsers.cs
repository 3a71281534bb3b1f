// Stand-in for the Lucene.Net 2.x query parser (Lucene.Net.QueryParsers: QueryParser, ParseException), over the 4.8
// classic QueryParser. Text that analyzes to several tokens becomes a phrase query, as 2.x parsed it.
extern alias L48;
using System;
using Lucene.Net.Analysis;
using Lucene.Net.Search;
using QP48 = L48::Lucene.Net.QueryParsers.Classic;

namespace Lucene.Net.QueryParsers
{
	public class QueryParser
	{
		public sealed class Operator
		{
			public static readonly Operator AND = new Operator(QP48.Operator.AND), OR = new Operator(QP48.Operator.OR);
			internal readonly QP48.Operator Inner;
			private Operator(QP48.Operator inner) { Inner = inner; }
		}

		public static readonly Operator AND_OPERATOR = Operator.AND;

		private readonly QP48.QueryParser inner;

		public QueryParser(string field, Analyzer a)
		{
			inner = new QP48.QueryParser(L48::Lucene.Net.Util.LuceneVersion.LUCENE_48, field, a.Inner) { AutoGeneratePhraseQueries = true };
		}

		public void SetDefaultOperator(Operator op) { inner.DefaultOperator = op.Inner; }

		public Query Parse(string query)
		{
			try
			{
				return Query.Wrap(inner.Parse(query));
			}
			catch (QP48.ParseException e)
			{
				throw new ParseException(e.Message, e);
			}
		}
	}

	public class ParseException : Exception
	{
		public ParseException(string message, Exception inner) : base(message, inner) { }
	}
}
