/*
 * Request body types for IxmelixServiceSession.Request, turned into JSON by Newtonsoft.Json. The
 * property names are the JSON keys as written, so renaming one changes the request. UploadParam
 * holds the sender, key and plan data. Its categories and images are typed as Array, and the
 * nested classes here describe category names and front and back image pairs, each side with a
 * file name and image ID.
 */
using System;

namespace AboutApplication.Ixmelix
{
    /// <summary>
    /// Both Array properties are serialized by the runtime type of their elements, and a null one
    /// is written as JSON null.
    /// </summary>
    public class UploadParam
    {
        #region プロパティ

        /// <summary>
        /// 委託元ID
        /// </summary>
        public string client_id { get; set; }

        /// <summary>
        /// 委託元の社名
        /// </summary>
        public string client_name { get; set; }

        /// <summary>
        /// 処理依頼を行ったユーザーID
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 処理依頼を行ったユーザー名
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// 処理依頼をおこなったマシンのIPアドレス
        /// </summary>
        public string ip_address { get; set; }

        /// <summary>
        /// レスポンス先となるURL(処理する側が送る)
        /// </summary>
        public string response_url { get; set; }

        /// <summary>
        /// 公開鍵
        /// </summary>
        public string public_key { get; set; }

        /// <summary>
        /// 言語 JP / EN
        /// </summary>
        public string lang { get; set; }

        /// <summary>
        /// カテゴリ情報
        /// </summary>
        public Array categories { get; set; }

        /// <summary>
        /// サービスプラン
        /// 10: 業種
        /// 11: 業種＋部署
        /// 21: 業種＋部署＋購入商品
        /// </summary>
        public int service_plan { get; set; }

        /// <summary>
        /// グループID
        /// </summary>
        public int group_id { get; set; }

        /// <summary>
        /// 画像情報
        /// </summary>
        public Array images { get; set; }

        #endregion
    }

    /// <summary>
    /// 「UploadParam.cs」CLASS：カテゴリ情報データ
    /// </summary>
    public class UploadParamCategory
    {
        #region コンストラクタ

        /// <summary>
        /// The parameterless constructors let serializers create these types; the other constructor
        /// only fills the property.
        /// </summary>
        public UploadParamCategory() { }

        public UploadParamCategory(string strItemName)
        {
            this.item_name = strItemName;
        }

        #endregion

        #region プロパティ

        /// <summary>カテゴリ名</summary>
        public string item_name { get; set; }

        #endregion

    }

    /// <summary>
    /// 「UploadParam.cs」CLASS：画像情報データ
    /// </summary>
    public class UploadParamImages
    {
        #region コンストラクタ

        public UploadParamImages() { }

        public UploadParamImages(UploadParamImg objUploadParamImg)
        {
            this.img = objUploadParamImg;
        }

        #endregion

        #region プロパティ

        /// <summary>画像データ</summary>
        public UploadParamImg img { get; set; }

        #endregion

    }

    /// <summary>
    /// 「UploadParam.cs」CLASS：表裏画像情報データ
    /// </summary>
    public class UploadParamImg
    {
        #region コンストラクタ

        public UploadParamImg() { }

        /// <summary>
        /// front and back are stored as passed, without any checks.
        /// </summary>
        public UploadParamImg(UploadParamImgFront objUploadParamImgFront, UploadParamImgBack objUploadParamImgBack)
        {
            this.front = objUploadParamImgFront;
            this.back = objUploadParamImgBack;
        }

        #endregion

        #region プロパティ

        /// <summary>画像データ：表面</summary>
        public UploadParamImgFront front { get; set; }
        /// <summary>画像データ：裏面</summary>
        public UploadParamImgBack back { get; set; }

        #endregion

    }

    /// <summary>
    /// 「UploadParam.cs」CLASS：表画像情報データ
    /// </summary>
    public class UploadParamImgFront
    {
        #region コンストラクタ

        public UploadParamImgFront() { }

        /// <summary>
        /// Stores the file name and image ID unchanged; UploadParamImgBack has the same shape.
        /// </summary>
        public UploadParamImgFront(string strFileName, string strId)
        {
            this.filename = strFileName;
            this.img_id = strId;
        }

        #endregion

        #region プロパティ

        /// <summary>受渡しファイル名</summary>
        public string filename { get; set; }
        /// <summary>名刺画像ID</summary>
        public string img_id { get; set; }

        #endregion

    }

    /// <summary>
    /// 「UploadParam.cs」CLASS：裏画像情報データ
    /// </summary>
    public class UploadParamImgBack
    {
        #region コンストラクタ

        public UploadParamImgBack() { }

        public UploadParamImgBack(string strFileName, string strId)
        {
            this.filename = strFileName;
            this.img_id = strId;
        }

        #endregion

        #region プロパティ

        /// <summary>受渡しファイル名</summary>
        public string filename { get; set; }
        /// <summary>名刺画像ID</summary>
        public string img_id { get; set; }

        #endregion

    }
}
