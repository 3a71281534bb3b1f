/*
 * List-backed document with no Lucene document behind it. Fields are kept in the order they were
 * added, and lookups by name return the first match, which is how CsvFileWriter builds its rows.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutIndexManager
{
    public class CsvFileDocument : SimpleDocument
    {
        public CsvFileDocument(SimpleIndexManager indexManager) : base(indexManager) 
        {
            // The list is created here, so the null checks below only matter if Fields is replaced
            // later.
            Fields = new List<IAboutField>();
        }

        /// <summary>追加しているフィールドのうち指定した名前をもつフィールドの文字列値を返します。</summary>
        /// <param name="name">値を取得するフィールドの名前を指定します。</param>
        /// <returns>値を返します。指定した名前のフィールドが無い場合は null を返します。</returns>
        public override string Get(string name)
        {
            if (Fields == null) return null;
            // With duplicate names, the first field added wins.
            IAboutField field = Fields.Find(t => t.Name == name);
            if (field == null) return null;
            return field.Value;
        }

        /// <summary>文書にフィールド(属性情報)を追加します。</summary>
        /// <param name="field">追加するフィールドを指定します。</param>
        public override void Add(IAboutField field)
        {
            // Fields marked DONT_STORE are dropped when added, so they never reach a CSV cell.
            // Duplicates are kept.
            if (Fields == null || field.Store == DocumentField.FieldStore.DONT_STORE) return;

            Fields.Add(field);
        }

        /// <summary>文書のフィールド(属性情報)のうち指定した名前を持つフィールドを返します。</summary>
        /// <param name="name">取得するフィールドの名前を指定します。</param>
        /// <returns>該当するフィールドを返します。</returns>
        public override List<IAboutField> GetFields(string name)
        {
            if (Fields == null) return null;

            return Fields.FindAll(t => t.Name == name);
        }
        /// <summary>
        /// Returns the fields that also implement IAboutBinaryFile, in the order they were added.
        /// </summary>
        public override List<IAboutBinaryFile> GetFiles()
        {
            List<IAboutBinaryFile> files = new List<IAboutBinaryFile>();

            foreach (var f in Fields)
            {
                if (f is IAboutBinaryFile)
                {
                    files.Add(f as IAboutBinaryFile);
                }
            }

            return files;
        }
    }
}
