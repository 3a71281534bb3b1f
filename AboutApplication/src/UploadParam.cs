using System;

namespace AboutApplication
{
    #region データユニット 名刺画像登録画面 顧客情報登録

    /// <summary>
    /// 名刺画像登録 リクエストパラメータ
    /// </summary>
    public class UploadParam
    {
        /// <summary>
        /// クライアントID
        /// </summary>
        public string client_id { get; set; }

        /// <summary>
        /// クライアント名
        /// </summary>
        public string client_name { get; set; }

        /// <summary>
        /// ユーザーID
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// ユーザー名
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// IPアドレス
        /// </summary>
        public string ip_address { get; set; }

        /// <summary>
        /// リクエストユニットに登録したレスポンス送信先URL
        /// </summary>
        public string response_url { get; set; }

        /// <summary>
        /// 公開キー
        /// </summary>
        public string public_key { get; set; }

        /// <summary>
        /// 言語
        /// </summary>
        public string lang { get; set; }

        /// <summary>
        /// 分類
        /// </summary>
        public Array categories { get; set; }

        /// <summary>
        /// サービスプラン ENUM
        /// </summary>
        public int service_plan { get; set; }

        /// <summary>
        /// グループID ENUM
        /// </summary>
        public int group_id { get; set; }

        /// <summary>
        /// 画像情報
        /// </summary>
        public Array images { get; set; }
    }

    /// <summary>
    /// 名刺画像登録 リクエストパラメータ分類
    /// </summary>
    public class UploadParamCategory
    {
        /// <summary>
        /// ワークスペース
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// A parameterless constructor, kept alongside the value constructor.
        /// </summary>
        public UploadParamCategory()
        {

        }

        public UploadParamCategory(string strItemName)
        {
            this.item_name = strItemName;
        }
    }

    /// <summary>
    /// 名刺画像登録 リクエストパラメータ画像情報
    /// </summary>
    public class UploadParamImages
    {
        /// <summary>
        /// 画像
        /// </summary>
        public UploadParamImg img { get; set; }

        public UploadParamImages()
        {

        }

        public UploadParamImages(UploadParamImg objUploadParamImg)
        {
            this.img = objUploadParamImg;
        }
    }

    /// <summary>
    /// 名刺画像登録 リクエストパラメータ画像情報画像
    /// </summary>
    public class UploadParamImg
    {
        /// <summary>
        /// フロント
        /// </summary>
        public UploadParamImgFront front { get; set; }

        /// <summary>
        /// バック
        /// </summary>
        public UploadParamImgBack back { get; set; }

        public UploadParamImg()
        {

        }

        /// <summary>
        /// Either side may be null. The front comment suggests that scans without a back side send
        /// only the front.
        /// </summary>
        public UploadParamImg(UploadParamImgFront objUploadParamImgFront, UploadParamImgBack objUploadParamImgBack)
        {
            this.front = objUploadParamImgFront;
            this.back = objUploadParamImgBack;
        }
    }

    /// <summary>
    /// 名刺画像登録 リクエストパラメータ画像情報画像フロント
    /// </summary>
    public class UploadParamImgFront
    {
        /// <summary>
        /// 前面全体（顔側のみ。 裏面が無いスキャンデータ（１口目の処理:初回データのみ送信
        /// </summary>
        public string filename { get; set; }

        /// <summary>
        /// 画像ID
        /// </summary>
        public string img_id { get; set; }

        public UploadParamImgFront()
        {

        }

        public UploadParamImgFront(string strFileName, string strId)
        {
            this.filename = strFileName;
            this.img_id = strId;
        }
    }

    /// <summary>
    /// 名刺画像登録 リクエストパラメータ画像情報画像バック
    /// </summary>
    public class UploadParamImgBack
    {
        /// <summary>
        /// 前面全体（裏側 ）
        /// </summary>
        public string filename { get; set; }

        /// <summary>
        /// 画像ID
        /// </summary>
        public string img_id { get; set; }

        public UploadParamImgBack()
        {

        }

        public UploadParamImgBack(string strFileName, string strId)
        {
            this.filename = strFileName;
            this.img_id = strId;
        }
    }
    #endregion
}
