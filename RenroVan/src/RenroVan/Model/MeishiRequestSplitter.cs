/*
 * Splits a list of scanned card documents into batches and builds one request per batch. Split
 * walks the list in steps of a configured batch size and calls CreateMeishiRequestData for each
 * window. That method copies the shared request options from the BcTransferValueBox, makes sure a
 * trade_on additional field carries the exchange date, and turns each document's front image and
 * optional back image into a temporary file through GetFormattedImagePath. Each result pairs the
 * finished request with the documents whose images were actually included.
 */
using AboutHotProfile;
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Util;
using HotProfile.MeishiCenter.Request.Data;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace RenroVan.Model
{
    public class MeishiRequestSplitter
    {
        /// <summary>
        /// Supplies the two batch sizes, the front and back image field names and the image
        /// conversion type; it is read on every call and never changed here.
        /// </summary>
        private BcTransferFileZipperSetting m_setting;

        public MeishiRequestSplitter(BcTransferFileZipperSetting setting)
        {
            m_setting = setting;
        }

        /// <summary>
        /// 送信データを分割し、1回あたりの送信データを作成する。
        /// </summary>
        /// <param name="meishiImageList"></param>
        /// <param name="value"></param>
        /// <param name="devideOption"></param>
        /// <returns></returns>
        public IEnumerable<MeishiRequestSplitResult> Split(
            IEnumerable<IAboutDocument> meishiImageList, BcTransferValueBox value, bool devideOption)
        {
            // Example: 25 documents with a batch size of 10 give windows starting at 0, 10 and 20,
            // so three results, the last holding at most 5 documents; an empty list gives no
            // results.
            int imageCount = meishiImageList.Count();
            int requestCount = 0;
            // devideOption picks the MFP batch size and is also stamped onto every image entry
            // built for the batch.
            int onetimeCount = devideOption ? m_setting.CardCountAtOnetimeForMFP : m_setting.CardCountAtOnetime;
            var results = new List<MeishiRequestSplitResult>();
            while (requestCount < imageCount)
            {
                // Each call rebuilds the request header from value, so every batch carries the
                // same options, owner and exchange date.
                var result = CreateMeishiRequestData(meishiImageList, requestCount, onetimeCount, value, devideOption);
                results.Add(result);
                requestCount += onetimeCount;
            }
            return results;
        }

        /// <summary>
        /// 1回分の送信データを作成する。
        /// </summary>
        /// <param name="meishiDocuments"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="value"></param>
        /// <param name="devideOption"></param>
        /// <returns></returns>
        private MeishiRequestSplitResult CreateMeishiRequestData(
            IEnumerable<IAboutDocument> meishiDocuments, int start, int count, BcTransferValueBox value, bool devideOption)
        {
            // BypassOption must equal "1" exactly to choose BYPASS, and the two option flags match
            // only the lowercase string "true". Enum.Parse ignores case but throws when
            // LanguageType names no PriorityLanguageType member.
            var meishiRequestData = new MeishiRequestData
            {
                RequestType = value.BypassOption == "1" ? RequestType.BYPASS : RequestType.MC,
                PriorityLanguageType =
                    (PriorityLanguageType)Enum.Parse(typeof(PriorityLanguageType), value.LanguageType, ignoreCase: true),
                PriorityHandWritten = (value.UseHandwritingOption == "true"),
                SecondLanguage = (value.SubColumnOption == "true"),
                Owner = new Owner { Id = value.OwnerId, Department = value.GroupName, Name = value.OwnerName },

                // 設定から取得し、保存しているデータをセット
                AdditionalDataList = value.AdditionalData,
            };

            #region カード交換日対応（ビジ助取込）
            // 移行作業中に分かったのですが、bcdataに加え、カード交換日が末尾にあると、trade_onが記入されていないビジ助bcdataはエラーとなります
            // そのため末尾にカード交換日Fieldがあるか検索し、なければ追加する対応をセットで入れておきます

            // カード交換日記入欄確認
            BusinessCardAdditionalData tradeon = meishiRequestData.AdditionalDataList.Data.FirstOrDefault(i => i.Name == "trade_on");
            // An existing trade_on entry is reused and its value overwritten, so the field never
            // appears twice.
            if (tradeon == null)
            {
                tradeon = new BusinessCardAdditionalData { Name = "trade_on" };
                meishiRequestData.AdditionalDataList.Data.Add(tradeon);
            }
            // 入力日付を記入。( "-" -> "/" 変更)
            tradeon.Value = value.CardExchangeDate.Replace('-', '/');
            #endregion //カード交換日対応

            var result = new MeishiRequestSplitResult() { MeishiRequestData = meishiRequestData };

            // データファイル格納(ファイル格納部が2つあるので相当面倒くさそうな記載になっています)
            int stop = start + count;
            // stop can pass the end of the list on the last batch, and the check below ends the
            // loop early; for example, start 20 and count 10 with 25 documents reads indices 20 to
            // 24.
            for (int requestCount = start; requestCount < stop; requestCount++)
            {
                if (requestCount >= meishiDocuments.Count())
                {
                    break;
                }
                IAboutDocument meishiDocument = meishiDocuments.ElementAt(requestCount);

                {
                    // ImageFields[0] names the front image field and ImageFields[1] the back. A
                    // document with no front path, or whose front cannot be converted, is skipped
                    // entirely and its back image is never read.
                    String imageFieldName = m_setting.ImageFields[0];
                    string frontImageFilePath = meishiDocument.Get(imageFieldName);
                    if (!string.IsNullOrEmpty(frontImageFilePath))
                    {
                        FileInfo frontImageFileInfo = this.GetFormattedImagePath(frontImageFilePath, m_setting.TiffToOtherConvertOption, withSubstantiation: true);
                        //GetFormattedImagePathがnullでないことはすでにupload_buttonボタン押下時に確認済みだが、念のためチェックしている。
                        if (frontImageFileInfo != null)
                        {
                            var meishiImage = new MeishiImageData
                            {
                                Front = new FileData(Guid.NewGuid().ToString(), frontImageFileInfo),
                                DevideOption = devideOption
                            };

                            // The back image is optional: a missing or unconvertible back leaves
                            // Back unset, but the card is still added.
                            String imageFieldName2 = m_setting.ImageFields[1];
                            string backImageFilePath = meishiDocument.Get(imageFieldName2);
                            if (!string.IsNullOrEmpty(backImageFilePath))
                            {
                                FileInfo backImageFileInfo = this.GetFormattedImagePath(backImageFilePath, m_setting.TiffToOtherConvertOption, withSubstantiation: true);
                                if (backImageFileInfo != null)
                                {
                                    meishiImage.Back = new FileData(Guid.NewGuid().ToString(), backImageFileInfo);
                                }
                            }
                            meishiRequestData.MeishiImageFiles.Add(meishiImage);
                            // Documents is filled in step with MeishiImageFiles, so entry i of one
                            // belongs to entry i of the other.
                            result.Documents.Add(meishiDocument);
                        }
                    }
                }
            }

            // Logged once per batch, after all of its images have been converted.
            LogWriter.Write(LogLevel.INFORMATION, "スキャン結果画像コピーとCSVデータ作成完了", string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            return result;
        }

        /// <summary>
        /// 画像ファイルのパスを形式変換後のファイルパスに変更する。
        /// </summary>
        /// <param name="imageFilePath"></param>
        /// <param name="pictureType"></param>
        /// <param name="withSubstantiation"></param>
        /// <returns>変換後の画像ファイル  変換できなければnull</returns>
        private System.IO.FileInfo GetFormattedImagePath(string imageFilePath, CardPictureType pictureType, bool withSubstantiation)
        {
            // Returns the source file untouched for None, a newly written temporary file for Jpeg
            // or Gif, and null for any other type or for a missing source.
            var imageFileInfo = new System.IO.FileInfo(imageFilePath);
            string extension = string.Empty;
            System.Drawing.Imaging.ImageFormat format = null;

            switch (pictureType)
            {
                case CardPictureType.None:
                    return imageFileInfo;

                case CardPictureType.Jpeg:
                    extension = ".jpg";
                    format = ImageFormat.Jpeg;
                    break;

                case CardPictureType.Gif:
                    extension = ".gif";
                    format  = ImageFormat.Gif;
                    break;
            }
            // Reached with null only for a pictureType outside the three cases.
            if (format == null) return null;

            // The existence check comes after the None case, so None never checks that the file
            // exists.
            if (!imageFileInfo.Exists)
            {
                AboutUtil.LogWriter.Write(LogLevel.ERROR, "画像ファイルパスが正しくありません。" + imageFileInfo.FullName, AboutUtil.Helpers.GetMethodFullName(System.Reflection.MethodBase.GetCurrentMethod()));
                return null;
            }

            // A fresh GUID file name in the temporary image directory gives every conversion its
            // own file.
            string destImageFilePath = System.IO.Path.Combine(TempImageFileManager.Current.Directory.FullName, System.Guid.NewGuid().ToString() + extension);
            // With withSubstantiation false, only the target path is returned and no file is
            // written; both callers here pass true.
            if (withSubstantiation)
            {
                // The source is read as a TIFF into a bitmap and saved in the chosen format; the
                // using block releases the bitmap after saving.
                using (var image = AboutHotProfile.VerifierImage.CreateBitmapFromTiffFile(imageFileInfo.FullName))
                {
                    image.Save(destImageFilePath, format);
                }
            }
            return new System.IO.FileInfo(destImageFilePath);
        }
    }

    /// <summary>
    /// Result of one batch: the request to send and the documents whose images it contains.
    /// </summary>
    public class MeishiRequestSplitResult
    {
        public MeishiRequestData MeishiRequestData { get; set; }
        public List<IAboutDocument> Documents { get; } = new List<IAboutDocument>();
    }

}
