/*
 * A field value holder whose properties can be set only by its constructors or a derived class.
 * The constructor taking string values copies each argument it receives. The other constructors
 * fix Index to ANALYZED, Store to YES and Value to an empty string.
 */
using System;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// 文書フィールドのプロパティおよびメソッドを定義する
    /// </summary>
    public class SimpleFiled : IAboutField
    {

        protected SimpleIndexManager m_indexManager;

        /// <summary>
        /// Defaults for derived classes: analyzed, stored and an empty value, while Name stays null
        /// and OmitTermFreqAndPositions stays false.
        /// </summary>
        protected SimpleFiled()
        {
            Index = DocumentField.FieldIndex.ANALYZED;
            Store = DocumentField.FieldStore.YES;
            Value = "";
        }

        /// <summary>
        /// SimpleIndexManager.CreateField reaches this constructor, and its four-argument overload
        /// always passes false for o.
        /// </summary>
        public SimpleFiled(SimpleIndexManager indexManager, string n, string v, DocumentField.FieldStore s, DocumentField.FieldIndex i, bool o)
        {
            m_indexManager = indexManager;
            Name = n;
            Value = v;
            Index = i;
            Store = s;
            OmitTermFreqAndPositions = o;
        }

        public SimpleFiled(SimpleIndexManager indexManager, string n, byte[] v, DocumentField.FieldStore s)
        {
            m_indexManager = indexManager;
            Name = n;
            Index = DocumentField.FieldIndex.ANALYZED;
            Store = DocumentField.FieldStore.YES;
            Value = "";
        }

        public SimpleFiled(SimpleIndexManager indexManager, string n, string path, string filename, DocumentField.FieldStore s)
        {
            m_indexManager = indexManager;
            Name = n;
            Index = DocumentField.FieldIndex.ANALYZED;
            Store = DocumentField.FieldStore.YES;
            Value = "";
        }

        public SimpleFiled(SimpleIndexManager indexManager, string n, byte[] v, string filename, DateTime t, int size, DocumentField.FieldStore s)
        {
            Index = DocumentField.FieldIndex.ANALYZED;
            Store = DocumentField.FieldStore.YES;
            Value = "";
        }

        #region IAboutField メンバ

        /// <summary>
        /// フィールド名
        /// </summary>
        public virtual string Name { get; protected set; }

        /// <summary>
        /// フィールド値
        /// </summary>
        public virtual string Value { get; protected set; }

        /// <summary>
        /// フィールドの索引状態を返す
        /// </summary>
        public virtual DocumentField.FieldIndex Index { get; protected set; }

        /// <summary>
        /// フィールドの格納状態を返す
        /// </summary>
        public virtual DocumentField.FieldStore Store { get; protected set; }

        /// <summary>
        /// フィールドの種類を返す
        /// </summary>
        public virtual AboutFieldType Type { get; protected set; }

        #endregion

        /// <summary>
        /// 分かち書きを行わない
        /// </summary>
        public virtual bool OmitTermFreqAndPositions { get; protected set; }
    }
}
