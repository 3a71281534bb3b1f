/*
 * Answers searches for the index manager by calling the mail server twice. The first call is a
 * message search against the configured QueryUri, whose entries are only written to the debug log.
 * The second is a contact list export, whose XML becomes the returned BlaynMailResponse. Query and
 * QueryXZ both follow this path, and Query alone tolerates a null search response. The row count
 * is the index manager's Rows, which CreateSearcher(int) sets.
 */
using System;

using AboutIndexManager;
using AboutPlugin;
using AboutUtil;

namespace AboutBlaynMail
{
	public class BlaynMailSearcher : SimpleSearcher
	{
		int m_offset;
		public BlaynMailSearcher(SimpleIndexManager indexManager)
			: base(indexManager) {
		}

		/// <summary>
		/// インデックスを検索して結果を返す
		/// </summary>
		/// <param name="text">クエリー文字列</param>
		/// <param name="sortText">ソート文字列</param>
		/// <param name="reverse">逆順</param>
		/// <returns>IResponse クラスのインスタンス</returns>
		public virtual IAboutResponse QueryXZ(string text, string sortText, Boolean reverse) {
			// クエリを作成する
			string query = ((text == "*:*") ? null : text);
			BlaynMailIndexManager indexManager = m_indexManager as BlaynMailIndexManager;
			// The raw text, including *:*, goes to the search call; only the export below uses the
			// query that is null for everything.
			BlaynMailSearchContactListResponse response = indexManager.BlaynMailSession.SearchMessage(
				indexManager.Settings.QueryUri,
				text);

			for (int i = 0; i < response.Count; ++i) {
				// Every key/value pair of every entry is logged at Debug level for tracing; none
				// of it reaches the returned response.
				LogWriter.Write(LogLevel.Debug, string.Format("BlaynMailSearcher -->  entry= {0}",i), "AboutBlaynMail.BlaynMailSearcher.QueryXZ");
				BlaynMailContactEnrty entry = response.GetEntry(i);
				for (int j = 0; j < entry.Count; ++j) {
					string value = entry.GetKeyValue(j).ToString();
					LogWriter.Write(LogLevel.Debug, value, "AboutBlaynMail.BlaynMailSearcher.QueryXZ");
				}
			}
			// The export starts at offset 0 and asks for Rows records, so only the first page
			// comes back.
			string xml = indexManager.BlaynMailSession.ExportContactList(query, sortText, 0, indexManager.Rows, reverse);
			return new BlaynMailResponse(m_indexManager as BlaynMailIndexManager, xml, 0, query, 0, sortText, indexManager.Rows, reverse);
		}

		/// <summary>
		/// インデックスを検索して結果を返す
		/// </summary>
		/// <param name="text">クエリー文字列</param>
		/// <param name="sortText">ソート文字列</param>
		/// <param name="reverse">逆順</param>
		/// <returns>IResponse クラスのインスタンス</returns>
		public override IAboutResponse Query(string text, string sortText, Boolean reverse) {
			// クエリを作成する
			string query = ((text == "*:*") ? null : text);
			BlaynMailIndexManager indexManager = m_indexManager as BlaynMailIndexManager;
			BlaynMailSearchContactListResponse response = indexManager.BlaynMailSession.SearchMessage(
				indexManager.Settings.QueryUri,
				text);

			// Skips the debug dump when the search returns nothing; the export still runs.
			if (response != null) {
				for (int i = 0; i < response.Count; ++i) {
					LogWriter.Write(LogLevel.Debug, string.Format("BlaynMailSearcher -->  entry= {0}", i), "AboutBlaynMail.BlaynMailSearcher.Query");
					BlaynMailContactEnrty entry = response.GetEntry(i);
					for (int j = 0; j < entry.Count; ++j) {
						string value = entry.GetKeyValue(j).ToString();
						LogWriter.Write(LogLevel.Debug, value, "AboutBlaynMail.BlaynMailSearcher.Query");
					}
				}
			}
			string xml = indexManager.BlaynMailSession.ExportContactList(query, sortText, 0, indexManager.Rows, reverse);
			return new BlaynMailResponse(m_indexManager as BlaynMailIndexManager, xml, 0, query, 0, sortText, indexManager.Rows, reverse);
		}
	}
}
