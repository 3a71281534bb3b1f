/*
 * Defines the contracts for documents, fields, files and paged responses, plus in-memory
 * implementations. CommonInternalDocument keeps its fields in a list in the order they were added.
 * CommonInternalField is always a stored, analysed string field. CommonInternalResponse serves a
 * fixed list as one page.
 */
using System;
using System.Collections.Generic;

namespace AboutPlugin
{
	/// <summary>
	/// A document of an index: a list of named fields.
	/// </summary>
	public interface IAboutDocument
	{
		string Get(string name);
		List<IAboutField> Fields { get; }
		List<IAboutField> GetFields(string name);
		void Add(IAboutField field);
		List<IAboutBinaryFile> GetFiles();
	}

	public interface IAboutField
	{
		string Name { get; }
		string Value { get; }
		AboutFieldType Type { get; }
		DocumentField.FieldIndex Index { get; }
		DocumentField.FieldStore Store { get; }
		bool OmitTermFreqAndPositions { get; }
	}

	/// <summary>
	/// A field that carries a file.
	/// </summary>
	public interface IAboutBinaryFile
	{
		byte[] BinaryValue { get; }
		string FileName { get; }
		int FileSize { get; }
		DateTime LastUpdate { get; }
		string Path { get; }
		string Text { get; }
		void Save(string path);
		System.IO.Stream GetInputStream();
	}

	/// <summary>
	/// The answer of a query: the current page of documents; setting StartIndex moves the page.
	/// </summary>
	public interface IAboutResponse
	{
		List<IAboutDocument> Documents { get; }
		int NumFound { get; }
		int StartIndex { get; set; }
		int Status { get; }
		int QTime { get; }
		string QueryString { get; }
	}

	public enum AboutFieldType
	{
		String,
		Text,
		/// <summary>
		/// TEXT has the same value as Text, so the two compare equal.
		/// </summary>
		TEXT = Text,
	}

	/// <summary>
	/// A document held in memory only.
	/// </summary>
	public class CommonInternalDocument : IAboutDocument
	{
		protected List<IAboutField> m_fields = new List<IAboutField>();

		public string Get(string name)
		{
			// Names may repeat. Get answers with the first field of that name or with null, while
			// GetFields returns all of them.
			var f = m_fields.Find(x => x.Name == name);
			return f == null ? null : f.Value;
		}

		public List<IAboutField> Fields
		{
			// Returns the live list, so adding to it adds to the document.
			get { return m_fields; }
		}

		public List<IAboutField> GetFields(string name)
		{
			return m_fields.FindAll(x => x.Name == name);
		}

		public void Add(IAboutField field)
		{
			m_fields.Add(field);
		}

		public List<IAboutBinaryFile> GetFiles()
		{
			var files = new List<IAboutBinaryFile>();
			foreach (var f in m_fields)
			{
				// Files are fields that also implement IAboutBinaryFile, returned in field order.
				if (f is IAboutBinaryFile)
					files.Add((IAboutBinaryFile)f);
			}
			return files;
		}
	}

	public class CommonInternalField : IAboutField
	{
		private string m_name;
		private string m_value;

		public CommonInternalField(string name, string value)
		{
			m_name = name;
			m_value = value;
		}

		public string Name { get { return m_name; } }
		public string Value { get { return m_value; } }
		public AboutFieldType Type { get { return AboutFieldType.String; } }
		public DocumentField.FieldIndex Index { get { return DocumentField.FieldIndex.ANALYZED; } }
		public DocumentField.FieldStore Store { get { return DocumentField.FieldStore.YES; } }
		public bool OmitTermFreqAndPositions { get { return false; } }
	}

	public class CommonInternalResponse : IAboutResponse
	{
		private List<IAboutDocument> m_documents;

		public CommonInternalResponse(List<IAboutDocument> docs)
		{
			// A null list becomes an empty one, so NumFound is 0 instead of failing.
			m_documents = docs ?? new List<IAboutDocument>();
		}

		public List<IAboutDocument> Documents { get { return m_documents; } }
		public int NumFound { get { return m_documents.Count; } }
		/// <summary>
		/// Stored but never used by Documents, which always returns the whole list.
		/// LuceneSource.ReadAll therefore stops after one page, because the count reaches NumFound.
		/// </summary>
		public int StartIndex { get; set; }
		public int Status { get { return 0; } }
		public int QTime { get { return 0; } }
		public string QueryString { get { return null; } }
	}
}
