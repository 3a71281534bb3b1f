using Hammock.TransferTool.ViewModel;
using AboutHotProfile.ApiResponse;

namespace RenroVan.Model.Extension
{
    /// <summary>
    /// ホットプロファイルの初期タグの拡張メソッド
    /// </summary>
    internal static class HotProfileDefaultTagExtension
    {
        /// <summary>
        /// ビューモデルに変換する
        /// </summary>
        public static TagViewModel ConvertToViewModel(this HotProfileDefaultTag tag)
        {
            // Default tags start selected; TagCode 1..3 (shared, public mine, private mine) maps onto
            // TagType 0..2.
            return new TagViewModel
            {
                Id = tag.Id,
                Name = tag.Name,
                Owner = tag.UserName,
                Type = (TagType)(tag.TagCode - 1),
                IsSelected = true
            };
        }
    }
}
