using System.Collections.Generic;

using AboutPlugin;
using AboutUtil;

namespace AboutQueryPackage
{
	/// <summary>
	/// 索引適用情報を格納するクラス。
	/// </summary>
	public class QueryIndexPackageSettings
	{
		/// <summary>
		/// 書庫構成の名前。
		/// </summary>
		public string Name;

		/// <summary>
		/// 書庫構成で表示するイメージ。<br />
		/// 見つからない場合は、インストールディレクトリに配置されているイメージを表示する。
		/// </summary>
		public string Image;

		/// <summary>
		/// プラグインに使用するプログラム。
		/// </summary>
		public PluginModule Module;

		/// <summary>
		/// 書庫構成を定義する索引情報。
		/// </summary>
		public string QueryOption;

		/// <summary>
		/// 子の書庫構成を作成するのに利用する情報。
		/// デフォルトの場合は、インインストールディレクトリにある書庫など利用する。
		/// </summary>
		public List<QueryPackageSource> Packages;

		/// <summary>
		/// 子の書庫構成を作成するのに利用する情報。
		/// </summary>
		public List<QueryNodeSource> Nodes;

		/// <summary>
		/// 標準と詳細の切替え時に表示する状態。
		/// </summary>
		public LibraryDisplayedStatus DisplayedStatus;

		/// <summary>
		/// 件数を表示させない場合は<c>true</c>、それ以外は<c>false</c>。
		/// </summary>
		public bool NoCounting; // 件数を0とみなす
	}
}
