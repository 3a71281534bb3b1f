/*
 * Wraps one parsed row (FlatFileData) as an IAboutDocument whose fields pair each header name with
 * the row value stored under the matching 1-based "ColumnN" key. The constructor builds the field
 * list once, and Get and GetFields then search it by name, ignoring case under the current
 * culture. FlatFileDataField is an immutable name/value pair that reports the same text type,
 * index and store settings for every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AboutPlugin;

namespace AboutWpfControl.Workers
{
    public class FlatFileDataDocument : IAboutDocument
    {
        //========================================
        // メンバー
        //========================================

        /// <summary>
        /// データ格納ディクショナリ
        /// </summary>
        private readonly FlatFileData m_data;

        /// <summary>
        /// 項目インスタンス格納リスト
        /// </summary>
        private readonly List<IAboutField> m_fields = null;

        //========================================
        // コンストラクタ
        //========================================

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="headers">ヘッダー項目</param>
        public FlatFileDataDocument(FlatFileData data, IList<string> headers)
        {
            this.m_data = data;
            this.m_fields = new List<IAboutField>();

            // データ項目作成
            for (int i = 0; i < headers.Count(); i++)
            {
                // Header position i maps to key "Column{i+1}", the same 1-based keys the reader
                // writes, so the first header (i = 0) reads "Column1"; when the row has fewer
                // columns than headers, the indexer returns null for the missing keys and that
                // field's value is null.
                string key = string.Format(FlatFileData.COLUMN_NAME_FORMAT, i + 1);
                // Fields are built by walking the headers, so columns beyond the header count stay
                // in the row data but never become fields of the document.
                m_fields.Add(new FlatFileDataField(headers[i], data[key]));
            }
        }

        /// <summary>
        /// 指定された項目の最初の値を取得する。
        /// </summary>
        /// <param name="name">取得したい値の項目名。</param>
        /// <returns>指定された項目に関連づけられている値。または存在しない項目名ならnull。</returns>
        public string Get(string name)
        {
            // Find stops at the first match, so when two headers share a name, differing at most
            // in case, only the earlier one's value comes back here; GetFields returns them all.
            var field = m_fields.Find((s) => s.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));

            if (field != null)
            {
                return field.Value;
            }

            return null;
        }


        /// <summary>
        /// このドキュメントに含まれる項目のリスト。
        /// </summary>
        public List<IAboutField> Fields
        {
            get { return m_fields; }
        }

        /// <summary>
        /// 指定したフィールド名の一致する項目を取得する
        /// </summary>
        /// <param name="name">項目名</param>
        /// <returns></returns>
        public List<IAboutField> GetFields(string name)
        {
            if (m_fields != null)
            {
                // FindAll returns an empty list, not null, when no header matches the name.
                return m_fields.FindAll((s) => s.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            }
            return null;
        }

        public void Add(IAboutField field) {
        }

        /// <summary>
        /// このドキュメントに関連づけられている添付ファイルのコンテンツを取得する。
        /// </summary>
        /// <returns>添付ファイルのデータ。または添付ファイルが1つもないならnull。</returns>
        public List<IAboutBinaryFile> GetFiles()
        {
            return null;
        }
    }

    public class FlatFileDataField : IAboutField
    {
        //========================================
        // メンバー定義
        //========================================

        /// <summary>
        /// 項目名
        /// </summary>
        private readonly string m_key;

        /// <summary>
        /// 項目値
        /// </summary>
        private readonly string m_value;

        //========================================
        // プロパティ
        //========================================

        public string Name
        {
            get { return m_key; }
        }

        public string Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// Index, Store, Type and OmitTermFreqAndPositions return constants, so every field of
        /// every row carries the same settings whatever its header or value.
        /// </summary>
        public DocumentField.FieldIndex Index
        {
            get { return DocumentField.FieldIndex.UnIndexed; }
        }

        public DocumentField.FieldStore Store
        {
            get { return DocumentField.FieldStore.UnStored; }
        }

        public AboutFieldType Type
        {
            get { return AboutFieldType.TEXT; }
        }

        public bool OmitTermFreqAndPositions
        {
            get { return false; }
        }

        //========================================
        // コンストラクタ
        //========================================

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="key">項目名</param>
        /// <param name="value">項目値</param>
        public FlatFileDataField(string key, string value)
        {
            this.m_key = key;
            this.m_value = value;
        }
    }
}
