/*
 * Index manager that adds only CsvSearcher creation on top of SimpleIndexManager's loading.
 */
using AboutPlugin;

namespace AboutIndexManager
{
    public class CsvIndexManager : SimpleIndexManager
    {
        public override void Load(string path, AboutPlugin.IAboutConfigManager manager, IndexManagerSettings settings, string field)
        {
            // Config Load
            base.Load(path, manager, settings, field);
        }

        /// <summary>検索オブジェクトとして使うことができるファイルシステムのインデックスディレクトリのインスタンスを返します。</summary>
        public override AboutPlugin.IAboutSearcher CreateSearcher()
        {
            return new CsvSearcher(this);
        }

        /// <summary>検索オブジェクトとして使うことができるファイルシステムのインデックスディレクトリのインスタンスを返します。</summary>
        /// <param name="rows">検索結果を返す最大件数を指定してください。</param>
        public override AboutPlugin.IAboutSearcher CreateSearcher(int rows)
        {
            // Stores rows on the manager's Rows rather than passing it to the searcher, so the
            // value also applies to searchers created later.
            Rows = rows;
            return new CsvSearcher(this);
        }
    }


}
