/*
 * Plain settings holder. Its fields have no defaults, so any entry missing from the source stays
 * null.
 */
namespace AboutIndexManager
{
    public class DocumentCommandIndexManagerSettings
    {
        /// <summary>データベース保管コマンドファイル</summary>
        public string DocumentCommandPath;
        /// <summary>書き込みデータベースの設定</summary>
        public string WriterConfig;
        /// <summary>読み取りデータベースの設定</summary>
        public string ReaderConfig;
    }

}
