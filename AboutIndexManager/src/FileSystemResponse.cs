/*
 * Wraps one search result so callers can page through it, in one of two modes picked by the
 * constructor: a Lucene Hits object, or TopDocs plus the query and sort needed to run the search
 * again. Documents turns the current page (startIndex up to rowCount rows) into documents made by
 * the searcher's index manager. In TopDocs mode, setting StartIndex searches again so that enough
 * top hits exist for the new page, and the next Documents read rebuilds the cached list. The
 * finalizer closes the searcher the response shares with FileSystemSearcher.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using AboutPlugin;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Index;

namespace AboutIndexManager
{
	/// <summary>
	/// FileSystemResponse の概要の説明です。
	/// </summary>
	public class FileSystemResponse : IAboutResponse
	{
		protected int numFound;
		protected int startIndex;
		protected int status;
		protected int qTime;
		/// <summary>
		/// Set only by the Hits constructor; when non-null, Documents and StartIndex take the Hits
		/// path.
		/// </summary>
		private Hits queryHits;
		private int rowCount;
		private bool positionOffsets;
		private IAboutSearcher2 indexSearcher;
		protected string queryString;
		private List<IAboutDocument> documents;
		private Sort querySort;
		private Query query;
		/// <summary>
		/// Source for the next page in TopDocs mode; Documents clears it after use and the
		/// StartIndex setter fills it again.
		/// </summary>
		private TopDocs topdocs;

		public FileSystemResponse(int index, int rows, TopDocs top, int time, Query q, IAboutSearcher2 searcher, Sort sort)
		{
			status = 0;
			startIndex = index;
			qTime = time;
			this.query = q;
			rowCount = rows;
			positionOffsets = false;
			queryString = query.ToString();
			// totalHits counts every match, not just the rows fetched, so NumFound can be larger
			// than scoreDocs.Length.
			numFound = top == null ? 0 : top.totalHits;
			topdocs = top;
			querySort = sort;
			indexSearcher = searcher;
		}

		public FileSystemResponse(int index, int rows, ref Hits hits, int time, string query, IAboutSearcher2 searcher)
		{
			status = 0;
			startIndex = index;
			qTime = time;
			rowCount = rows;
			positionOffsets = false;
			queryString = query;
			numFound = (hits == null ? 0 : hits.Length());
			queryHits = hits;
			indexSearcher = searcher;
		}

		/// <summary>
		/// Close returns early unless the index manager allows auto-close, so this may leave the
		/// searcher open.
		/// </summary>
		~FileSystemResponse()
		{
			if(indexSearcher != null)
			{
				indexSearcher.Close();
			}
		}

		public void SetPositionOffsets(bool b)
		{
			positionOffsets = b;
		}

		public List<IAboutDocument> Documents
		{
			get 
			{
				// Documents are created through the searcher's index manager, so the searcher
				// passed in must be a FileSystemSearcher.
				IAboutIndexManager aim = (indexSearcher as FileSystemSearcher).IndexManager;
				if (queryHits != null)
				{
					List<IAboutDocument> docs = new List<IAboutDocument>();
					// Example: startIndex 20 and rowCount 10 read hits 20 to 29, or fewer if the
					// result set ends first.
					for (int counter = startIndex; counter < queryHits.Length() && (counter - startIndex) < rowCount; counter++)
					{
						FileSystemDocument fsDocument = aim.CreateDocument() as FileSystemDocument;
						fsDocument.AttachDocument(ref queryHits, counter);
						fsDocument.SetPositionsOffsets(positionOffsets);
						docs.Add(fsDocument);
					}
					return docs;
				}
				else if (topdocs != null)
				{
					Stopwatch sw = new Stopwatch();
					sw.Start();
					this.documents = new List<IAboutDocument>();
					// scoreDocs holds only the hits that were fetched, so the page stops at its
					// end even if totalHits is larger.
					for (int counter = startIndex; counter < topdocs.scoreDocs.Length && (counter - startIndex) < rowCount; counter++)
					{
						FileSystemDocument fsDocument = aim.CreateDocument() as FileSystemDocument;
						fsDocument.AttachDocument(topdocs.scoreDocs[counter].doc, counter, indexSearcher);
						fsDocument.SetPositionsOffsets(positionOffsets);
						this.documents.Add(fsDocument);
					}
					// With topdocs cleared, later reads skip this branch and return the cached
					// documents list until StartIndex refills topdocs.
					topdocs = null;
					sw.Stop();
				}
				else if(documents == null)
				{
					// Reached when neither mode has data, for example after a search with no
					// searcher.
					return new List<IAboutDocument>();
				}
				
				return documents;
			}
		}

		public int NumFound
		{
			get
			{
				return numFound;
			}
		}

		public int StartIndex
		{
			get
			{
				return startIndex;
			}
			set
			{
				if (queryHits != null)
				{
					// In Hits mode every hit can be read directly, so only the index is checked.
					if (value < 0 || value >= queryHits.Length())
					{
						throw new Exception("指定した開始位置が不正です。");
					}
					startIndex = value;
				}
				else
				{
					// Setting the same value again skips a needless search.
					if(startIndex != value)
					{
						Stopwatch sw = new Stopwatch();
						sw.Start();
						startIndex = value;
						if (indexSearcher != null)
						{
							// Lucene returns the top n hits from the start, so n must be
							// startIndex + rowCount to cover the page; for example, page 30 with
							// 10 rows asks for 40.
							topdocs = indexSearcher.Search(query, null, startIndex + rowCount, querySort);
						}
						sw.Stop();
					}
				}
			}
		}

		public int Status
		{
			get
			{
				return status;
			}
		}

		public int QTime
		{
			get
			{
				return qTime;
			}
		}
		public string QueryString
		{
			get
			{
				return queryString;
			}
		}
	}
}
