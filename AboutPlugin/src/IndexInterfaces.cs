/*
 * Contracts between plug-in applications and an index. An index manager loaded from its settings
 * creates searchers, writers, readers, documents and fields. The application fills a document from
 * CreateDocument with fields from CreateField, then hands it to a writer's AddDocument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AboutPlugin
{
	public interface IAboutSearcher
	{
		IAboutResponse Query(string text, string sortText, bool reverse);
		/// <summary>
		/// The counts come back as a QueryCountTable whose records each hold a list of int columns;
		/// the counter supplies the queries and the Start/End ranges.
		/// </summary>
		QueryCountTable QueryCount(string text, QueryCounter info);
	}

	/// <summary>
	/// Term statistics of a searcher (no Lucene type in its signatures).
	/// </summary>
	public interface IAboutSearcherLucene
	{
		List<FrequencyData> GetFrequencyData(FrequencyDataOption option);
		List<FrequencyData> GetFrequencyDataByDocument(int documentNumber, string field);
		List<int> GetDocNumberListByTerm(string term, string field);
	}

	public interface IAboutWriter
	{
		/// <summary>
		/// IndexApplication checks cancellation before each call. After it, it adds one to
		/// fileCount and the document's numeric size field to fileSize, so a document is counted
		/// only once it has been added.
		/// </summary>
		void AddDocument(IAboutDocument doc);
		void Optimize();
		void Close();
		bool CreateMode { get; }
		void DeleteDocuments(string field, string text);
		void DeleteAll();
	}

	public interface IAboutWriter2
	{
		bool SupportUpdate { get; }
	}

	public interface IAboutReader
	{
		IAboutDocument GetDocument(int index);
		void DeleteDocument(int index);
		int MaxDoc { get; }
	}

	public interface IAboutReader2
	{
		void CloseReader();
		void DeleteDocuments(string field, string text);
	}

	public interface IAboutReader3
	{
		List<string> GetTerm(string name);
	}

	public interface IAboutIndexManager
	{
		void Load(string path, IAboutConfigManager manager, IndexManagerSettings settings, string field);
		IAboutSearcher CreateSearcher();
		IAboutSearcher CreateSearcher(int rows);
		IAboutWriter CreateWriter(bool create);
		IAboutWriter CreateWriter(bool create, string subFolder, string backupRoot);
		IAboutReader CreateReader();
		/// <summary>
		/// IndexApplication gathers fields in a CommonInternalDocument and copies them into the
		/// document this returns just before writing, so the writer receives this manager's own
		/// document.
		/// </summary>
		IAboutDocument CreateDocument();
		/// <summary>
		/// Store and index kinds may be given by any alias, since each alias equals one enum value;
		/// IndexApplication stores path as NOT_ANALYZED and filename as ANALYZED.
		/// </summary>
		IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i);
		IAboutField CreateField(string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i, bool o);
		IAboutField CreateField(string n, byte[] v, DocumentField.FieldStore s);
		IAboutField CreateFileField(string n, string path, string filename, DocumentField.FieldStore s);
		IAboutField CreateFileField(string n, byte[] v, string filename, DateTime t, int size, DocumentField.FieldStore s);
		int NumDocs { get; }
		int Rows { get; }
		ICollection<string> GetFieldNames();
	}

	public interface IAboutIndexManager2 { }
	public interface IAboutIndexManager3 { }
	public interface IAboutIndexManager4 { }
	public interface IFileSystemIndexManager { }
	public interface IAboutDocumentLucene { }

	/// <summary>
	/// An index manager that holds a licence (the writing limits).
	/// </summary>
	public interface IAboutIndexLicense
	{
		void LoadLicense(IndexLicenseInfo license);
		IndexLicenseInfo IndexLicense { get; }
	}

	public interface IAboutIndexUtil
	{
		void Load(IAboutConfigManager configManager);
		void SetDatabase(string name, string path);
		IndexUtilType Type { get; }
	}

	public interface IAboutDocumentCommand
	{
		void Load(PluginModule module, string path);
		void TransportDocuments(List<IAboutDocument> docs, BackgroundWorker bw);
	}

	/// <summary>
	/// Converts a field value; LoadPlugin comes before ConvertText.
	/// </summary>
	public interface ITextConverter
	{
		void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager);
		void UnloadPlugin();
		bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match);
	}
}
