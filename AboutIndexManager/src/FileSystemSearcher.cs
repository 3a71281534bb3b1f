/*
 * Opens Lucene indexes for an index manager and answers searches, hit counts and term-frequency
 * requests over them. The constructors build the query parser from the manager's analyzer and then
 * open either a single index directory, a MultiReader over every index found under subdirectories,
 * or a RAM directory. Query parses text with AND as the default operator, applies the MaxHitDocs
 * cap, and returns a FileSystemResponse that keeps a reference to this searcher for paging
 * (Search), building documents (Doc) and closing (Close). QueryCount and the frequency methods
 * read the same IndexSearcher and its reader. Most methods return null when no searcher could be
 * opened instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Reflection;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.QueryParsers;
using Lucene.Net.Util;

using AboutPlugin;
using AboutUtil;

namespace AboutIndexManager
{
	/// <summary>
	/// FileSystemSearcher の概要の説明です。
	/// </summary>
	public class FileSystemSearcher : IAboutSearcher, IAboutSearcherLucene, IAboutSearcher2
	{
		/// <summary>
		/// Every method tries indexSearcher first and falls back to multiSearcher only when
		/// indexSearcher is null.
		/// </summary>
		protected IndexSearcher indexSearcher;
		protected QueryParser queryParser;
		private int startIndex;
		protected int rowCount;
		private int count;
		protected MultiSearcher multiSearcher;
		private IAboutIndexManager indexManager;
		protected string defaultField;

		public virtual IAboutIndexManager IndexManager
		{
			get
			{
				return indexManager;
			}
			// Setting the manager also rebuilds the query parser, because the parser depends on
			// that manager's analyzer; defaultField must already be set.
			set
			{
				FileSystemIndexManager fileIndexer = value as FileSystemIndexManager;
				if (fileIndexer == null)
				{
					throw new Exception("FileSystemIndexManagerから呼び出されていません。");
				}
				this.queryParser = new QueryParser(this.defaultField, fileIndexer.CreateAnalyzer());
				// With AND as the default operator, "a b" matches only documents that contain both
				// terms.
				this.queryParser.SetDefaultOperator(QueryParser.Operator.AND);
				indexManager = value;
			}
		}

		/// <summary>
		/// Same work as the setter, except the field is assigned before the type check.
		/// </summary>
		private void SetIndexManager(IAboutIndexManager im)
		{
			indexManager = im;

			FileSystemIndexManager fileIndexer = im as FileSystemIndexManager;
			if (fileIndexer == null)
			{
				throw new Exception("FileSystemIndexManagerから呼び出されていません。");
			}
			this.queryParser = new QueryParser(this.defaultField, fileIndexer.CreateAnalyzer());
			this.queryParser.SetDefaultOperator(QueryParser.Operator.AND);
		}

		public FileSystemSearcher(IAboutIndexManager im, string path, string field, int rows, string name)
		{
			AboutUtil.LogWriter.Write(LogLevel.Debug, "FileSystemSearcher Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			InitFileSystemSearcher(im, path, field, rows, name);
			AboutUtil.LogWriter.Write(LogLevel.Debug, "FileSystemSearcher End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
		}

		public FileSystemSearcher(IAboutIndexManager im, string path, string field, int rows)
		{
			AboutUtil.LogWriter.Write(LogLevel.Debug, "FileSystemSearcher Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			InitFileSystemSearcher(im, path, field, rows, null);
			AboutUtil.LogWriter.Write(LogLevel.Debug, "FileSystemSearcher End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
		}

		~FileSystemSearcher()
		{
		}

		/// <summary>
		/// Opens the index or indexes under path; name is passed through to
		/// GetDirectoryListRecursivly to choose subdirectories.
		/// </summary>
		protected void InitFileSystemSearcher(IAboutIndexManager im, string path, string field, int rows, string name)
		{
			this.defaultField = field;
			this.startIndex = 0;
			this.rowCount = rows;
			this.count = 0;
			// defaultField is set above first because the new QueryParser reads it.
			SetIndexManager(im);
			try
			{
				FileSystemIndexManager fileIndexer = im as FileSystemIndexManager;
				// A nonzero TermInfosIndexDivisor sends the open through IndexReader.Open so the
				// divisor is applied; zero uses the plain IndexSearcher(path) route below.
				if (fileIndexer != null && fileIndexer.Settings != null && fileIndexer.Settings.TermInfosIndexDivisor != 0)
				{
					int divisor = fileIndexer.Settings.TermInfosIndexDivisor;
					// Negative divisors fall back to 1; for example -3 becomes 1 and 4 stays 4.
					divisor = divisor < 0 ? 1 : divisor;
					if (System.IO.Directory.Exists(path))
					{
						List<string> directories = new List<string>();
						// If path has subdirectories, it is treated as a parent of separate
						// indexes and searched through one MultiReader.
						if (System.IO.Directory.GetDirectories(path).Length != 0)
						{
							FileSystemIndexManager.GetDirectoryListRecursivly(name, path, ref directories);
							List<IndexReader> readers = new List<IndexReader>();
							foreach (string directory in directories)
							{
								// Only directories that contain a segments.gen file are opened
								// here.
								if (System.IO.Directory.Exists(directory) && File.Exists(Path.Combine(directory, "segments.gen")))
								{
									try
									{
										IndexReader reader = IndexReader.Open(FSDirectory.Open(new DirectoryInfo(directory)), null, false, divisor);
										readers.Add(reader);
									}
									catch (Exception ex)
									{
										AboutUtil.LogWriter.WriteException("FileSystemSearcher", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
									}
								}
							}
							MultiReader multiReader = new MultiReader(readers.ToArray());
							this.indexSearcher = new IndexSearcher(multiReader);
						}
						else
						{
							// With no subdirectories, path itself is opened as one index.
							IndexReader reader = IndexReader.Open(FSDirectory.Open(new DirectoryInfo(path)), null, false, divisor);
							this.indexSearcher = new IndexSearcher(reader);
						}
					}
					else
					{
						// A missing path leaves no searcher; Query then returns null and most
						// other methods return null.
						this.indexSearcher = null;
					}
				}
				else if (System.IO.Directory.Exists(path))
				{
					List<string> directories = new List<string>();
					if (System.IO.Directory.GetDirectories(path).Length != 0)
					{
						FileSystemIndexManager.GetDirectoryListRecursivly(name, path, ref directories);
						IndexReader[] readers = new IndexReader[directories.Count];
						int readerCount = 0;
						for (int counter = 0; counter < directories.Count; counter++)
						{
							try
							{
								IndexSearcher searcher = new IndexSearcher(directories[counter]);
								if (searcher != null)
								{
									readers[readerCount] = searcher.GetIndexReader();
									readerCount++;
								}
							}
							catch (Exception ex)
							{
								AboutUtil.LogWriter.WriteException("FileSystemSearcher", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
							}
						}
						// The array is sized for every directory and trimmed to the readers
						// actually opened; for example, 5 directories with 2 failures leave 3
						// readers.
						Array.Resize<IndexReader>(ref readers, readerCount);
						MultiReader multiReader = new MultiReader(readers);
						this.indexSearcher = new IndexSearcher(multiReader);
					}
					else
					{
						this.indexSearcher = new IndexSearcher(path);
					}
				}
				else
				{
					this.indexSearcher = null;
				}
			}
			catch (Exception ex)
			{
				AboutUtil.LogWriter.WriteException("InitFileSystemSearcher", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			}
		}

		/// <summary>
		/// Constructor for an in-memory index: the manager is cast to RAMIndexManager and its
		/// Directory opened; any failure is swallowed and leaves indexSearcher null.
		/// </summary>
		public FileSystemSearcher(IAboutIndexManager im, string field, int rows)
		{
			AboutUtil.LogWriter.Write(LogLevel.Debug, "FileSystemSearcher Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			try
			{
				this.defaultField = field;
				this.startIndex = 0;
				this.rowCount = rows;
				this.count = 0;
				SetIndexManager(im);
				RAMIndexManager ramIndexer = im as RAMIndexManager;
				this.indexSearcher = new IndexSearcher(((AboutIndexManager.FileSystemIndexManager)ramIndexer).Directory);
			}
			catch (Exception)
			{
			}
			AboutUtil.LogWriter.Write(LogLevel.Debug, "FileSystemSearcher End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
		}

		/// <summary>
		/// Runs a parsed query and wraps the result; Settings.UseHits selects the Hits path,
		/// otherwise (or with no settings) the TopDocs path is used.
		/// </summary>
		public virtual IAboutResponse Query(string text, string sortText, bool reverse)
		{
			AboutUtil.LogWriter.Write(LogLevel.Debug, "Query Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			IAboutResponse response = null;
			try
			{
				Query query = this.queryParser.Parse(text);
				FileSystemIndexManager fileIndexer = this.indexManager as FileSystemIndexManager;
				if (fileIndexer == null || fileIndexer.Settings == null || !fileIndexer.Settings.UseHits)
				{
					TopDocs topDocs = null;
					Sort sort = null;
					if (this.indexSearcher != null || this.multiSearcher != null)
					{
						if (string.IsNullOrEmpty(sortText))
						{
							// Only the first rowCount hits are fetched; FileSystemResponse
							// searches again through Search when a later page is requested.
							topDocs = this.indexSearcher != null ? this.indexSearcher.Search(query, null, this.rowCount) : this.multiSearcher.Search(query, null, this.rowCount);
							this.count++;
						}
						else
						{
							// The sort uses the single field sortText, in reverse order if reverse
							// is true.
							sort = new Sort(new SortField(sortText, reverse));
							topDocs = this.indexSearcher != null ? this.indexSearcher.Search(query, null, this.rowCount, sort) : this.multiSearcher.Search(query, null, this.rowCount, sort);
						}
					}
					// If neither searcher exists, topDocs is still null here, and reading
					// totalHits throws into the catch below, which gives a null response.
					if (fileIndexer != null && fileIndexer.Settings != null && fileIndexer.Settings.MaxHitDocs != 0)
					{
						int totalHits = topDocs.totalHits;
						int maxHitDocs = fileIndexer.Settings.MaxHitDocs;
						// Example: MaxHitDocs 1000 with 1500 hits throws, and the message shows
						// 1001, 1000 and 1500.
						if (totalHits > maxHitDocs)
						{
							throw new Exception(string.Format("検索結果が{0:N0}件以上のため検索できません。\r\n検索条件を絞り込んで{1:N0}件以下にしてください。\r\n該当件数：{2:N0}件", maxHitDocs + 1, maxHitDocs, totalHits));
						}
					}
					// The query time is always reported as 0, and startIndex is 0 unless changed
					// elsewhere.
					response = new FileSystemResponse(this.startIndex, this.rowCount, topDocs, 0, query, this, sort);
				}
				else
				{
					Hits hits = null;
					if (string.IsNullOrEmpty(sortText))
					{
						// Hits reaches every match, so this response can page anywhere without
						// searching again.
						hits = this.indexSearcher != null ? this.indexSearcher.Search(query) : this.multiSearcher.Search(query);
						this.count++;
					}
					else
					{
						Sort sort = new Sort(new SortField(sortText, reverse));
						hits = this.indexSearcher != null ? this.indexSearcher.Search(query, sort) : this.multiSearcher.Search(query, sort);
					}
					if (fileIndexer != null && fileIndexer.Settings != null && fileIndexer.Settings.MaxHitDocs != 0)
					{
						int totalHits = hits.Length();
						int maxHitDocs = fileIndexer.Settings.MaxHitDocs;
						if (totalHits > fileIndexer.Settings.MaxHitDocs)
						{
							throw new Exception(string.Format("検索結果が{0:N0}件以上のため検索できません。\r\n検索条件を絞り込んで{1:N0}件以下にしてください。\r\n該当件数：{2:N0}件", maxHitDocs + 1, maxHitDocs, totalHits));
						}
					}
					response = new FileSystemResponse(this.startIndex, this.rowCount, ref hits, 0, query.ToString(), this);
				}
				AboutUtil.LogWriter.Write(LogLevel.Debug, "Query End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			}
			catch (Exception ex)
			{
				AboutUtil.LogWriter.WriteException("Query Error", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			}
			return response;
		}

		/// <summary>
		/// Here start is the number of top hits to fetch, counted from the first, not an offset; a
		/// null sort means relevance order.
		/// </summary>
		public virtual TopDocs Search(Query query, Filter filter, int start, Sort sort)
		{
			if (this.indexSearcher != null)
			{
				if (sort == null)
				{
					return this.indexSearcher.Search(query, filter, start);
				}
				return this.indexSearcher.Search(query, filter, start, sort);
			}
			if (this.multiSearcher != null)
			{
				if (sort == null)
				{
					return this.multiSearcher.Search(query, filter, start);
				}
				else
				{
					return this.multiSearcher.Search(query, filter, start, sort);
				}
			}
			// With no searcher open, callers such as FileSystemResponse get null TopDocs.
			return null;
		}

		public virtual TopDocs Search(Query query, Filter filter, int start)
		{
			return Search(query, filter, start, null);
		}

		public virtual Document Doc(int number)
		{
			if (this.indexSearcher != null)
			{
				return this.indexSearcher.Doc(number);
			}
			if (this.multiSearcher != null)
			{
				return this.multiSearcher.Doc(number);
			}
			return null;
		}

		/// <summary>
		/// If the manager's AutoClose is false, nothing is closed, so a shared searcher outlives
		/// each response.
		/// </summary>
		public virtual void Close()
		{
			if (this.indexManager is FileSystemIndexManager && !(this.indexManager as FileSystemIndexManager).AutoClose)
			{
				return;
			}
			if (this.indexManager is MultiIndexManager && !(this.indexManager as MultiIndexManager).AutoClose)
			{
				return;
			}
			if (this.indexSearcher != null)
			{
				// The reader is taken before the searcher closes and then closed as well, so
				// readers opened in InitFileSystemSearcher are released.
				IndexReader reader = this.indexSearcher.GetIndexReader();
				this.indexSearcher.Close();
				if (reader != null)
				{
					reader.Close();
				}
				return;
			}
			if (this.multiSearcher != null)
			{
				this.multiSearcher.Close();
			}
		}

		/// <summary>
		/// Builds a table with one record per range in info.Ranges and one count per query in
		/// info.Queries; for example, 2 ranges and 3 queries give 2 records of 3 counts each.
		/// </summary>
		public virtual QueryCountTable QueryCount(string text, QueryCounter info)
		{
			AboutUtil.LogWriter.Write(LogLevel.Debug, "QueryCount Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			QueryCountTable table = new QueryCountTable();
			table.Records = new List<QueryCountRecord>();
			if (this.indexSearcher == null)
			{
				AboutUtil.LogWriter.Write(LogLevel.Debug, "IndexSearcherが見つかりません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
				return null;
			}
			// An empty text counts every document through the match-all query "*:*".
			Query baseQuery = this.queryParser.Parse(string.IsNullOrEmpty(text) ? "*:*" : text);
			foreach (CounterRage range in info.Ranges)
			{
				// The range includes both ends and is applied both as a required clause and as a
				// filter.
				Query rangeQuery = new RangeQuery(new Term(info.Name, range.Start), new Term(info.Name, range.End), true);
				Filter rangeFilter = new QueryFilter(rangeQuery);
				for (int counter = 0; counter < info.Queries.Count; counter++)
				{
					QueryCountRecord record = null;
					// The first query of each range starts a new record, and later queries add
					// columns to it; with no queries, no record is added for that range.
					if (counter == 0)
					{
						record = new QueryCountRecord();
						record.Columns = new List<int>();
						table.Records.Add(record);
					}
					else
					{
						record = table.Records[table.Records.Count - 1];
					}
					BooleanQuery booleanQuery = new BooleanQuery();
					booleanQuery.Add(baseQuery, BooleanClause.Occur.MUST);
					booleanQuery.Add(rangeQuery, BooleanClause.Occur.MUST);
					Query columnQuery = this.queryParser.Parse(info.Queries[counter].Query);
					booleanQuery.Add(columnQuery, BooleanClause.Occur.MUST);
					CountHitCollector collector = new CountHitCollector();
					// The collector counts every matching document, not just the top hits.
					this.indexSearcher.Search(booleanQuery, rangeFilter, collector);
					record.Columns.Add(collector.GetCounter());
				}
			}
			AboutUtil.LogWriter.Write(LogLevel.Debug, "QueryCount End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			return table;
		}

		/// <summary>
		/// Returns word counts for option.Field: with no query, document frequencies of every term
		/// in the field; with a query, term-vector frequencies summed over the matching documents.
		/// </summary>
		public virtual System.Collections.Generic.List<FrequencyData> GetFrequencyData(FrequencyDataOption option)
		{
			AboutUtil.LogWriter.Write(LogLevel.Debug, "GetFrequencyData Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			string field = option.Field;
			System.Collections.Generic.List<FrequencyData> frequencyDatas = new System.Collections.Generic.List<FrequencyData>();

			if (this.indexSearcher == null)
			{
				AboutUtil.LogWriter.Write(LogLevel.Debug, "IndexSearcherが見つかりません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
				return null;
			}
			IndexReader indexReader = this.indexSearcher.GetIndexReader();
			if (indexReader == null)
			{
				AboutUtil.LogWriter.Write(LogLevel.Debug, "IndexReaderが作成できません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
				return null;
			}
			if (string.IsNullOrEmpty(option.QueryText))
			{
				// Seeking to the field with empty text starts at its first term, and the loop
				// stops at the first term of a different field.
				TermEnum termEnum = indexReader.Terms(new Term(field, string.Empty));
				for (Term term = null; termEnum.Term() != null && termEnum.Term().Field().Equals(field); term = termEnum.Term(), termEnum.Next())
				{
					string text = termEnum.Term().Text();
					FrequencyData data = new FrequencyData()
					{
						Count = termEnum.DocFreq(),
						Word = termEnum.Term().Text()
					};

					// Find is a linear scan, so a repeated word adds to the existing entry instead
					// of adding a second one.
					FrequencyData item = frequencyDatas.Find((s) => s.Word == data.Word);
					if (item == null)
					{
						frequencyDatas.Add(data);
					}
					else
					{
						item.Count += data.Count;
					}
				}
			}
			else
			{
				Query query = queryParser.Parse(option.QueryText);
				// Each hit is read through Hits, and documents without a stored term vector for
				// the field add nothing.
				Hits hits = this.indexSearcher.Search(query);
				System.Collections.Generic.List<int> documentNumberList = new System.Collections.Generic.List<int>();
				if (hits != null && hits.Length() > 0)
				{
					for (int hitCounter = 0; hitCounter < hits.Length(); hitCounter++)
					{
						// Listing document ids ensures each matching document is counted only
						// once.
						if (!documentNumberList.Contains(hits.Id(hitCounter)))
						{
							documentNumberList.Add(hits.Id(hitCounter));
							TermFreqVector termFreqVector = indexReader.GetTermFreqVector(hits.Id(hitCounter), field);
							if (termFreqVector != null)
							{
								string[] terms = termFreqVector.GetTerms();
								int[] termFrequencies = termFreqVector.GetTermFrequencies();
								for (int counter = 0; counter < terms.Length; counter++)
								{
									FrequencyData data = new FrequencyData()
									{
										Count = termFrequencies[counter],
										Word = terms[counter]
									};

									FrequencyData item = frequencyDatas.Find((s) => s.Word == data.Word);
									if (item == null)
									{
										frequencyDatas.Add(data);
									}
									else
									{
										item.Count += data.Count;
									}
								}
							}
						}
					}
				}
			}
			AboutUtil.LogWriter.Write(LogLevel.Debug, "GetFrequencyData End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

			return frequencyDatas;
		}

		/// <summary>
		/// ドキュメントに含まれる語と頻度を取得する。
		/// </summary>
		/// <param name="documentNumber"></param>
		/// <param name="field"></param>
		/// <returns></returns>
		public virtual System.Collections.Generic.List<FrequencyData> GetFrequencyDataByDocument(int documentNumber, string field)
		{
			// Returns the words in one document's term vector with their counts, plus a word class
			// read from payloads; null if there is no searcher or no vector.
			System.Collections.Generic.List<FrequencyData> frequencyDatas = new System.Collections.Generic.List<FrequencyData>();
			if (this.indexSearcher == null)
			{
				AboutUtil.LogWriter.Write(LogLevel.Debug, "IndexSearcherが見つかりません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
				return null;
			}
			IndexReader indexReader = this.indexSearcher.GetIndexReader();
			TermFreqVector termFreqVector = indexReader.GetTermFreqVector(documentNumber, field);
			if (termFreqVector == null)
			{
				return null;
			}
			string[] terms = termFreqVector.GetTerms();
			int[] termFrequencies = termFreqVector.GetTermFrequencies();
			for (int counter = 0; counter < terms.Length; counter++)
			{
				FrequencyData data = new FrequencyData()
				{
					Count = termFrequencies[counter],
					Word = terms[counter],
					WordClass = string.Empty
				};

				// The word class comes from the payload at the first position of the first
				// document listed for this term anywhere in the index.
				TermPositions termDocs = indexReader.TermPositions(new Term(field, data.Word));
				termDocs.Next();
				termDocs.NextPosition();
				if(termDocs.IsPayloadAvailable())
				{
					int payloadLength = termDocs.GetPayloadLength();
					if (payloadLength > 0)
					{
						byte[] payload = new byte[payloadLength];
						termDocs.GetPayload(payload, 0);
						// The word class is the payload text before the first '-'; for example
						// "A-B" gives "A".
						var splitted = System.Text.Encoding.UTF8.GetString(payload).Split('-');
						if (splitted.Length > 0)
						{
							data.WordClass = splitted[0];
						}
					}
				}
				termDocs.Close();
				frequencyDatas.Add(data);
			}
			// Entries with the same word are merged: counts are added and the greatest WordClass
			// string is kept.
			return frequencyDatas.GroupBy(n => n.Word).Select(g => new FrequencyData()
			{
				Word = g.Key,
				Count = g.Sum(p => p.Count),
				WordClass = g.Max(s => s.WordClass)
			}).ToList();
		}

		// 指定の単語で検索したトークン付き文書したときの文書番号リストを返す
		public System.Collections.Generic.List<int> GetDocNumberListByTerm(string term, string field)
		{
			AboutUtil.LogWriter.Write(LogLevel.Debug, "GetDocNumberListByTerm Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			System.Collections.Generic.List<int> docNumbers = new System.Collections.Generic.List<int>();

			// 検索語を指定
			TermDocs termDocs = indexSearcher.GetIndexReader().TermDocs(new Term(field, term));

			// 文書番号が見つからなくなるまで繰り返す
			while(termDocs.Next() == true)
			{
				// Document numbers are added in the order TermDocs returns them, which is
				// ascending.
				docNumbers.Add(termDocs.Doc());
			}
			AboutUtil.LogWriter.Write(LogLevel.Debug, "GetDocNumberListByTerm End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
			return docNumbers;
		}
	}
}
