/*
 * Turns the scan images from the Canon scanner into OCR input documents, one per card. Initialize
 * has to run first to load the field settings. GetInput then places each image in the upper or
 * under field according to the user's reading-surface setting and wraps the documents in a
 * response.
 */
using RenroVan.Exceptions;
using RenroVan.Model;
using RenroVan.Model.CanonScanner;
using AboutPlugin;
using AboutUtil;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RenroVan.Model
{
    public class FromCanonScannerResultInputter : IAboutBusinessCardInputter
    {
        private ScanSnapResultInputterSetting m_setting;

        public string GetError()
        {
            // This inputter never reports an error through this method.
            return null;
        }

        public IAboutResponse GetInput(object args)
        {
            var results = args as IEnumerable<CanonScanImage>;
            // Any argument that is not an IEnumerable of CanonScanImage, including null, is
            // rejected before iteration.
            if (!(args is IEnumerable<CanonScanImage>))
            {
                throw new InvalidOperationException($"{nameof(args)} need to be IEnumerable<CanonScanImage>");
            }
            var output = new List<IAboutDocument>();
            // Read on each call, so a changed setting takes effect on the next GetInput.
            var userSetting = BcTransferUserSettings.Current.ScannerReadingSurface;
            AboutUtil.LogWriter.Write(LogLevel.Info, $@"FaceUp: 名刺データ転送ツールの設定 = {userSetting}", AboutUtil.Helpers.GetMethodFullName(MethodInfo.GetCurrentMethod()));

            foreach (var scanImage in results)
            {
                // OCR処理用に渡すコンテナクラス
                CommonInternalDocument document = new CommonInternalDocument();
                string topSideFilePath;
                string backSideFilePath;
                // おもて面が表面の設定以外の場合、おもて面データをUpperSideFieldにセットする。
                if (userSetting != ScannerReadingSurfaceType.FrontSideIsUpside)
                {
                    topSideFilePath = scanImage.Front?.FullName;
                    backSideFilePath = scanImage.Back?.FullName;
                }
                else
                {
                    // Under FrontSideIsUpside the back image fills the upper field and the front
                    // image fills the under field; any other setting keeps the front image on top.
                    topSideFilePath = scanImage.Back?.FullName;
                    backSideFilePath = scanImage.Front?.FullName;
                }

                // m_setting comes from Initialize, and the upper field is added for each image
                // even when its path is null.
                document.Add(new CommonInternalField(m_setting.UpperSideField, topSideFilePath));
                // A missing side gives an empty path; an empty back path adds no under-side field,
                // so a document may hold only the upper field.
                if (!string.IsNullOrEmpty(backSideFilePath))
                {
                    document.Add(new CommonInternalField(m_setting.UnderSideField, backSideFilePath));
                }
                output.Add(document);
            }

            return new CommonInternalResponse(output);
        }

        public void Initialize(IAboutConfigManager configManager, PluginModule module)
        {
            // The as cast yields null if the config deserializes to a different type.
            m_setting = configManager.Deserialize(typeof(ScanSnapResultInputterSetting), module.Config) as ScanSnapResultInputterSetting;
        }
    }
}
