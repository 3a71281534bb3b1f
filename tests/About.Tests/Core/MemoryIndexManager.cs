/*
 * Implements IAboutIndexManager and IAboutWriter on one object. Every CreateWriter returns this
 * same instance, and added documents collect in the public Documents list for tests to read. Only
 * writing works: searchers, readers, binary fields and file fields throw NotSupportedException.
 * Load only records the path.
 */
using System;
using System.Collections.Generic;
using AboutPlugin;

namespace About.Tests.Core
{
	/// <summary>
	/// An index manager that keeps the written documents in memory (index-module.txt of the test
	/// plug-in names it), so that the core's indexing runs without 006.
	/// </summary>
	public class MemoryIndexManager : IAboutIndexManager, IAboutWriter
	{
		public List<IAboutDocument> Documents = new List<IAboutDocument>();
		public string LoadedPath;

		public void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field) { LoadedPath = path; }
		public IAboutWriter CreateWriter(bool create) { return CreateWriter(create, null, null); }
		/// <summary>
		/// Create true clears earlier documents the way a fresh index starts empty, and false keeps
		/// appending. subFolder and backupRoot are ignored.
		/// </summary>
		public IAboutWriter CreateWriter(bool create, string subFolder, string backupRoot) { if (create) Documents.Clear(); return this; }
		public IAboutDocument CreateDocument() { return new CommonInternalDocument(); }
		/// <summary>
		/// The store and index options are dropped, so each field keeps only its name and value.
		/// </summary>
		public IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i) { return new CommonInternalField(n, v); }
		public IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i, bool o) { return new CommonInternalField(n, v); }
		public IAboutField CreateField(string n, byte[] v, DocumentField.FieldStore s) { throw new NotSupportedException(); }
		public IAboutField CreateFileField(string n, string path, string filename, DocumentField.FieldStore s) { throw new NotSupportedException(); }
		public IAboutField CreateFileField(string n, byte[] v, string filename, DateTime t, int size, DocumentField.FieldStore s) { throw new NotSupportedException(); }
		public IAboutSearcher CreateSearcher() { throw new NotSupportedException(); }
		public IAboutSearcher CreateSearcher(int rows) { throw new NotSupportedException(); }
		public IAboutReader CreateReader() { throw new NotSupportedException(); }
		public int NumDocs { get { return Documents.Count; } }
		public int Rows { get { return 0; } }
		public ICollection<string> GetFieldNames() { return new List<string>(); }

		/// <summary>
		/// No limit or duplicate check applies, so the same document added twice appears twice.
		/// </summary>
		public void AddDocument(IAboutDocument doc) { Documents.Add(doc); }
		public void Optimize() { }
		public void Close() { }
		/// <summary>
		/// Reports true even for a writer obtained with create false.
		/// </summary>
		public bool CreateMode { get { return true; } }
		/// <summary>
		/// Removes nothing. Only DeleteAll or a create-mode writer empties Documents.
		/// </summary>
		public void DeleteDocuments(string field, string text) { }
		public void DeleteAll() { Documents.Clear(); }
	}
}
