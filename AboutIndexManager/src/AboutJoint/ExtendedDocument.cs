/*
 * Wraps one document together with a set of linkages. A name qualified by a linkage name is
 * answered from the linked table's row, found by looking up this document's foreign key value in
 * that table. Every read searches the table again, since nothing is cached. Add and GetFiles go
 * straight to the wrapped document.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutJoint
{
    /// <summary>
    /// 結合済みドキュメント。"テーブル名.フィールド名" は結合先の行から、それ以外（結合名でない "ログ名.フィールド名" を含む）は
    /// 内側のドキュメントから答える。結合先の行が無ければ結合先のフィールドは null（外部結合）。
    /// </summary>
    public class ExtendedDocument : IAboutDocument
    {
        private IAboutDocument m_document;
        private Linkage[] m_linkages;

        public ExtendedDocument(IAboutDocument document, Linkage[] linkages)
        {
            this.m_document = document;
            this.m_linkages = linkages;
        }

        public string Get(string name)
        {
            int dot = name.IndexOf('.');
            // A dot at index 0 or no dot at all skips the linkages, so ".f" and "f" go straight to
            // the wrapped document.
            if (dot > 0)
            {
                foreach (Linkage link in m_linkages)
                {
                    if (link.LinkageName == name.Substring(0, dot))
                    {
                        // For "A.x" with a linkage named A, column is the position of x in
                        // FieldNames. An unknown column gives null even when the row is found.
                        int column = System.Array.IndexOf(link.AuxTable.FieldNames, name.Substring(dot + 1));
                        string[] row = link.AuxTable.Find(link.Key, m_document.Get(link.ForeignKeyFieldName));
                        return (row == null || column < 0) ? null : row[column];
                    }
                }
            }
            // A qualified name that matched no linkage is first tried whole, then as the part
            // after the dot. So "L.f" still finds a plain field f.
            return m_document.Get(name) ?? (dot > 0 ? m_document.Get(name.Substring(dot + 1)) : null);
        }

        /// <summary>
        /// 内側のフィールドと、結合先の行の "テーブル名.フィールド名" のフィールド
        /// </summary>
        public List<IAboutField> Fields
        {
            get
            {
                // Copies the wrapped list, so adding joined fields never changes the wrapped
                // document. Null cells are left out, and a missing row adds nothing.
                List<IAboutField> fields = new List<IAboutField>(m_document.Fields);
                foreach (Linkage link in m_linkages)
                {
                    string[] row = link.AuxTable.Find(link.Key, m_document.Get(link.ForeignKeyFieldName));
                    for (int i = 0; row != null && i < row.Length; i++)
                    {
                        if (row[i] != null)
                        {
                            fields.Add(new CommonInternalField(link.LinkageName + "." + link.AuxTable.FieldNames[i], row[i]));
                        }
                    }
                }
                return fields;
            }
        }

        public List<IAboutField> GetFields(string name)
        {
            // Filters the full Fields list, so joined fields are found too, at the cost of one
            // table lookup per linkage on every call.
            return Fields.FindAll(f => f.Name == name);
        }

        public void Add(IAboutField field)
        {
            m_document.Add(field);
        }

        public List<IAboutBinaryFile> GetFiles()
        {
            return m_document.GetFiles();
        }
    }
}
