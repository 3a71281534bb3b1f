using System;

namespace AboutQueryPackage
{
	/// <summary>
	/// 索引適用情報（書庫）で格納されるクラス。
	/// </summary>
	public class QueryPackageSource
	{
		/// <summary>
		/// 検索オプションに付加する索引項目名。ここに指定した索引項目名で用語検索する。
		/// </summary>
		public string Type;

		/// <summary>
		/// 検索オプションに付加する用語のファイル名。ここに指定したファイル名で用語検索する。
		/// </summary>
		/// <remarks>Type要素を指定した時、この要素は使用していない。</remarks>
		public string Path;

		/// <summary>
		/// 用語検索で看過するフィルタを複数行オプションで記述したテクストファイル。
		/// </summary>
		public string Text;
	}
}
