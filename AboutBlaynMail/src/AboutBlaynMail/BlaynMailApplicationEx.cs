/*
 * Overrides the server fetch step of the base application so that list requests are paged. When
 * the active item has a Uri, SearchDocument requests pages of at most 100 records by limit and
 * offset and turns each returned node into documents. Otherwise one document pass runs with no
 * node. A failure on any single node only counts as a skip and does not stop the run.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Web;
using System.Xml.Serialization;
using Microsoft.VisualBasic.FileIO;
using AboutPlugin;
using AboutIndexManager;

namespace AboutBlaynMail
{
	internal class BlaynMailApplicationEx : BlaynMailApplication
	{
		protected override void CreateDocumentsFromBlaynMailServer(BlaynMailSession session, IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			WriteMessage(bw, 0, "サーバーからデータを取得中...");
			if (!String.IsNullOrEmpty(m_activeItem.Uri)) {
				SearchDocument(session, indexWriter, source, bw, ref result);
			} else {
				try
				{
					CreateDocumentByNode(null, session, indexWriter, source, bw, ref result);
				}
				catch (Exception ex)
				{
					// 詳細情報の取得ができなかった場合は更新しない
					++result.skipCount;
				}
			}
		}

		private void SearchDocument(BlaynMailSession session, IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result) {
			int offsetIndex = 0;
			int limitCount = m_activeItem.LimitCount;
			// Out-of-range limits fall back to 100; for example, a LimitCount of 0 or 250 both
			// page by 100.
			if (limitCount <= 0 || limitCount > 100) {
				limitCount = 100;
			}
			while (true) {
				//
				// 取得範囲を指定しながら全てのデータに対して処理を行う。
				// 終了条件は、取得（ロード）した値の件数が０件の場合が第一条件。
				// 
				string param = string.Format("access_token={0}", session.AccessToken);
				// Option is appended as is after the token, so it needs its own leading &.
				if (!string.IsNullOrEmpty(m_activeItem.Option)) {
					param += m_activeItem.Option;
				}
				param += string.Format("&limit={0}&offset={1}", limitCount, offsetIndex);
				BlaynMailBaseResponse response = session.Search(m_activeItem.Uri, param);
				if (response == null) {
					// searchにて値が存在しなかった場合
					break;
				}

				XmlNodeList nodes = response.Response.SelectNodes(m_activeItem.DocumentPath);
				if (nodes == null || nodes.Count <= 0) {
					// 検索ノード内の問い合わせに件数がない場合
					break;
				}

				// コレクションが取得できた場合は明細をドキュメント作成
				foreach (XmlNode node in nodes) {

					if (bw != null && bw.CancellationPending) {
						break;
					}

					try
					{
						CreateDocumentByNode(node, session, indexWriter, source, bw, ref result);
					}
					catch (Exception ex)
					{
						// 詳細情報の取得ができなかった場合は更新しない
						++result.skipCount;
					}
				}

				if (bw != null && bw.CancellationPending) {
					break;
				}

				// The next page starts after this one, for example offsets 0, 100, 200 with a
				// limit of 100. The loop ends only on a null response, an empty node list or
				// cancellation.
				offsetIndex += limitCount;
			}
		}
	}
}
