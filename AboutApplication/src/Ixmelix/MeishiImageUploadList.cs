/*
 * Builds the image list and request parameters for sending scanned business-card images to an
 * outside receiving service. CreateMeishiImageUploadList reads CSV rows through a TextFieldParser.
 * It turns the file paths in columns 32 and 33 into front and back image URLs under the base URL
 * and profile name, and numbers each card from a counter the caller holds. CreateUploadParam is
 * then called on the built list to wrap its current entries, with the profile name and receiving
 * URL, into one UploadParam.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using AboutApplication;
using AboutUtil;

namespace AboutApplication.Ixmelix
{
    #region class UploadParams
    /// <summary>
    /// Each entry is one card. A list made with the plain constructor leaves both fields below
    /// null, and MakeImageFileFullName would then throw, so the factory method is what fills them.
    /// </summary>
    public class MeishiImageUploadList : List<UploadParamImages>
    {
        //１メッセージに含むことのできる名刺画像の最大数
        private const int LIMIT_IMAGE_COUNT = 50;

        //委託先が公開している名刺受信のservice。
        private const string IXMELIX_RECEIVE_SERVICE_ENDPOINT = @"DataReceiver.svc/Response";

        //委託先が提供しているアプリケーションの種類
        private const string CLIENT = @"hammock";

        /// <summary>
        /// MakeImageFileFullName appends a trailing slash here on first use, so the response URL
        /// built by CreateUploadParam has that slash only if at least one image was added before
        /// it.
        /// </summary>
        private string m_meishiImageBaseUrl;    //名刺置き場の情報を含んだＵＲＬ
        private string m_scannedProfileName;    //読み取りフォルダ名。ＢＣＵごとに違う読み取りフォルダ名が割り当てられている。

        /// <summary>
        /// スキャンした名刺を委託先へ送信するために必要な情報を、パブリックキーを元にセットします。
        /// </summary>
        public UploadParam CreateUploadParam(string publicKey)
        {
            // The user ID and user name are both the scanned profile name, and the response URL is
            // the image base URL plus the receiving service path.
            UploadParam uploadParams = new UploadParam
            {

                client_id = CLIENT,
                client_name = CLIENT,
                user_id = m_scannedProfileName,
                username = m_scannedProfileName,
                ip_address = @"0.0.0.0",

                response_url = m_meishiImageBaseUrl + IXMELIX_RECEIVE_SERVICE_ENDPOINT,    //送信先としてＵＲＬを指定
                public_key = publicKey,
                lang = "jp"
            };

            //アップロード情報にカテゴリー属性を追加
            var paramCategory = new UploadParamCategory("all");
            // The request carries exactly one category, "all".
            var listCategory = new System.Collections.ArrayList() { paramCategory };
            uploadParams.categories = listCategory.ToArray();

            // Service plan and group id are set to 1 for every request.
            uploadParams.service_plan = 1;
            uploadParams.group_id = 1;
            // The images are copied from the list's current contents, so items added after this
            // call are not sent.
            uploadParams.images = this.ToArray();

            return uploadParams;
        }


        /// <summary>
        /// 名刺情報リストのファイルを読み込み、委託先に送る名刺情報のリストとして追加処理を行います。
        /// </summary>
        /// <param name="scannedProfileCsvParser">名刺情報リストのファイル情報</param>
        public static MeishiImageUploadList CreateMeishiImageUploadList(TextFieldParser scannedProfileCsvParser ,string scannedProfileName, string meishiImageBaseUrl, ref int imageCnt )
        {
            // Any failure, including a short CSV row or an empty base URL, is logged with the
            // original exception and replaced by a plain Exception that carries only the message.
            try
            {
                MeishiImageUploadList wList = new MeishiImageUploadList()
                {
                    m_meishiImageBaseUrl = meishiImageBaseUrl,
                    m_scannedProfileName = scannedProfileName
                };

                //scannedProfileCvsParserから名刺情報リストの情報を吸い上げます。
                for (int fields_count = 0; (scannedProfileCsvParser.EndOfData || fields_count < LIMIT_IMAGE_COUNT); fields_count++)
                {
                    //ファイルの名刺情報リストから、１行ずつ読み取り、fieldsへデータを渡す
                    string[] fields = scannedProfileCsvParser.ReadFields();

                    //先のReadFieldsで配列がnull、またはfieldsの中身が空だった場合はループを抜ける
                    if (fields == null || fields.Length == 0)
                    {
                        break;
                    }
                    //委託先に送る名刺登録の情報に指定の名刺ｃｓｖファイリストの情報を編集したものをセットしていく
                    UploadParamImgFront wImgFront = wList.SetUploadParamImgFront(Path.GetFileName(fields[32].Replace('\\', '/')), imageCnt);

                    // Column 32 holds the front image path and column 33 the back one. A row with
                    // fewer than 34 fields throws IndexOutOfRangeException, which the catch below
                    // handles.
                    UploadParamImgBack wImgBack = null;
                    // A card with no back image gets a null back entry.
                    if (!string.IsNullOrEmpty(fields[33]))
                    {
                        // Backslashes become slashes so Path.GetFileName keeps only the name on
                        // any platform: C:\scan\card01.jpg gives card01.jpg.
                        wImgBack = wList.SetUploadParamImgBack(Path.GetFileName(fields[33].Replace('\\', '/')), imageCnt);
                    }

                    // Front and back share the same id, the current imageCnt. With imageCnt at 10
                    // and three rows, ids 10, 11 and 12 are used and the caller sees 13
                    // afterwards.
                    UploadParamImages wImages = new UploadParamImages(new UploadParamImg(wImgFront, wImgBack));

                    //指定の名刺情報リストから取得した情報を元に、委託先に提供する名刺登録の情報の中身を順次追加する
                    wList.Add(wImages);

                    //imageIdをインクリメント
                    imageCnt++;
                }

                return wList;
            }
            catch (Exception ex)
            {
                var messageToUser = string.Format("委託先画像IDリスト作成に失敗しました。処理をスキップします。 ScannedProfile：{0}", scannedProfileName);
                LogWriter.WriteException(messageToUser
                    , ex
                    , string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name)
                    );
                // Because imageCnt is passed by ref, rows read before the failure have already
                // advanced the caller's counter.
                throw new Exception(messageToUser);
            }
        }

        /// <summary>
        /// 委託先に送る名刺情報リストへ名刺表面情報->画像パス、名刺画像ID へ登録対象を追加する。
        /// </summary>
        /// <param name="strFileName">画像ファイル名</param>
        /// <param name="imageId"></param>
        private UploadParamImgFront SetUploadParamImgFront(string strFileName, int imageId)
        {
            // The numeric id is passed on as its decimal string.
            return new UploadParamImgFront(MakeImageFileFullName(strFileName), imageId.ToString());
        }

        /// <summary>
        /// 委託先に送る名刺情報リストへ名刺裏面情報->画像パス、名刺画像ID へ登録対象を追加する。
        /// </summary>
        /// <param name="strFileName">画像ファイル名</param>
        /// <param name="imageId"></param>
        private UploadParamImgBack SetUploadParamImgBack(string strFileName, int imageId)
        {
            return new UploadParamImgBack(MakeImageFileFullName(strFileName), imageId.ToString());
        }


        /// <summary>
        /// 使用する名刺画像の場所を示す情報。アップロードする名刺の保存先
        /// </summary>
        /// <param name="imageFileName">画像ファイル名</param>
        /// <returns></returns>
        private string MakeImageFileFullName(string imageFileName)
        {
            // Checking the last character with Substring throws ArgumentOutOfRangeException when
            // the base URL is empty.
            if (m_meishiImageBaseUrl.Substring((m_meishiImageBaseUrl.Length - 1), 1) != "/")
            {
                m_meishiImageBaseUrl += "/";
            }
            return string.Format(@"{0}images/{1}/{2}", m_meishiImageBaseUrl, m_scannedProfileName, imageFileName);
        }
    }
    #endregion
}
