namespace Hammock.TransferTool.ViewModel
{
	using System.Collections.Generic;

	/// <summary>
	/// 読み込んだタグのViewModel
	/// </summary>
	public class LoadedTagsViewModel
	{
		/// <summary>
		/// エラーメッセージを取得する
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// 名刺で使える共有タグリスト
		/// </summary>
		public IEnumerable<TagViewModel> SharedTags { get; set; }

		/// <summary>
		/// 名刺で使えるマイタグリスト
		/// </summary>
		public IEnumerable<TagViewModel> MyTags { get; set; }
	}
}
