/*
 * Adapts a Lucene Document to the IAboutDocument interface. It either wraps a document read from
 * an index through one of the AttachDocument overloads, or starts empty so fields can be added for
 * writing. Reading methods turn the Lucene fields into FileSystemField or FileSystemFieldBinary
 * wrappers. Add turns an IAboutField back into a Lucene Field, mapping the store and index enums
 * through LuceneStore and LuceneIndex. Every read and write reaches the underlying document
 * through the Document property. The flag set by SetPositionsOffsets decides, for each later Add
 * of a text field, whether term vectors with positions and offsets are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AboutPlugin;

namespace AboutIndexManager
{
	public class FileSystemDocument:IAboutDocument,IAboutDocumentLucene
	{
		protected Lucene.Net.Documents.Document newDoc;
		private bool create;
		private int documentNumber;
		protected bool postionOffsets;
		private IAboutSearcher2 indexSearcher;

		/// <summary>
		/// Takes the stored fields and the index's internal document id from the hit at position
		/// index, and turns the positions flag off.
		/// </summary>
		public void AttachDocument(ref Lucene.Net.Search.Hits hits, int index)
		{
			newDoc = hits.Doc(index);
			create = false;
			documentNumber = hits.Id(index);
			postionOffsets = false;
		}

		/// <summary>
		/// Loads the stored document for docNo from searcher and keeps docNo as the document number
		/// reported by GetDocNumber.
		/// </summary>
		public void AttachDocument(int docNo,int index,IAboutSearcher2 searcher)
		{
			newDoc = searcher.Doc(docNo);
			create = false;
			documentNumber = docNo;
			postionOffsets = false;
		}

		/// <summary>
		/// Leaves documentNumber as it was, so GetDocNumber reports whatever an earlier attach set,
		/// or 0 on a fresh instance.
		/// </summary>
		public void AttachDocument(Lucene.Net.Documents.Document doc)
		{
			newDoc = doc;
			create = false;
			postionOffsets = false;
		}

		public FileSystemDocument()
		{
			newDoc = new Lucene.Net.Documents.Document();
			create = true;
			postionOffsets = false;
		}

		public virtual void SetPositionsOffsets(bool b)
		{
			postionOffsets = b;
		}

		public virtual string Get(string name)
		{
			return Document.Get(name);
		}

		public virtual int GetDocNumber()
		{
			return this.documentNumber;
		}

		/// <summary>
		/// Binary fields become FileSystemFieldBinary and all others plain FileSystemField, built
		/// directly rather than through CreateField.
		/// </summary>
		public virtual List<IAboutField> GetFields(string name)
		{
			List<IAboutField> fields = new List<IAboutField>();
			Lucene.Net.Documents.Field[] luceneFields = Document.GetFields(name);
			foreach (Lucene.Net.Documents.Field f in luceneFields)
			{
				if(f.IsBinary())
				{
					FileSystemFieldBinary newField = new FileSystemFieldBinary(f);
					fields.Add(newField);
				}
				else
				{
					FileSystemField newField = new FileSystemField(f);
					fields.Add(newField);
				}
			}
			return fields;
		}

		/// <summary>
		/// Override point used by Fields and GetFiles to wrap a non-binary or file field; the base
		/// returns a plain FileSystemField.
		/// </summary>
		protected virtual IAboutField CreateField(Lucene.Net.Documents.Field f)
		{
			return new FileSystemField(f);
		}

		/// <summary>
		/// Looks only at fields named binary. It keeps those holding binary data, passes each
		/// through CreateField, and returns the results that implement IAboutBinaryFile.
		/// </summary>
		public virtual List<IAboutBinaryFile> GetFiles()
		{
			List<IAboutBinaryFile> fields = new List<IAboutBinaryFile>();
			Lucene.Net.Documents.Field[] luceneFields = Document.GetFields("binary");
			foreach (Lucene.Net.Documents.Field f in luceneFields)
			{
				if(f.IsBinary())
				{
					IAboutBinaryFile bf = CreateField(f) as IAboutBinaryFile;
					if(bf!=null)
					{
						fields.Add(bf);
					}
				}
			}
			return fields;
		}

		/// <summary>
		/// Builds a new list on each read, so changes to the list never reach the document; text
		/// fields go through CreateField, while binary ones always become FileSystemFieldBinary.
		/// </summary>
		public virtual List<IAboutField> Fields
		{
			get
			{
				List<IAboutField> fields = new List<IAboutField>();
				Lucene.Net.Documents.Field[] luceneFields = Document.GetFields();
				foreach (Lucene.Net.Documents.Field f in luceneFields)
				{
					if(f.IsBinary())
					{
						FileSystemFieldBinary newField = new FileSystemFieldBinary(f);
						fields.Add(newField);
					}
					else
					{
						IAboutField newField = CreateField(f);
						fields.Add(newField);
					}
				}
				return fields;
			}
		}

		public virtual void Add(IAboutField field)
		{
			// A field implementing IAboutBinaryFile is stored as a binary Lucene field, which
			// carries no index setting; NO and COMPRESS map directly, and any other store value
			// becomes YES.
			IAboutBinaryFile binField = field as IAboutBinaryFile;
			if(binField!=null)
			{
				//バイナリ
				Lucene.Net.Documents.Field luceneField = new Lucene.Net.Documents.Field(field.Name,binField.BinaryValue,
					field.Store==DocumentField.FieldStore.NO?Lucene.Net.Documents.Field.Store.NO:
					field.Store==DocumentField.FieldStore.COMPRESS?Lucene.Net.Documents.Field.Store.COMPRESS:
					Lucene.Net.Documents.Field.Store.YES);
				this.Document.Add(luceneField);
				return;
			}

			Lucene.Net.Documents.Field f;
			// With positions on, the field records term vectors with positions and offsets, and
			// its OmitTermFreqAndPositions setting is ignored; otherwise no term vector is stored
			// and the omit setting is copied.
			if(this.postionOffsets)
			{
				f = new Lucene.Net.Documents.Field(field.Name, field.Value,LuceneStore(field.Store),LuceneIndex(field.Index),
					Lucene.Net.Documents.Field.TermVector.WITH_POSITIONS_OFFSETS);
				this.Document.Add(f);
			}
			else
			{
				f = new Lucene.Net.Documents.Field(field.Name, field.Value, LuceneStore(field.Store), LuceneIndex(field.Index));
				f.SetOmitTermFreqAndPositions(field.OmitTermFreqAndPositions);
				this.Document.Add(f);
			}
		}

		/// <summary>
		/// Maps the three plugin store values one to one onto Lucene's; any other value throws.
		/// </summary>
		protected Lucene.Net.Documents.Field.Store LuceneStore(DocumentField.FieldStore store)
		{
			switch(store)
			{
				case DocumentField.FieldStore.COMPRESS:
					return Lucene.Net.Documents.Field.Store.COMPRESS;
				case DocumentField.FieldStore.YES:
					return Lucene.Net.Documents.Field.Store.YES;
				case DocumentField.FieldStore.NO:
					return Lucene.Net.Documents.Field.Store.NO;
			}
			throw new Exception("指定されたFieldStoreは存在しません。");
		}

		/// <summary>
		/// Maps each of the five plugin index values to the Lucene value of the same name, and
		/// throws for any other.
		/// </summary>
		protected Lucene.Net.Documents.Field.Index LuceneIndex(DocumentField.FieldIndex index)
		{
			switch(index)
			{
				case DocumentField.FieldIndex.ANALYZED:
					return Lucene.Net.Documents.Field.Index.ANALYZED;
				case DocumentField.FieldIndex.NOT_ANALYZED:
					return Lucene.Net.Documents.Field.Index.NOT_ANALYZED;
				case DocumentField.FieldIndex.ANALYZED_NO_NORMS:
					return Lucene.Net.Documents.Field.Index.ANALYZED_NO_NORMS;
				case DocumentField.FieldIndex.NOT_ANALYZED_NO_NORMS:
					return Lucene.Net.Documents.Field.Index.NOT_ANALYZED_NO_NORMS;
				case DocumentField.FieldIndex.NO:
					return Lucene.Net.Documents.Field.Index.NO;
			}
			throw new Exception("指定されたFieldIndexは存在しません。");
		}

		/// <summary>
		/// Returns the held document, loading it by documentNumber from indexSearcher only when
		/// none is held and a searcher is set.
		/// </summary>
		public virtual Lucene.Net.Documents.Document Document
		{
			get
			{
				if(this.newDoc==null && this.indexSearcher!=null)
				{
					this.newDoc = indexSearcher.Doc(documentNumber);
				}
				return newDoc;
			}
		}
	}
}
