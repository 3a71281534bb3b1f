/*
 * Wraps the field list taken from another document so fields can be looked up by name, replaced or
 * added. New text fields are built through the index manager given at construction.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
    public class DocumentCommandDocument : IAboutDocument
    {
        protected IAboutIndexManager m_indexManager;

        public DocumentCommandDocument(IAboutIndexManager im, IAboutDocument doc)
        {
            Fields = doc.Fields;
            m_indexManager = im;
        }

        /// <summary>
        /// Only the first field with this name is replaced, because FindIndex stops at the first
        /// match, so later duplicates stay. With no match the new field is appended. The field is
        /// always stored and analyzed.
        /// </summary>
        public void Update(string name, string value)
        {
            IAboutField f = m_indexManager.CreateField(name, value, AboutPlugin.DocumentField.FieldStore.YES, AboutPlugin.DocumentField.FieldIndex.ANALYZED);
            int i = Fields.FindIndex(T => T.Name == name);
            if (i == -1)
            {
                Fields.Add(f);
                return;
            }

            Fields[i] = f;
        }

        /// <summary>
        /// Returns the first match's value, or null when no field has the name. GetFields returns
        /// every match.
        /// </summary>
        public string Get(string name)
        {
            IAboutField f = Fields.Find(T => T.Name == name);
            if (f == null)
            {
                return null;
            }

            return f.Value;
        }

        public List<IAboutField> Fields { get; set;}

        public List<IAboutField> GetFields(string name)
        {
            return Fields.FindAll(T => T.Name == name);
        }

        public void Add(IAboutField field)
        {
            Fields.Add(field);
        }

        /// <summary>
        /// Keeps the fields that are also binary files, in their order in Fields.
        /// </summary>
        public List<IAboutBinaryFile> GetFiles()
        {
            List<IAboutBinaryFile> files = new List<IAboutBinaryFile>();
            foreach (IAboutField each in Fields)
            {
                if (each is IAboutBinaryFile)
                {
                    files.Add(each as IAboutBinaryFile);
                }
            }

            return files;
        }

    }
}
