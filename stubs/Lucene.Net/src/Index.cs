// Stand-in for the Lucene.Net 2.x index API (Lucene.Net.Index: IndexReader, MultiReader, IndexWriter, Term, TermEnum,
// TermDocs, TermPositions, TermFreqVector), over the 4.8 readers and writer. 2.x readers delete documents; a 4.8 reader
// can't, so the deletes a reader is given are applied by a 4.8 writer when the reader is closed, as 2.x committed them
// then. A TermEnum covers the terms of one field only (4.8 keeps terms per field).
extern alias L48;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I48 = L48::Lucene.Net.Index;
using U48 = L48::Lucene.Net.Util;
using Lucene.Net.Analysis;
using Lucene.Net.Store;

namespace Lucene.Net.Index
{
	public interface IndexDeletionPolicy { }

	public abstract class IndexReader
	{
		public sealed class FieldOption
		{
			public static readonly FieldOption ALL = new FieldOption();
			private FieldOption() { }
		}

		internal I48.IndexReader Inner;

		internal IndexReader(I48.IndexReader inner) { Inner = inner; }

		/// <summary>4.8 readers are read-only; readOnly is kept for deletes, which go through a writer on Close.</summary>
		public static IndexReader Open(Lucene.Net.Store.Directory directory, IndexDeletionPolicy deletionPolicy, bool readOnly, int termInfosIndexDivisor)
		{
			return new DirectoryIndexReader(I48.DirectoryReader.Open(directory.Inner, termInfosIndexDivisor), directory, false);
		}

		public ICollection<string> GetFieldNames(FieldOption option)
		{
			return I48.MultiFields.GetMergedFieldInfos(Inner).Select(fi => fi.Name).ToList();
		}

		public Lucene.Net.Documents.Document Document(int n) { return new Lucene.Net.Documents.Document(Inner.Document(n)); }

		public abstract void DeleteDocument(int docNum);

		/// <summary>Deletes every document holding the term; returns how many there are.</summary>
		public abstract int DeleteDocuments(Term term);

		public abstract void Close();

		public int MaxDoc() { return Inner.MaxDoc; }
		public int NumDocs() { return Inner.NumDocs; }
		public int NumDeletedDocs() { return Inner.NumDeletedDocs; }

		/// <summary>The terms of the term's field, from the first one at or after the term's text.</summary>
		public TermEnum Terms(Term t) { return new TermEnum(Inner, t); }

		public TermDocs TermDocs(Term t)
		{
			return new TermPostings(I48.MultiFields.GetTermDocsEnum(Inner, I48.MultiFields.GetLiveDocs(Inner), t.Field(), new U48.BytesRef(t.Text())));
		}

		public TermPositions TermPositions(Term t)
		{
			return new TermPostings(I48.MultiFields.GetTermPositionsEnum(Inner, I48.MultiFields.GetLiveDocs(Inner), t.Field(), new U48.BytesRef(t.Text())));
		}

		/// <summary>The terms and frequencies of the field's term vector in that document, or null when none was stored.</summary>
		public TermFreqVector GetTermFreqVector(int docNumber, string field)
		{
			I48.Terms vector = Inner.GetTermVector(docNumber, field);
			return vector == null ? null : new TermFreqVectorImpl(vector);
		}
	}

	/// <summary>A reader on one directory (dir set), or the writer's near-real-time reader (dir null, no deletes).</summary>
	internal sealed class DirectoryIndexReader : IndexReader
	{
		private readonly Lucene.Net.Store.Directory dir;
		private readonly bool ownsDir;
		private readonly List<int> deletedDocs = new List<int>();
		private readonly List<I48.Term> deletedTerms = new List<I48.Term>();

		public DirectoryIndexReader(I48.DirectoryReader inner, Lucene.Net.Store.Directory dir, bool ownsDir) : base(inner)
		{
			this.dir = dir;
			this.ownsDir = ownsDir;
		}

		public override void DeleteDocument(int docNum)
		{
			if (dir == null) throw new NotSupportedException("this reader can't delete");
			deletedDocs.Add(docNum);
		}

		public override int DeleteDocuments(Term term)
		{
			if (dir == null) throw new NotSupportedException("this reader can't delete");
			deletedTerms.Add(new I48.Term(term.Field(), term.Text()));
			int n = 0;
			TermDocs docs = TermDocs(term);
			while (docs.Next()) n++;
			return n;
		}

		public override void Close()
		{
			if (deletedDocs.Count > 0 || deletedTerms.Count > 0)
			{
				if (deletedDocs.Count > 0 && !((I48.DirectoryReader)Inner).IsCurrent())
					throw new IOException("the index changed since this reader was opened; its document numbers are stale");
				I48.IndexWriterConfig config = new I48.IndexWriterConfig(U48.LuceneVersion.LUCENE_48, null) { OpenMode = I48.OpenMode.APPEND };
				using (I48.IndexWriter writer = new I48.IndexWriter(dir.Inner, config))
				{
					if (deletedDocs.Count > 0)
					{
						// A writer opened on an unchanged index sees the same document numbers as this reader.
						using (I48.DirectoryReader nrt = I48.DirectoryReader.Open(writer, false))
						{
							foreach (int doc in deletedDocs) writer.TryDeleteDocument(nrt, doc);
						}
					}
					if (deletedTerms.Count > 0) writer.DeleteDocuments(deletedTerms.ToArray());
				}
				deletedDocs.Clear();
				deletedTerms.Clear();
			}
			Inner.Dispose();
			if (ownsDir) dir.Close();
		}
	}

	public class MultiReader : IndexReader
	{
		private readonly IndexReader[] subReaders;
		private readonly int[] starts;

		/// <summary>Closing it closes the sub-readers, as in 2.x.</summary>
		public MultiReader(IndexReader[] subReaders)
			: base(new I48.MultiReader(subReaders.Select(r => r.Inner).ToArray(), false))
		{
			this.subReaders = subReaders;
			starts = new int[subReaders.Length];
			for (int i = 1; i < subReaders.Length; i++) starts[i] = starts[i - 1] + subReaders[i - 1].MaxDoc();
		}

		public override void DeleteDocument(int docNum)
		{
			int i = subReaders.Length - 1;
			while (i > 0 && starts[i] > docNum) i--;
			subReaders[i].DeleteDocument(docNum - starts[i]);
		}

		public override int DeleteDocuments(Term term) { return subReaders.Sum(r => r.DeleteDocuments(term)); }

		public override void Close()
		{
			Inner.Dispose();
			foreach (IndexReader r in subReaders) r.Close();
		}
	}

	public class IndexWriter
	{
		private readonly I48.IndexWriter writer;
		private readonly Lucene.Net.Store.Directory dir;
		private readonly bool ownsDir;
		private readonly Analyzer analyzer;
		private IndexReader reader;

		public IndexWriter(string path, Analyzer a, bool create) : this(FSDirectory.GetDirectory(path), a, create, true) { }

		public IndexWriter(Lucene.Net.Store.Directory d, Analyzer a, bool create) : this(d, a, create, false) { }

		/// <summary>Appending where no index is throws a FileNotFoundException (4.8's IndexNotFoundException), as in 2.x.</summary>
		private IndexWriter(Lucene.Net.Store.Directory d, Analyzer a, bool create, bool ownsDir)
		{
			dir = d;
			this.ownsDir = ownsDir;
			analyzer = a;
			I48.IndexWriterConfig config = new I48.IndexWriterConfig(U48.LuceneVersion.LUCENE_48, a.Inner)
			{
				OpenMode = create ? I48.OpenMode.CREATE : I48.OpenMode.APPEND,
				// 2.x merged neighbouring segments only, so document numbers kept the order of addition.
				MergePolicy = new I48.LogByteSizeMergePolicy(),
			};
			try
			{
				writer = new I48.IndexWriter(d.Inner, config);
			}
			catch (L48::Lucene.Net.Store.LockObtainFailedException e)
			{
				if (ownsDir) d.Close();
				throw new Lucene.Net.Store.LockObtainFailedException(e.Message, e);
			}
			catch
			{
				if (ownsDir) d.Close();
				throw;
			}
		}

		public void SetMaxBufferedDocs(int maxBufferedDocs) { writer.Config.MaxBufferedDocs = maxBufferedDocs; }
		public void SetUseCompoundFile(bool value) { writer.Config.UseCompoundFile = value; }
		public void AddDocument(Lucene.Net.Documents.Document doc) { writer.AddDocument(doc.ToDocument48()); }
		public Analyzer GetAnalyzer() { return analyzer; }
		public void DeleteDocuments(Lucene.Net.Search.Query query) { writer.DeleteDocuments(query.Inner); }
		public void DeleteAll() { writer.DeleteAll(); }

		/// <summary>A reader on what the writer holds now, deletes applied; it is closed with the next call or Close.</summary>
		public IndexReader GetReader()
		{
			if (reader != null) reader.Close();
			reader = new DirectoryIndexReader(I48.DirectoryReader.Open(writer, true), null, false);
			return reader;
		}

		public void Optimize() { writer.ForceMerge(1); }

		public void Close()
		{
			if (reader != null) reader.Close();
			reader = null;
			writer.Dispose();
			if (ownsDir) dir.Close();
		}
	}

	public sealed class Term
	{
		private readonly string field, text;

		public Term(string fld) : this(fld, "") { }
		public Term(string fld, string txt)
		{
			field = fld;
			text = txt;
		}
		public string Field() { return field; }
		public string Text() { return text; }
		public override string ToString() { return field + ":" + text; }
	}

	public class TermEnum
	{
		private readonly I48.TermsEnum terms;
		private readonly string field;
		private Term current;

		internal TermEnum(I48.IndexReader reader, Term t)
		{
			field = t.Field();
			I48.Terms fieldTerms = I48.MultiFields.GetTerms(reader, field);
			if (fieldTerms == null) return;
			terms = fieldTerms.GetEnumerator();
			if (terms.SeekCeil(new U48.BytesRef(t.Text())) != I48.TermsEnum.SeekStatus.END)
				current = new Lucene.Net.Index.Term(field, terms.Term.Utf8ToString());
		}

		public bool Next()
		{
			if (current == null) return false;
			current = terms.MoveNext() ? new Lucene.Net.Index.Term(field, terms.Term.Utf8ToString()) : null;
			return current != null;
		}

		/// <summary>The current term, or null past the field's last term.</summary>
		public Term Term() { return current; }

		public int DocFreq() { return current == null ? 0 : terms.DocFreq; }

		public void Close() { }
	}

	public interface TermDocs
	{
		bool Next();
		int Doc();
		void Close();
	}

	public interface TermPositions : TermDocs
	{
		int NextPosition();
		bool IsPayloadAvailable();
		int GetPayloadLength();
		byte[] GetPayload(byte[] data, int offset);
	}

	public interface TermFreqVector
	{
		string[] GetTerms();
		int[] GetTermFrequencies();
	}

	/// <summary>The documents (and positions) of one term; empty for an unknown term.</summary>
	internal sealed class TermPostings : TermPositions
	{
		private readonly I48.DocsEnum docs;
		private U48.BytesRef payload;

		public TermPostings(I48.DocsEnum docs) { this.docs = docs; }

		public bool Next() { return docs != null && docs.NextDoc() != L48::Lucene.Net.Search.DocIdSetIterator.NO_MORE_DOCS; }
		public int Doc() { return docs.DocID; }
		public void Close() { }

		public int NextPosition()
		{
			I48.DocsAndPositionsEnum positions = docs as I48.DocsAndPositionsEnum;
			if (positions == null) return -1;
			int p = positions.NextPosition();
			payload = positions.GetPayload();
			return p;
		}

		public bool IsPayloadAvailable() { return payload != null && payload.Length > 0; }
		public int GetPayloadLength() { return payload == null ? 0 : payload.Length; }

		public byte[] GetPayload(byte[] data, int offset)
		{
			int length = GetPayloadLength();
			if (data == null || data.Length - offset < length)
			{
				data = new byte[length];
				offset = 0;
			}
			if (length > 0) Array.Copy(payload.Bytes, payload.Offset, data, offset, length);
			return data;
		}
	}

	internal sealed class TermFreqVectorImpl : TermFreqVector
	{
		private readonly string[] terms;
		private readonly int[] freqs;

		public TermFreqVectorImpl(I48.Terms vector)
		{
			List<string> t = new List<string>();
			List<int> f = new List<int>();
			I48.TermsEnum e = vector.GetEnumerator();
			while (e.MoveNext())
			{
				t.Add(e.Term.Utf8ToString());
				f.Add((int)e.TotalTermFreq);
			}
			terms = t.ToArray();
			freqs = f.ToArray();
		}

		public string[] GetTerms() { return terms; }
		public int[] GetTermFrequencies() { return freqs; }
	}
}
