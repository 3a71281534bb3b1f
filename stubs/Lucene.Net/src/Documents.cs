// Stand-in for the Lucene.Net 2.x documents API (Lucene.Net.Documents: Document, Field with its Store, Index and
// TermVector values), kept as 4.8 fields. Store.COMPRESS stores as YES (4.8 compresses every stored field); a byte[]
// field is a 4.8 StoredField, stored and not indexed, as in 2.x.
extern alias L48;
using System;
using System.Collections.Generic;
using D48 = L48::Lucene.Net.Documents;
using I48 = L48::Lucene.Net.Index;

namespace Lucene.Net.Documents
{
	public sealed class Document
	{
		private readonly List<Field> fields = new List<Field>();

		public Document() { }

		internal Document(D48.Document doc)
		{
			foreach (I48.IIndexableField f in doc.Fields) fields.Add(new Field(f));
		}

		internal D48.Document ToDocument48()
		{
			D48.Document doc = new D48.Document();
			foreach (Field f in fields) doc.Add(f.Inner);
			return doc;
		}

		public void Add(Field field) { fields.Add(field); }

		/// <summary>The value of the first text field of that name, or null.</summary>
		public string Get(string name)
		{
			foreach (Field f in fields)
				if (f.Name() == name && !f.IsBinary()) return f.StringValue();
			return null;
		}

		public Field[] GetFields() { return fields.ToArray(); }

		/// <summary>Every field of that name; empty when there is none.</summary>
		public Field[] GetFields(string name) { return fields.FindAll(f => f.Name() == name).ToArray(); }

		/// <summary>The bytes of the first binary field of that name, or null.</summary>
		public byte[] GetBinaryValue(string name)
		{
			foreach (Field f in fields)
				if (f.Name() == name && f.IsBinary()) return f.GetBinaryValue();
			return null;
		}
	}

	public sealed class Field
	{
		public sealed class Store
		{
			public static readonly Store YES = new Store(), NO = new Store(), COMPRESS = new Store();
			private Store() { }
		}

		public sealed class Index
		{
			public static readonly Index NO = new Index(false, false, false), ANALYZED = new Index(true, true, false),
				NOT_ANALYZED = new Index(true, false, false), ANALYZED_NO_NORMS = new Index(true, true, true),
				NOT_ANALYZED_NO_NORMS = new Index(true, false, true);
			internal readonly bool Indexed, Tokenized, OmitNorms;
			private Index(bool indexed, bool tokenized, bool omitNorms) { Indexed = indexed; Tokenized = tokenized; OmitNorms = omitNorms; }
		}

		public sealed class TermVector
		{
			public static readonly TermVector WITH_POSITIONS_OFFSETS = new TermVector();
			private TermVector() { }
		}

		private readonly I48.IIndexableField inner;
		private readonly D48.FieldType type;
		private byte[] binary;

		internal Field(I48.IIndexableField field) { inner = field; }

		public Field(string name, string value, Store store, Index index) : this(name, value, store, index, null) { }

		public Field(string name, string value, Store store, Index index, TermVector termVector)
		{
			type = new D48.FieldType
			{
				IsStored = store != Store.NO,
				IsIndexed = index.Indexed,
				IsTokenized = index.Tokenized,
				OmitNorms = index.OmitNorms,
			};
			if (termVector == TermVector.WITH_POSITIONS_OFFSETS)
			{
				type.StoreTermVectors = type.StoreTermVectorPositions = type.StoreTermVectorOffsets = true;
			}
			inner = new D48.Field(name, value, type);
		}

		public Field(string name, byte[] value, Store store)
		{
			if (store == Store.NO) throw new ArgumentException("binary values can't be unstored");
			inner = new D48.StoredField(name, value);
		}

		internal I48.IIndexableField Inner { get { return inner; } }

		public string Name() { return inner.Name; }
		public string StringValue() { return inner.GetStringValue(); }

		public byte[] GetBinaryValue()
		{
			if (binary == null)
			{
				L48::Lucene.Net.Util.BytesRef b = inner.GetBinaryValue();
				if (b == null) return null;
				binary = new byte[b.Length];
				Array.Copy(b.Bytes, b.Offset, binary, 0, b.Length);
			}
			return binary;
		}

		public int GetBinaryLength() { byte[] b = GetBinaryValue(); return b == null ? 0 : b.Length; }
		public bool IsBinary() { return inner.GetBinaryValue() != null; }
		public bool IsCompressed() { return false; }
		public bool IsStored() { return inner.IndexableFieldType.IsStored; }
		public bool IsIndexed() { return inner.IndexableFieldType.IsIndexed; }

		/// <summary>Indexes documents only, without frequencies and positions.</summary>
		public void SetOmitTermFreqAndPositions(bool omit)
		{
			if (type != null && type.IsIndexed)
				type.IndexOptions = omit ? I48.IndexOptions.DOCS_ONLY : I48.IndexOptions.DOCS_AND_FREQS_AND_POSITIONS;
		}
	}
}
