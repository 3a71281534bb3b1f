/*
 * Stores selected fields of a Lucene document as ciphertext and reverses this on read, using the
 * field lists in the owning CryptoIndexManager's settings. Add applies the write rules in a fixed
 * order: encrypt, then drop, then rename, then the base add. Get and Fields apply the read rules
 * in a matching order: ignore, decrypt, rename, and finally plain output. Every list may be null,
 * and a null list just skips its rule. The manager's Load must have run first, because it creates
 * both the settings object and the cipher that Encrypt and Decrypt delegate to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Documents;

namespace AboutIndexManager
{

    class CryptoDocument : FileSystemDocument
    {
        /// <summary>
        /// Owner that supplies the settings lists and the shared cipher. Only the public
        /// constructor sets it.
        /// </summary>
        protected CryptoIndexManager m_indexManager;

        public CryptoDocument(CryptoIndexManager indexManager)
        {
            m_indexManager = indexManager;
        }



        /// <summary>
        /// Leaves m_indexManager null, so Add, Get and Fields cannot be used on an instance built
        /// this way, because all of them read the manager's settings.
        /// </summary>
        private CryptoDocument()
        {

        }

        /// <summary>
        /// Wraps raw Lucene fields as CryptoField, so the fields made here carry the settable Name
        /// that the rename rule in Add assigns.
        /// </summary>
        protected override AboutPlugin.IAboutField CreateField(Field f)
        {
            return new CryptoField(f);
        }

        /// <summary>
        /// A CryptoFields match returns early only when the field is stored (STORE or
        /// COMPRESSED_AND_STORE) and is a FileSystemField. Such a field never reaches the ignore or
        /// rename lists. Any other field falls through, including a crypto match that is not
        /// stored.
        /// </summary>
        public override void Add(AboutPlugin.IAboutField field)
        {

            if (m_indexManager.CryptoIndexManagerSettings.CryptoFields != null)
            {
                // Matches on the field's logical Name, and the entry's Key names the physical
                // field that holds the ciphertext. For example, with an entry {Name="body",
                // Key="body_enc"}, the field body="abc" becomes a stored binary field body_enc
                // holding the encrypted bytes, plus an unstored index entry under body.
                var f = m_indexManager.CryptoIndexManagerSettings.CryptoFields.Find(s => s.Name == field.Name);

                if (f != null)
                {

                    if (field.Store == AboutPlugin.DocumentField.FieldStore.STORE || field.Store == AboutPlugin.DocumentField.FieldStore.COMPRESSED_AND_STORE)
                    {
                        if (field is FileSystemField)
                        {

                            // 検索対象の暗号フィールドを追加
                            var newField = new Field(f.Key, Encrypt(field.Value), Field.Store.YES);
                            // The ciphertext is only stored, never indexed. The plain copy below,
                            // if any, is indexed but not stored, so the plain text is never kept
                            // as a stored value.
                            Document.Add(newField);


                            // 検索対象のフィールドを追加
                            if (field.Index == AboutPlugin.DocumentField.FieldIndex.INDEX || field.Index == AboutPlugin.DocumentField.FieldIndex.INDEX_AND_TOKENIZED)
                            {
                                // With term vectors, positions and offsets are recorded. Otherwise
                                // the caller's OmitTermFreqAndPositions setting is applied
                                // instead.
                                if (postionOffsets == true)
                                {
                                    newField = new Field(field.Name, field.Value, Field.Store.NO, LuceneIndex(field.Index), Field.TermVector.WITH_POSITIONS_OFFSETS);
                                    Document.Add(newField);

                                }
                                else
                                {
                                    newField = new Field(field.Name, field.Value, Field.Store.NO, LuceneIndex(field.Index));
                                    newField.SetOmitTermFreqAndPositions(field.OmitTermFreqAndPositions);
                                    Document.Add(newField);
                                }
                            }

                            // Returning here stops base.Add from adding the same field a second
                            // time in plain, stored form.
                            return;
                        }
                    }

                }
            }

            // A field named here is dropped completely: it is neither stored nor indexed.
            if (m_indexManager.CryptoIndexManagerSettings.IgnoreWriteFields != null)
            {
                if (m_indexManager.CryptoIndexManagerSettings.IgnoreWriteFields.Exists(s => s.Name == field.Name) == true)
                {
                    return;
                }
            }

            // Whichever branch runs, the field handed to base.Add is a CryptoField whose Name is
            // the entry's Key.
            if (m_indexManager.CryptoIndexManagerSettings.ModifyWriteFields != null)
            {
                var f = m_indexManager.CryptoIndexManagerSettings.ModifyWriteFields.Find(s => s.Name == field.Name);

                if(f != null)
                {
                    var cf = field as CryptoField;
                    // An existing CryptoField is renamed in place, so the caller's own object is
                    // changed as well.
                    if (cf != null)
                    {
                        cf.Name = f.Key;

                    }
                    else
                    {
                        var ff = field as FileSystemField;

                        if (ff != null)
                        {
                            cf = new CryptoField(ff.Field);
                            cf.Name = f.Key;

                        }else
                        {
                            // A field that is not a FileSystemField is rebuilt from name, value,
                            // store and index only.
                            cf = new CryptoField(f.Key, field.Value, field.Store, field.Index);
                            
                        }

                    }

                    field = cf;
                }

            }

            base.Add(field);


        }



        /// <summary>
        /// Applies the read rules by the requested logical name. An ignored field returns null,
        /// even if it is present in the document.
        /// </summary>
        public override string Get(string name)
        {

            if (m_indexManager.CryptoIndexManagerSettings.IgnoreReadFields != null)
            {
                if (m_indexManager.CryptoIndexManagerSettings.IgnoreReadFields.Exists(s => s.Name == name) == true)
                {
                    return null;
                }
            }

            if (m_indexManager.CryptoIndexManagerSettings.CryptoFields != null)
            {
                var f = m_indexManager.CryptoIndexManagerSettings.CryptoFields.Find(s => s.Name == name);

                // Reads the binary value stored under Key and decrypts it. If nothing is stored
                // under Key, the result is null rather than an exception.
                if (f != null)
                {
                    // 復号化
                    var b = Document.GetBinaryValue(f.Key);

                    if (b == null)
                    {
                        return null;
                    }

                    return Decrypt(b);

                }
            }

            if (m_indexManager.CryptoIndexManagerSettings.ModifyReadFields != null)
            {

                var f = m_indexManager.CryptoIndexManagerSettings.ModifyReadFields.Find(s => s.Name == name);

                // Redirects the read. For example, with {Name="title", Key="t1"}, Get("title")
                // returns the value stored as t1.
                if (f != null)
                {
                    return base.Get(f.Key);
                }
            }

            return base.Get(name);
        }

        /// <summary>
        /// Rebuilds the list from the physical Lucene fields. Crypto and rename entries are
        /// therefore matched by Key here, whereas Get matches them by Name, and the ignore check
        /// tests the physical name.
        /// </summary>
        public override List<AboutPlugin.IAboutField> Fields
        {
            get
            {
                List<AboutPlugin.IAboutField> fields = new List<AboutPlugin.IAboutField>();

                foreach (Field item in Document.GetFields())
                {

                    if (m_indexManager.CryptoIndexManagerSettings.IgnoreReadFields != null)
                    {
                        if (m_indexManager.CryptoIndexManagerSettings.IgnoreReadFields.Exists(s => s.Name == item.Name()) == true)
                        {
                            continue;
                        }
                    }

                    if (m_indexManager.CryptoIndexManagerSettings.CryptoFields != null)
                    {
                        var ff = m_indexManager.CryptoIndexManagerSettings.CryptoFields.Find(s => s.Key == item.Name());

                        // A decrypted field is returned under its logical Name, marked STORE with
                        // index NO.
                        if (ff != null)
                        {
                            // 復号化
                            string value = Decrypt(item.GetBinaryValue());
                            
                            // 暗号化されていたフィールド名へ戻す
                            // フィールドの物理的設定等は行なわず、実験値のみの従来フィールドで表現する
                            FileSystemField f1 = new FileSystemField(ff.Name, value, AboutPlugin.DocumentField.FieldStore.STORE, AboutPlugin.DocumentField.FieldIndex.NO);

                            fields.Add(f1);

                            continue;

                        }
                    }

                    if (m_indexManager.CryptoIndexManagerSettings.ModifyReadFields != null)
                    {

                        var f = m_indexManager.CryptoIndexManagerSettings.ModifyReadFields.Find(s => s.Key == item.Name());

                        // A renamed field goes back under its logical Name, marked STORE and
                        // INDEX.
                        if(f != null)
                        {
                            // フィールド名を読替えて返す
                            FileSystemField f1 = new FileSystemField(f.Name, item.StringValue(), AboutPlugin.DocumentField.FieldStore.STORE, AboutPlugin.DocumentField.FieldIndex.INDEX);

                            fields.Add(f1);

                            continue;

                        }

                    }

                    // 通常のフィールド出力
                    if (item.IsBinary())
                    {
                        // Binary fields that match no rule are wrapped as FileSystemFieldBinary,
                        // so their bytes are not read as text.
                        FileSystemFieldBinary fsf = new FileSystemFieldBinary(item);
                        fields.Add(fsf);

                    }
                    else
                    {
                        FileSystemField fsf = new FileSystemField(item);
                        fields.Add(fsf);
                    }


                }


                return fields;
            }

        }

        /// <summary>
        /// Delegates to the manager, so every document shares one key and the same cached
        /// transforms.
        /// </summary>
        private Byte[] Encrypt(string str)
        {
            return m_indexManager.Encrypt(str);
        }

        private string Decrypt(Byte[] data)
        {
            return m_indexManager.Decrypt(data);
        }
    }

    /// <summary>
    /// Field whose name can be replaced after construction, which Add uses for its write-side
    /// rename.
    /// </summary>
    public class CryptoField : FileSystemField
    {

        public CryptoField()
        {

        }

        public CryptoField(Field field)
            : base(field)
        {
        }

        public CryptoField(string n, string v, AboutPlugin.DocumentField.FieldStore s, AboutPlugin.DocumentField.FieldIndex i)
            : base(n, v, s, i)
        {
        }

        public CryptoField(string n, string v, AboutPlugin.DocumentField.FieldStore s, AboutPlugin.DocumentField.FieldIndex i, bool o)
            : base(n, v, s, i, o)
        {
        }

        /// <summary>
        /// Returns the assigned name once one is set, and otherwise the wrapped Lucene field's own
        /// name.
        /// </summary>
        public string Name
        {
            get
            {

                if (name == null)
                {
                    return docField.Name();
                }
                else
                {
                    return name;
                }
            }
            set
            {
                name = value;
            }
        }
    }

}
