using System.Collections.Generic;

namespace AboutApplication
{
    #region データユニット 名刺画像登録レスポンスパラメータ

    /// <summary>
    /// 名刺画像登録 レスポンスパラメータ(成功)
    /// </summary>
    public class UploadResponse
    {
        /// <summary>
        /// ステータス
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// データタイプ
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// メッセージID
        /// </summary>
        public string msg_id { get; set; }

        /// <summary>
        /// 画像情報リスト
        /// </summary>
        public List<UploadResponseImages> images { get; set; }

        /// <summary>
        /// エラー情報リスト
        /// </summary>
        public List<UploadResponseErrors> errors { get; set; }
    }

    /// <summary>
    /// 名刺画像登録 レスポンスパラメータ エラー情報
    /// </summary>
    public class UploadResponseErrors
    {
        /// <summary>
        /// 画像ID
        /// </summary>
        public string img_id { get; set; }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string filename { get; set; }

        /// <summary>
        /// エラー･リスト
        /// </summary>
        public List<string> error { get; set; }

    }

    /// <summary>
    /// 名刺画像登録 レスポンスパラメータ 画像情報
    /// </summary>
    public class UploadResponseImages
    {
        /// <summary>
        /// 画像
        /// </summary>
        public UploadResponseImg img { get; set; }

    }
    /// <summary>
    /// 名刺画像登録 レスポンスパラメータ 画像
    /// </summary>
    public class UploadResponseImg
    {
        /// <summary>
        /// 画像ユニークID
        /// </summary>
        public string img_uid { get; set; }

        /// <summary>
        /// フロント画像ID
        /// </summary>
        public string front_img_id { get; set; }

        /// <summary>
        /// バック画像ID
        /// </summary>
        public string back_img_id { get; set; }

    }

    #endregion
}
