/*
 * Collects every page of a response into one list by moving StartIndex forward page by page.
 */
using System.Collections.Generic;
using AboutPlugin;

namespace AboutQuery.Lucene
{
    /// <summary>
    /// Luceneクエリで引くデータ源（IAboutSearcher）の全行を読む。
    /// </summary>
    public static class LuceneSource
    {
        /// <summary>
        /// データ源 searcher にクエリ query を投げ、全ページの行を返す。
        /// </summary>
        public static List<IAboutDocument> Select(IAboutSearcher searcher, string query)
        {
            // Queries with no sort field and reverse set to false.
            return ReadAll(searcher.Query(query, null, false));
        }

        /// <summary>
        /// レスポンスの行を StartIndex でページを送りながら NumFound 件まで読む。
        /// </summary>
        public static List<IAboutDocument> ReadAll(IAboutResponse response)
        {
            List<IAboutDocument> docs = new List<IAboutDocument>();
            while (true)
            {
                List<IAboutDocument> page = response.Documents;
                docs.AddRange(page);
                // For example, NumFound 25 with pages of 10: StartIndex goes 0, 10, 20, the last
                // page gives 5, and the total of 25 ends the loop. An empty page also ends it.
                if (page.Count == 0 || docs.Count >= response.NumFound)
                {
                    return docs;
                }
                // This moves the caller's own response, so afterwards it points at the last page
                // read.
                response.StartIndex += page.Count;
            }
        }
    }
}
