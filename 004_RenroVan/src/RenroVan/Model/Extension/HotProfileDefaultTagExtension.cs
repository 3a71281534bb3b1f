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
            // Default tags start selected, and TagCode is cast to TagType directly, so an unknown
            // code gives an undefined enum value.
            return new TagViewModel
            {
                Id = tag.Id,
                Name = tag.Name,
                Owner = tag.UserName,
                Type = (TagType)tag.TagCode,
                IsSelected = true
            };
        }
    }
}
