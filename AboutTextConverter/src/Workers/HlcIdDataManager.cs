/*
 * Keeps a persistent mapping from hash keys to sequential formatted IDs in a file under the config
 * manager's writable path. Load must run first: it reads each line of the form number,hash,id,
 * decrypted first when Encrypt is set, into an in-memory list. GetOrCreateId returns the ID
 * already stored for a hash, or assigns the number after the current maximum, formats it with
 * IdFormat, adds it to the list and appends it to the file. The file is only ever appended to, and
 * Dispose clears just the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AboutPlugin;
using AboutUtil;

namespace AboutTextConverter.Workers
{
    public class HlcIdDataManager : IDisposable
    {
        private List<HlcIdRecord> m_hlcIdRecords;
        private readonly string m_idFormat;
        private readonly string m_filePath;
        private readonly bool m_encrypt;

        public HlcIdDataManager(IAboutConfigManager configManager, HlcIdConverterSettings settings )
        {
            m_idFormat = settings.IdFormat;
            m_encrypt = settings.Encrypt;
            // Output is combined with WriteablePath, so a relative Output lands under it while an
            // absolute one is used as given.
            m_filePath = Path.GetFullPath( Path.Combine( configManager.WriteablePath, settings.Output ) );
        }

        #region Load, Init etc
        public void Load()
        {
            // Reloading replaces the list; a missing or empty file leaves it empty.
            m_hlcIdRecords = new List<HlcIdRecord>();
            if( File.Exists( m_filePath ) == false ) return;

            var lines = File.ReadAllLines(m_filePath, System.Text.Encoding.UTF8);
            if( lines.Any() == false ) return;

            foreach (var line in lines)
            {
                if(string.IsNullOrEmpty(line)) continue;

                // recover
                var newLine = line;
                if(m_encrypt)
                {
                    newLine = TextEncrypter.DecryptString(newLine);
                }

                var items = newLine.Split( ',' );
                // Lines with fewer than three comma-separated items are skipped and items past the
                // third are ignored; a non-numeric first item makes int.Parse throw and aborts the
                // load.
                if( items.Length <= 2 ) continue;
                var r = new HlcIdRecord
                {
                    Number = int.Parse(items[0]),
                    Hashkey = items[1],
                    Id = items[2],
                };
                m_hlcIdRecords.Add(r);
            }
        }

        private void AppendNewIdToFile(long num, string hash, string id)
        {
            // With Encrypt set the whole line, commas included, is encrypted, matching how Load
            // decrypts before splitting.
            var line = string.Format( "{0},{1},{2}", num, hash, id );
            if(m_encrypt)
            {
                line = TextEncrypter.EncryptString(line);
            }
            line += "\r\n";
            try
            {
                File.AppendAllText(m_filePath, line, System.Text.Encoding.UTF8);
            }
            catch ( Exception e )
            {
                LogWriter.WriteException(
                    "登録に失敗しました。" + line,
                    e,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                        MethodBase.GetCurrentMethod().Name));
                // Rethrown after logging so that CreateNewId can retry the write.
                throw;
            }
        }

        // 新規でID作成
        private string CreateNewId(string hash)
        {
            // 現状、1件目は「1」から始まります。
            // 変更したい場合は強制定数かconfig追加で対応下さい
            long nextNumber = 1;
            if (m_hlcIdRecords != null
                && m_hlcIdRecords.Count > 0)
            {
                // The next number is one past the largest number so far, not the count, so gaps
                // remain: numbers 1, 2 and 5 give 6, which format "000000" turns into "000006".
                nextNumber = m_hlcIdRecords.Select(s => s.Number).Max() + 1;
            }
            var record = new HlcIdRecord
            {
                Number = nextNumber,
                Hashkey = hash,
                Id = nextNumber.ToString(m_idFormat),
            };
            if (m_hlcIdRecords == null)
            {
                m_hlcIdRecords = new List<HlcIdRecord>();
            }
            // The record is added in memory before writing, so it stays usable in this run even if
            // both writes fail.
            m_hlcIdRecords.Add(record);

            // 2回まで試行
            for( var i = 0; i < 2; ++i )
            {
                try
                {
                    AppendNewIdToFile(record.Number, record.Hashkey, record.Id);
                }
                catch( Exception e )
                {
                    if(i == 0)
                    {
                        LogWriter.WriteException(
                            "ファイル書き込みに失敗しました。リトライします。",
                            e,
                            string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                MethodBase.GetCurrentMethod().Name));
                    }
                    else
                    {
                        break;
                    }
                    continue;
                }
                break;
            }

            return record.Id;
        }
        #endregion Load, Init etc

        /// <summary>
        /// Idを新規作成、または取得(登録済)を行います。
        /// </summary>
        /// <param name="hash">HASHコード</param>
        /// <returns></returns>
        public string GetOrCreateId(string hash)
        {
            var id = FindIdByHash(hash);
            if(!string.IsNullOrEmpty(id)) return id;
            // Looking up first means a hash keeps the same ID once it has been recorded.
            return CreateNewId( hash );
        }

        /// <summary>
        /// 登録済のデータからHASHコードで検索します。
        /// </summary>
        /// <param name="hash">HASHコード</param>
        /// <returns></returns>
        public string FindIdByHash(string hash)
        {
            if(m_hlcIdRecords == null || m_hlcIdRecords.Count < 1 )
                return null;
            // The first record with an equal hash wins; the empty string is a valid key like any
            // other.
            var find = m_hlcIdRecords.Find(s => s.Hashkey == hash);
            return (find != null) ? find.Id : null;
        }

        #region Dispose
        public void Dispose()
        {
            // Only the in-memory list is cleared; the file is left as it is.
            if( m_hlcIdRecords != null ) m_hlcIdRecords.Clear();
        }

        #endregion Dispose
    }

    /// <summary>
    /// One line of the ID file: sequence number, hash key and formatted ID.
    /// </summary>
    public class HlcIdRecord
    {
        public long Number { get; set; }
        public string Hashkey { get; set; }
        public string Id { get; set; }
    }
}
