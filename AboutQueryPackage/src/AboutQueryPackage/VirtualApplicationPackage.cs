/*
 * Makes a directory containing queryindexpackage-settings.txt load as a QueryIndexPackage instead
 * of the base application type. It also supplies the document count those packages share.
 */
using System;

using AboutPlugin;
using AboutUtil;

namespace AboutQueryPackage
{
	/// <summary>
	/// 書庫プログラムの一覧で看過を行うオブジェクトのクラス。
	/// </summary>
	public class VirtualApplicationPackage : ApplicationPackage
	{
		/// <summary>
		/// Loads the application.
		/// </summary>
		/// <param name="path">Path.</param>
		protected override IAboutPlugin LoadApplication(string path)
		{
			IAboutPlugin app = null;
			if (this.configManager.Exists(String.Concat(path, "/queryindexpackage-settings.txt")))
			{
				QueryIndexPackage appQuery = new QueryIndexPackage();
				app = appQuery;
				// The package joins the list before Load runs, so it stays listed even if loading
				// throws.
				applications.Add(app);
				appQuery.Load(path);
			}
			else
			{
				app = base.LoadApplication(path);
			}
			return app;
		}

		/// <summary>
		/// 看過した件数を返します。
		/// </summary>
		/// <param name="indexManager">索引管理オブジェクト</param>
		/// <param name="query">索引情報で構成された看過</param>
		/// <returns>看過されたドキュメント件数</returns>
		internal static int GetDocumentCount(IAboutIndexManager indexManager, string query)
		{
			// An empty or null query counts as zero without searching.
			if (String.IsNullOrEmpty(query))
			{
				return 0;
			}
			return indexManager.CreateSearcher().Query(query, "", false).NumFound;
		}
	}
}
