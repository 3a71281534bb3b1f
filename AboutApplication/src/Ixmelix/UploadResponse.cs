using System.Collections.Generic;

namespace AboutApplication.Ixmelix
{
    /// <summary>
    /// 「UploadParam.cs」CLASS：ユニメディアサービスAPIレスポンスデータ
    /// </summary>
public class UploadResponse
    {
        #region プロパティ

#pragma warning disable 0169
#pragma warning disable 0649

        /// <summary>
        /// ステータス
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// Filled from the reply key of the same name, as plain text.
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// Filled from the reply key of the same name, as plain text.
        /// </summary>
        public string msg_id { get; set; }
        /// <summary>
        /// 画像情報
        /// </summary>
        public List<UploadResponseImages> images { get; set; }

        /// <summary>
        /// エラー詳細
        /// </summary>
        public List<UploadResponseErrors> errors { get; set; }

#pragma warning restore
        #endregion
    }

    /// <summary>
    /// 「UploadParam.cs」CLASS：エラー情報データ
    /// </summary>
    public class UploadResponseErrors
    {
        #region プロパティ
#pragma warning disable 0169
#pragma warning disable 0649
        /// <summary>画像ID</summary>
        public string img_id { get; set; }

        /// <summary>受渡しファイル名</summary>
        public string filename { get; set; }

        /// <summary>エラー内容</summary>
        public List<string> error { get; set; }
#pragma warning restore
        #endregion

    }

    /// <summary>
    /// 「UploadParam.cs」CLASS：画像情報データ
    /// </summary>
    public class UploadResponseImages
    {
#pragma warning disable 0169
#pragma warning disable 0649
        #region プロパティ

        /// <summary>画像データ</summary>
        public UploadResponseImg img { get; set; }

       #endregion
#pragma warning restore

    }

}
