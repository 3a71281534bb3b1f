/*
 * Runs business-card OCR through the MdCardOcr7 wrapper and turns its per-card result files into
 * OcrResultValue objects. The constructor initializes the native library, and SetOutputPath must
 * come before the byte-array GetOcrResultList, which saves the image into that folder and then
 * hands the saved path to the path-based overload. That overload sets the split and correction
 * options on the native library, runs RcgCard, and reads one result file per recognized card
 * through OcrResultReader. It retries once with correction turned off, then throws. Dispose ends
 * the library with ExitOcr.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace AboutMediaDrive
{
    /// <summary>
    /// 名刺認識ライブラリ
    /// </summary>
    public class MdCardReader : IDisposable
    {

        #region プロパティ
        /// <summary>
        /// 名刺認識結果リーダー
        /// </summary>
        public OcrResultReader OcrResultReader { get; set; }

        /// <summary>
        /// 名刺認識DLLへのラッパー
        /// </summary>
        public MdCardOcr7 MdCardOcr7 { get; set; }
        /// <summary>
        /// 優先認識言語取得、設定
        /// </summary>
        public int PriorityLanguage { get; set; }

        #endregion
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MdCardReader()
        {
            // Japanese is the default priority language for RcgCard.
            PriorityLanguage = MdCardOcr7.CR_JAPANESE;
            OcrResultReader = new OcrResultReader();
            // The MdCardOcr7 constructor calls InitOcr and throws MediaDriveException when it
            // fails, so a failed initialization surfaces here and no reader is created.
            MdCardOcr7 = new MdCardOcr7();
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="multi"></param>
        public MdCardReader(bool multi)
            : this()
        {
            // GetOcrResultList sets the split option again from its own devideOption argument, so
            // this value only lasts until the first recognition call.
            MdCardOcr7.SetDividePict(multi);
        }
        

        public void SetOutputPath(string folderPath)
        {
            // Kept so the byte-array overload can place images inside this folder; it is also
            // passed to the native library as the output folder for result files.
            m_outputFolder = folderPath;
            MdCardOcr7.SetOutputPath(folderPath);
        }
        /// <summary>
        /// 画像配列の読み取り
        /// </summary>
        /// <param name="imageArray">画像バイナリ</param>
        /// <param name="imageName">画像名</param>
        /// <param name="devideOption">名刺分割</param>
        /// <param name="requestFromSmartPhone">スマートフォン使用</param>
        /// <param name="imageCorrect">画像補正</param>
        /// <returns>OCR結果</returns>
        public List<OcrResultValue> GetOcrResultList(byte[] imageArray, string imageName, bool devideOption, bool requestFromSmartPhone, bool imageCorrect)
        {
            // Path.Combine returns imageName unchanged when it is rooted, and ".." segments can
            // point outside the folder, so the resolved path is checked before anything is
            // written. With no prior SetOutputPath, m_outputFolder is null and Path.Combine
            // throws.
            string filePath = Path.Combine(m_outputFolder, imageName);
            if (!IsInsideFolder(m_outputFolder, filePath))
            {
                throw new ArgumentException("画像名が不正です。", "imageName");
            }
            // FileMode.Create overwrites any existing file with the same name in the output
            // folder; the file is left in place after recognition.
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                fs.Write(imageArray, 0, imageArray.Length);
            }
            return GetOcrResultList(filePath, imageName, devideOption, requestFromSmartPhone, imageCorrect);
        }
        /// <summary>
        /// 画像ファイルの読み取り
        /// </summary>
        /// <param name="filePath">画像ファイルパス</param>
        /// <param name="imageName">画像名</param>
        /// <param name="devideOption">名刺分割</param>
        /// <param name="requestFromSmartPhone">スマートフォン使用</param>
        /// <param name="imageCorrect">画像補正</param>
        /// <returns>OCR結果</returns>
        public List<OcrResultValue> GetOcrResultList(string filePath, string imageName, bool devideOption, bool requestFromSmartPhone, bool imageCorrect)
        {
            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Debug, "分割オプション：" + devideOption.ToString(), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            // Options set on the native library persist between calls, so both the split option
            // and the correction options are set again on every call.
            MdCardOcr7.SetDividePict(devideOption);

            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Debug, "画像補正オプション有効化 スマホからの依頼：" + requestFromSmartPhone.ToString(), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            this.SetMediadriveOcrCorrectOptions(imageCorrect, requestFromSmartPhone);

            // At most two attempts. The first uses the caller's imageCorrect. If it fails,
            // correction is switched off and the image is processed again. If the second attempt
            // also fails, a MediaDriveException is thrown, so each pass either returns or
            // continues to the retry.
            for (int i = 0; i < 2; i++)  //2回までループ
            {
                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Debug, "画像処理開始：" + filePath, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                // A null output file name leaves naming to the library, and results are fetched
                // afterwards by card index. PriorityLanguage defaults to CR_JAPANESE.
                int result = MdCardOcr7.RcgCard(filePath, null, PriorityLanguage);
                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Debug, "画像処理終了：" + filePath, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);

                if (result == MdCardOcr7.MOCRERR_SUCCESS)
                {
                    // With splitting on, one image can yield several cards, so the count can be
                    // above 1; cards are indexed 0 to count-1, and a count of 0 gives an empty
                    // list.
                    int resultCount = this.MdCardOcr7.GetCardResultCount();
                    AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Debug, string.Format("画像処理成功 出力結果：{0}枚", resultCount), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    List<OcrResultValue> l_resultList = new List<OcrResultValue>();
                    for (int j = 0; j < resultCount; j++)
                    {
                        string lpPathName = this.MdCardOcr7.GetCardResultFilePathName2(j);
                        OcrResultValue l_result = this.OcrResultReader.Read(lpPathName);
                        // The corrected-image path is not one of the result file's lines, so it is
                        // fetched separately for the same card index.
                        l_result.CorrectedImagePath = this.MdCardOcr7.GetCardCorrectedPictPathName(j);

                        l_resultList.Add(l_result);
                    }
                    return l_resultList;
                }
                else
                {
                    // Codes missing from the switch, such as MOCRERR_INITIALIZE or
                    // MOCRERR_SIZEOVER, give an empty text, and the logged message then carries
                    // only the number.
                    string errMsg = this.GetErrorMessage(result);
                    string message = string.Format("名刺認識ライブラリの処理に失敗しました。ファイル：{0} エラー：{1} {2}", imageName, result, errMsg);
                    AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Error, message, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);

                    if (i == 0)
                    {
                        AboutUtil.LogWriter.Write(AboutUtil.LogLevel.Error, "名刺認識ライブラリの処理に失敗したため、画像補正オプションを無効化して再処理を実行します。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                        this.SetMediadriveOcrCorrectOptions(false, requestFromSmartPhone);
                    }
                    else
                    {
                        throw new MediaDriveException(message);
                    }
                }
            }

            return null;

        }
        /// <summary>
        /// 画像補正オプションを設定する
        /// </summary>
        /// <param name="enabled">補正を有効にする</param>
        /// <param name="fromSmartPhone">スマートフォンからの依頼</param>
        public void SetMediadriveOcrCorrectOptions(bool enabled, bool fromSmartPhone)
        {
            // Rotation and slope correction always follow enabled, while the camera options follow
            // it only for smartphone requests and are otherwise forced off.
            MdCardOcr7.SetAutoRotation(enabled);
            MdCardOcr7.SetAutoSlopeCorrection(enabled);

            if (fromSmartPhone)
            {
                MdCardOcr7.SetReadFileFromCamera(enabled);
                MdCardOcr7.SetCameraImageEnhancement(enabled);
            }
            else
            {
                MdCardOcr7.SetReadFileFromCamera(false);
                MdCardOcr7.SetCameraImageEnhancement(false);
            }
        }
        /// <summary>
        /// Resolves both paths to full form, using the current directory for a null or empty
        /// folder, and appends a separator so that a folder "C:\out" does not accept
        /// "C:\output\a.jpg". The prefix test ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Maps an MdCardOcr7 error code to a Japanese message; any code not listed gives an empty
        /// string.
        /// </summary>
        private string GetErrorMessage(int result)
        {
            string errMsg = string.Empty;
            switch (result)
            {
                // ライブラリの初期化(InitOcr)がされていない
                case MdCardOcr7.MOCRERR_NOTINITIALIZED: errMsg = "ライブラリの初期化(InitOcr)が行われていません。"; break;
                // 画像読み込み失敗
                case MdCardOcr7.MOCRERR_LOADIMAGE: errMsg = "画像の読み込みに失敗しました。"; break;
                // 用紙方向の自動補正失敗
                case MdCardOcr7.MOCRERR_AUTOROTATION: errMsg = "用紙方向の自動補正に失敗しました。"; break;
                // レイアウト処理失敗
                case MdCardOcr7.MOCRERR_LAYOUT: errMsg = "レイアウト処理に失敗しました。"; break;
                // 認識処理失敗
                case MdCardOcr7.MOCRERR_RECOGNIZE: errMsg = "認識処理に失敗しました。"; break;
                // 認識結果自動振り分け処理
                case MdCardOcr7.MOCRERR_AIPROCESS: errMsg = "認識結果自動振り分け処理に失敗しました。"; break;
                // 認識結果出力失敗
                case MdCardOcr7.MOCRERR_OUTPUTRESULT: errMsg = "認識結果の出力に失敗しました。"; break;
                // 微少傾き補正後の画像データ出力失敗
                case MdCardOcr7.MOCRERR_OUTPUTCORRECTEDPICT: errMsg = "用紙方向/微少傾き補正後の画像データ出力に失敗しました。"; break;
                // キャンセルによって中断
                case MdCardOcr7.MOCRERR_USERCANCEL: errMsg = "ユーザにより認識処理がキャンセルされました。"; break;
                // 範囲外のアクセス
                case MdCardOcr7.MOCRERR_NOTRECOGNIZED: errMsg = "認識結果の範囲を超えています。"; break;
                // ライブラリのライセンスが未認証
                case MdCardOcr7.MOCRERR_NOTLICENSED: errMsg = "ライブラリのライセンスが未認証です。"; break;
            }

            return errMsg;
        }
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed = false;
        /// <summary>
        /// Null until SetOutputPath is called.
        /// </summary>
        private string m_outputFolder;

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed == true)
                return;

            if (disposing == true)
            {
                // ExitOcr runs only on an explicit Dispose, and the disposed flag keeps repeated
                // calls from ending the library twice.
                this.MdCardOcr7.ExitOcr();
            }

            disposed = true;
        }
    }
}
