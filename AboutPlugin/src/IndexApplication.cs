using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using AboutPlugin.Parsing;

namespace AboutPlugin
{
	/// <summary>
	/// Indexes the files of each document source's folder (Path, relative to the application
	/// folder), recursively: one document per file with appname, name, path, filename, size, lastupdate, the
	/// source's default fields and the file's text.
	/// </summary>
	public class IndexApplication : SimpleApplication
	{
		protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
		{
			if (source.TextField == null)
			{
				source.TextField = new DocumentField();
				source.TextField.Store = DocumentField.FieldStore.NO;
				source.TextField.Index = DocumentField.FieldIndex.ANALYZED;
			}
			var directory = new DirectoryInfo(System.IO.Path.Combine(AppPath, source.Path ?? ""));
			if (!directory.Exists)
			{
				throw new DirectoryNotFoundException(directory.FullName + "は存在しません。");
			}
			var settings = new FolderSettings();
			AddIndexToIndexDocuments(CreateFolderDocuments(directory, source, bw, ref result), indexWriter, directory, source, settings, true, bw, ref result);
		}

		/// <summary>
		/// Adds docs (the documents of the files in directory) to the index, then, when recursive,
		/// the documents of each subfolder in the same way.
		/// </summary>
		protected virtual void AddIndexToIndexDocuments(List<IAboutDocument> docs, IAboutWriter indexWriter, DirectoryInfo directory, DocumentSource source, FolderSettings parentSettings, bool recursive, BackgroundWorker bw, ref ResultInfo result)
		{
			foreach (IAboutDocument doc in docs)
			{
				if (bw != null && bw.CancellationPending)
				{
					return;
				}
				indexWriter.AddDocument(doc);
				result.fileCount++;
				long size;
				if (long.TryParse(doc.Get("size"), out size))
				{
					result.fileSize += size;
				}
				WriteMessage(bw, (int)Status.Working, doc.Get("path"));
			}
			if (!recursive)
			{
				return;
			}
			foreach (DirectoryInfo sub in directory.GetDirectories())
			{
				if (bw != null && bw.CancellationPending)
				{
					return;
				}
				AddIndexToIndexDocuments(CreateFolderDocuments(sub, source, bw, ref result), indexWriter, sub, source, parentSettings, recursive, bw, ref result);
			}
		}

		/// <summary>
		/// One document per file of directory; a file that fails is counted in skipCount.
		/// </summary>
		protected List<IAboutDocument> CreateFolderDocuments(DirectoryInfo directory, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
		{
			var docs = new List<IAboutDocument>();
			foreach (FileInfo file in directory.GetFiles())
			{
				try
				{
					docs.Add(CreateFileDocument(file, source));
				}
				catch (Exception e)
				{
					result.skipCount++;
					WriteMessage(bw, (int)Status.Working, file.FullName + " : " + e.Message);
				}
			}
			return docs;
		}

		/// <summary>
		/// The fields are gathered in a document held in memory, whose Fields the converters that StringFormatter hands it
		/// to may change, and are then added to the index manager's document, which is written.
		/// </summary>
		protected virtual IAboutDocument CreateFileDocument(FileInfo file, DocumentSource source)
		{
			IAboutDocument doc = new CommonInternalDocument();
			doc.Add(IndexManager.CreateField("appname", AppTitle, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			doc.Add(IndexManager.CreateField("name", source.Name, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			doc.Add(IndexManager.CreateField("path", file.FullName, DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			doc.Add(IndexManager.CreateField("filename", file.Name, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
			doc.Add(IndexManager.CreateField("size", file.Length.ToString(), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			doc.Add(IndexManager.CreateField("lastupdate", file.LastWriteTime.ToString("yyyyMMddHHmmss"), DocumentField.FieldStore.YES, DocumentField.FieldIndex.NOT_ANALYZED));
			string text = DocumentFilter.Parse(file.FullName);
			if (source.DefaultSetting != null)
			{
				foreach (DocumentField field in source.DefaultSetting.Fields)
				{
					string value = string.Compare(field.Type, "Fixed", false) == 0
						? field.Value
						: StringFormatter.Format(doc, field.Type, field.SubType, field.Source == null ? text : doc.Get(field.Source), field.Formats, field.Default);
					doc.Add(IndexManager.CreateField(field.Name, value ?? "", field.Store, field.Index));
				}
			}
			doc.Add(IndexManager.CreateField(defaultField, text, source.TextField.Store, source.TextField.Index));
			IAboutDocument written = IndexManager.CreateDocument();
			doc.Fields.ForEach(written.Add);
			return written;
		}
	}
}
