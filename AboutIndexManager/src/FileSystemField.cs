/*
 * Represents one field in one of two modes, chosen by the create flag. In the first it wraps a
 * Lucene Field read from an index, and Name and Value are read from that field on each call. In
 * the second it holds a name, value, store and index given for writing, and the getters return
 * those held values. Store and Index always come from the held enums, which the wrapping
 * constructor derives from the Lucene field's flags.
 */
using System;
using AboutPlugin;

namespace AboutIndexManager
{
    public class FileSystemField: IAboutField
    {
        protected Lucene.Net.Documents.Field docField;
        protected AboutFieldType fieldType;
        protected DocumentField.FieldStore store;
        protected DocumentField.FieldIndex index;
        protected string name;
        protected string value;
        protected bool create;
        protected bool omitTermFreqAndPositions;

        public FileSystemField()
        {

        }

        /// <summary>
        /// For a wrapped field, OmitTermFreqAndPositions always reports false, whatever the stored
        /// field used. Index recovers only ANALYZED or NO.
        /// </summary>
        public FileSystemField(Lucene.Net.Documents.Field field)
        {
            this.docField = field;
            this.create = false;
            this.omitTermFreqAndPositions = false;

            // Compressed is tested before stored because a compressed Lucene field also reports
            // itself as stored; testing stored first would give YES for it.
            if (field.IsCompressed())
            {
                this.store = DocumentField.FieldStore.COMPRESS;
            }
            else if (field.IsStored())
            {
                this.store = DocumentField.FieldStore.YES;
            }
            else
            {
                this.store = DocumentField.FieldStore.NO;
            }

            // Any indexed field maps to ANALYZED, so a field written as NOT_ANALYZED comes back as
            // ANALYZED, and passing it back to FileSystemDocument.Add would analyze it.
            if (field.IsIndexed())
            {
                this.index = DocumentField.FieldIndex.ANALYZED;
            }
            else
            {
                this.index = DocumentField.FieldIndex.NO;
            }
        }


        public FileSystemField(string n, string v,
                      DocumentField.FieldStore s, DocumentField.FieldIndex i)
        {
            this.name = n;
            this.value = v;
            this.store = s;
            this.index = i;
            this.create = true;
            this.omitTermFreqAndPositions = false;
        }

        /// <summary>
        /// Same as the four-argument constructor, but keeps o as the OmitTermFreqAndPositions flag;
        /// FileSystemDocument.Add applies that flag only when positions are off.
        /// </summary>
        public FileSystemField(string n, string v,
                               DocumentField.FieldStore s, DocumentField.FieldIndex i,bool o)
        {
            this.name = n;
            this.value = v;
            this.store = s;
            this.index = i;
            this.create = true;
            this.omitTermFreqAndPositions = o;
        }

        /// <summary>
        /// The wrapped Lucene field, or null for a field built from a name and value.
        /// </summary>
        public Lucene.Net.Documents.Field Field
        {
            get
            {
                return (docField);
            }
        }

        public string Name
        {
            get
            {
                if (!create)
                {
                    return docField.Name();
                }
                else
                {
                    return name;
                }
            }
        }

        public string Value
        {
            get
            {
                if (!create)
                {
                    return docField.StringValue();
                }
                else
                {
                    return value;
                }
            }
        }

        public AboutFieldType Type
        {
            get
            {
                return fieldType;
            }
        }

        public DocumentField.FieldIndex Index
        {
            get
            {
                return index;
            }
        }

        public DocumentField.FieldStore Store
        {
            get
            {
                return store;
            }
        }

        public bool OmitTermFreqAndPositions
        {
            get
            {
                return omitTermFreqAndPositions;
            }
        }
    }
}
