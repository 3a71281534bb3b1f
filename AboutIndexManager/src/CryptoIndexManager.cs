/*
 * Holds the settings that drive CryptoDocument's field rules, and one Rijndael cipher shared by
 * every document and searcher this manager creates. Load reads the optional settings file, chooses
 * the passcode, and derives the key and IV last. Encrypt and Decrypt depend on that key, so Load
 * must come first. The factory methods bind CryptoDocument, CryptoField and CryptoSearcher to this
 * instance, so all of them see the same settings and key.
 */
using Lucene.Net.Documents;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace AboutIndexManager
{
    /// <summary>
    /// Read from cryptoindexmanager-settings.txt. Any list may be absent, which disables its rule.
    /// An empty PassCode keeps the built-in passcode.
    /// </summary>
    public class CryptoIndexManagerSettings
    {
        public List<IndexField> CryptoFields;
        public List<IndexField> IgnoreWriteFields;
        public List<IndexField> IgnoreReadFields;
        public List<IndexField> ModifyWriteFields;
        public List<IndexField> ModifyReadFields;
        public string PassCode;

    }

    /// <summary>
    /// Name is the logical name used by callers and in queries, and Key is the physical Lucene
    /// field name.
    /// </summary>
    public class IndexField
    {
        public string Name;
        public string Key;
    }

    class CryptoIndexManager : FileSystemIndexManager
    {

        private CryptoIndexManagerSettings m_settings = null;

        private AboutPlugin.IAboutConfigManager m_configManager;


        public CryptoIndexManagerSettings CryptoIndexManagerSettings
        {
            get { return m_settings; }
        }

        /// <summary>
        /// When the settings file is missing, an empty settings object is used, so every field rule
        /// is off but the cipher is still keyed.
        /// </summary>
        public override void Load(string path, AboutPlugin.IAboutConfigManager manager, AboutPlugin.IndexManagerSettings settings, string field)
        {
            // Config Load
            base.Load(path, manager, settings, field);
            m_configManager = manager;

            // Setting File Load
            m_passcode = "{00000000-0000-0000-0000-000000000000}";
            if (manager.Exists("cryptoindexmanager-settings.txt") == true)
            {
                m_settings = (CryptoIndexManagerSettings)manager.Deserialize(typeof(CryptoIndexManagerSettings), "cryptoindexmanager-settings.txt");
                if(string.IsNullOrEmpty(m_settings.PassCode) == false)
                {
                    m_passcode = m_settings.PassCode;
                }
            }
            else
            {
                m_settings = new CryptoIndexManagerSettings();
            }

            GenerateKeyFromPassword(m_passcode);
        }

        public override AboutPlugin.IAboutSearcher CreateSearcher()
        {
            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.DEBUG, "CreateSearcher Start", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            // Passes the base's databasePath, defaultField and rowCount to the searcher.
            CryptoSearcher s = new CryptoSearcher(this, databasePath, defaultField, rowCount);

            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.DEBUG, "CreateSearcher End", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            return s;


        }

        public override AboutPlugin.IAboutSearcher CreateSearcher(int rows)
        {
            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.DEBUG, "CreateSearcher Start", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            // Uses rows instead of rowCount for this searcher only. The manager's own rowCount is
            // unchanged.
            CryptoSearcher s = new CryptoSearcher(this, databasePath, defaultField, rows);

            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.DEBUG, "CreateSearcher End", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            return s;
        }

        public override AboutPlugin.IAboutField CreateField(string n, string v, AboutPlugin.DocumentField.FieldStore s, AboutPlugin.DocumentField.FieldIndex i)
        {
            return new CryptoField(n, v, s, i);
        }

        public override AboutPlugin.IAboutField CreateField(string n, string v, AboutPlugin.DocumentField.FieldStore s, AboutPlugin.DocumentField.FieldIndex i, bool o)
        {
            return new CryptoField(n, v, s, i, o);
        }

        public override AboutPlugin.IAboutDocument CreateDocument()
        {
            return new CryptoDocument(this);
        }

        private RijndaelManaged m_aes = null;
        private string m_passcode;

        /// <summary>
        /// Takes key and IV one after the other from a single PBKDF2 stream with 1000 iterations.
        /// With RijndaelManaged's default 256-bit key and 128-bit block, that is 32 key bytes
        /// followed by 16 IV bytes. The same passcode always yields the same key and IV, which is
        /// what lets values written in earlier runs be decrypted.
        /// </summary>
        private void GenerateKeyFromPassword(string password)
        {
            m_aes = new RijndaelManaged();

            byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                       0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                       0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                       0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, salt);
            key.IterationCount = 1000;

            m_aes.Key = key.GetBytes(m_aes.KeySize / 8);
            m_aes.IV = key.GetBytes(m_aes.BlockSize / 8);
        }

        /// <summary>
        /// Created lazily on first use and then reused, since each call handles a whole value with
        /// TransformFinalBlock.
        /// </summary>
        private ICryptoTransform m_decryptor;
        private ICryptoTransform m_encryptor;

        /// <summary>
        /// Encrypts the UTF-8 bytes. With the default padding, the output is rounded up to whole
        /// 16-byte blocks, so a 5-byte "hello" gives 16 bytes and a 16-byte input gives 32.
        /// </summary>
        public byte[] Encrypt(string sourceString)
        {
            // 暗号化するためのオブジェクトを作成
            if (m_encryptor == null)
            {
                m_encryptor = m_aes.CreateEncryptor();
            }

            // 暗号化する文字列を byte配列に変換
            byte[] strBytes = Encoding.UTF8.GetBytes(sourceString);

            // 暗号化された byte[]
            return m_encryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);

        }

        /// <summary>
        /// Expects bytes produced by Encrypt under the same passcode, and returns the UTF-8 text
        /// that was encrypted.
        /// </summary>
        public string Decrypt(byte[] strBytes)
        {
            // 復号化するためのオブジェクトを作成
            if (m_decryptor == null)
            {
                m_decryptor = m_aes.CreateDecryptor();
            }

            byte[] decryptBytes = m_decryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);

            return Encoding.UTF8.GetString(decryptBytes);

        }

    }

}
