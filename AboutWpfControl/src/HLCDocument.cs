/*
 * Presents a DataRow as an IAboutDocument layered over an optional base document. At construction
 * each listed column and each bring field is copied from the row into an HLCField. Get, however,
 * reads the row live and falls back to the base document when the column is absent or DBNull.
 * Fields merges those copies with the base document's fields whose names are not row columns, so
 * row columns shadow the base. Every HLCField reports itself as an analyzed, stored text field.
 */
using AboutPlugin;
using AboutWpf.DocumentMaker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace AboutWpfControl
{
    public class HLCDocument : IAboutDocument
    {
        DataRow m_datarow;
        List<IAboutField> m_fields;
        /// <summary>
        /// Fallback source for names the row lacks or holds as DBNull; may be null.
        /// </summary>
        IAboutDocument m_baseDoc;

        public HLCDocument(DataRow row, List<ColumnItem> columns, IAboutDocument baseDoc, 
            List<HLCBringFieldInfo> bringFields)
        {
            InitializeDocument(row, columns, baseDoc, bringFields);
        }
        public HLCDocument(DataRow row, List<ColumnItem> columns, IAboutDocument baseDoc)
        {
            InitializeDocument(row, columns, baseDoc, null);
        }

        /// <summary>
        /// Shared by both constructors; bringFields is null for the three-argument form.
        /// </summary>
        void InitializeDocument(DataRow row, List<ColumnItem> columns, IAboutDocument baseDoc, List<HLCBringFieldInfo> bringFields)
        {
            m_datarow = row;
            m_baseDoc = baseDoc;
            CreateFields(row, columns, bringFields);
        }

        private void CreateFields(DataRow row, IEnumerable<ColumnItem> columns, IEnumerable<HLCBringFieldInfo> bringFields)
        {
            m_fields = new List<IAboutField>();
            foreach (var column in columns)
            {
                // The indexer throws if the table lacks the column, so every column must exist in
                // the row's table; a DBNull cell is not null here, so it becomes DBNull's string,
                // which is empty.
                var val = row[column.Name];
                var value = val == null ? string.Empty : val.ToString();

                var field = new HLCField(column, value);
                m_fields.Add(field);
            }
            if (bringFields != null)
            {
                foreach (var bringField in bringFields)
                {
                    var name = bringField.Field;
                    // With MatchedValueField output the value is read from the MatchedValueField
                    // column, and HLCField's constructor picks the same name, so the field is
                    // named after the column actually read.
                    if (bringField.OutputType == HLCBringFieldOutputType.MatchedValueField)
                    {
                        name = bringField.MatchedValueField;
                    }
                    var val = row[name];
                    var value = val == null ? string.Empty : val.ToString();

                    var field = new HLCField(bringField, value);
                    m_fields.Add(field);
                }
            }
        }

        public string Get(string name)
        {
            // A null row returns null without consulting the base document.
            if (m_datarow == null)
            {
                return null;
            }
            if (!m_datarow.Table.Columns.Contains(name))
            {
                return GetFromBaseDoc(name);
            }
            var value = m_datarow[name];
            // Example: a DBNull cell for "Title" returns baseDoc.Get("Title") rather than an empty
            // string.
            if (value == null || value is DBNull)
            {
                return GetFromBaseDoc(name);
            }
            return value.ToString();
        }

        string GetFromBaseDoc(string name)
        {
            if (m_baseDoc == null)
            {
                return null;
            }
            return m_baseDoc.Get(name);
        }

        public List<IAboutField> Fields
        {
            get
            {
                var fields = new List<IAboutField>();
                if (m_fields != null)
                {
                    fields.AddRange(m_fields);
                }
                // Filtering uses the row's table columns rather than m_fields, so a base field is
                // hidden whenever the table has that column, even if it was not in the columns
                // list.
                if (m_baseDoc != null && m_baseDoc.Fields != null)
                {
                    foreach (var fld in m_baseDoc.Fields)
                    {
                        if (!m_datarow.Table.Columns.Contains(fld.Name))
                        {
                            fields.Add(fld);
                        }
                    }
                }
                return fields;
            }
        }

        public List<IAboutField> GetFields(string name)
        {
            List<IAboutField> target = null;
            // FindAll returns an empty list rather than null, so the base document is asked only
            // when no local field has this name; with no base document the empty list is returned.
            target = m_fields.FindAll(item => item.Name == name);
            if (target == null || target.Count < 1)
            {
                if (m_baseDoc != null)
                {
                    target = m_baseDoc.GetFields(name);
                }
            }
            return target;
        }

        /// <summary>
        /// Added fields join m_fields, so Fields and GetFields include them, but Get still reads
        /// only the row and the base document.
        /// </summary>
        public void Add(IAboutField field)
        {
            if (field != null)
            {
                m_fields.Add(field);
            }
        }

        public List<IAboutBinaryFile> GetFiles()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Immutable name and value pair.
    /// </summary>
    public class HLCField : IAboutField
    {
        readonly string m_value;
        readonly string m_name;

        public HLCField(ColumnItem column, string value)
        {
            m_name = column.Name;
            m_value = value;
        }

        public HLCField(string name, string value)
        {
            m_name = name;
            m_value = value;
        }

        /// <summary>
        /// Names the field after the column CreateFields reads for this bring field.
        /// </summary>
        public HLCField(HLCBringFieldInfo field, string value)
        {
            var name = field.Field;
            if (field.OutputType == HLCBringFieldOutputType.MatchedValueField)
            {
                name = field.MatchedValueField;
            }
            m_name = name;
            m_value = value;
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// Index, Store, Type and OmitTermFreqAndPositions are fixed: analyzed, stored, text, with
        /// term frequencies and positions kept.
        /// </summary>
        public DocumentField.FieldIndex Index
        {
            get { return DocumentField.FieldIndex.ANALYZED; }
        }

        public DocumentField.FieldStore Store
        {
            get { return DocumentField.FieldStore.YES; }
        }

        public AboutFieldType Type
        {
            get { return AboutFieldType.Text; }
        }

        public bool OmitTermFreqAndPositions
        {
            get { return false; }
        }
    }
}
