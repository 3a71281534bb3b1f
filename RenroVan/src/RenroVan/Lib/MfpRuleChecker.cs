/*
 * Checks one image file against an MFP transfer rule set and returns true, with a user message in
 * result, when the file breaks a rule. The checks run in a fixed order: the file exists, its
 * extension is allowed, the optional size limit holds, it opens as a GDI+ bitmap, its resolution
 * matches and its pixel size fits. The first failure stops the run and is also logged as an error
 * under the method's full name. The rule comes from a default BcTransferMFPRule or from the
 * caller, and IsCheckFileSize lets a caller skip the size check.
 */
using AboutUtil;
using AboutWpfControl;
using AboutWpfControl.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace RenroVan.Lib
{
    /// <summary>
    /// MFP転送の規約を検証する(ISO規約等)
    /// </summary>
    public class MfpRuleChecker
    {
        /// <summary>
        /// Rule values read by every check; only the constructors set it.
        /// </summary>
        private BcTransferMFPRule m_mfpRule;

        /// <summary>
        /// ファイルサイズをチェックするか
        /// </summary>
        public bool IsCheckFileSize { get; set; }

        /// <summary>コンストラクタ</summary>
        public MfpRuleChecker()
        {
            // Size checking stays on unless a caller turns it off after construction.
            IsCheckFileSize = true;
            m_mfpRule = new BcTransferMFPRule();
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="rule">MFP転送の規約</param>
        public MfpRuleChecker(BcTransferMFPRule rule)
        {
            IsCheckFileSize = true;
            m_mfpRule = rule;
        }

        /// <summary>
        /// 規約違反の場合はresultにメッセージを設定する
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="result">エラーメッセージ</param>
        /// <returns>規約違反の場合はTRUE</returns>
        public bool IsViolateTheRuleOfMFP(string path, ref string result)
        {
            // Checked first so the later FileInfo and Bitmap calls never meet a missing file.
            if (!File.Exists(path))
            {
                result = Resources.Main_Message_MFP_FileNotFound;
                LogWriter.Write(LogLevel.Error, "MFPのルールチェックに違反がありました。" + result, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }

            //拡張子チェック
            string fileName = Path.GetFileName(path);
            // The file is treated as invalid until an allowed extension matches, so an empty
            // Extensions list fails every file here.
            bool isInvalidFormat = true;
            foreach (var extension in m_mfpRule.Extensions)
            {
                // This is a suffix match that ignores case, so 'scan.JPG' passes an entry of
                // 'jpg'.
                if (fileName.EndsWith(extension, StringComparison.CurrentCultureIgnoreCase))
                {
                    isInvalidFormat = false;
                    break;
                }
            }

            if (isInvalidFormat)
            {
                result = string.Format(Resources.Main_Message_MFP_FileFormatFailed, string.Join(",", m_mfpRule.Extensions));
                LogWriter.Write(LogLevel.Error, "MFPのルールチェックに違反がありました。" + result, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }

            if (IsCheckFileSize)
            {
                FileInfo fileInfo = new FileInfo(path);
                // A MaxFileSize of zero or less means no size limit.
                if (m_mfpRule.MaxFileSize > 0 && fileInfo.Length > m_mfpRule.MaxFileSize)
                {
                    // The limit is shown in megabytes to one decimal, so 5242880 bytes prints as
                    // 5.0.
                    result = string.Format(Resources.Main_Message_MFP_FileSizeFailed, (m_mfpRule.MaxFileSize / 1024.0 / 1024.0).ToString("N1"));
                    LogWriter.Write(LogLevel.Error, "MFPのルールチェックに違反がありました。" + result, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }
            }

            //解像度のチェック
            Bitmap bmp = null;
            // Any exception while loading counts as a file that cannot be opened, which also
            // catches non-image files with an allowed extension.
            try
            {
                //GDIではExceptionが発生する
                bmp = new Bitmap(path);
            }
            catch (Exception)
            {
                result = Resources.Main_Message_MFP_FileCanNotOpen;
                LogWriter.Write(LogLevel.Error, "MFPのルールチェックに違反がありました。" + result, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }

            try
            {
                // The DPI is rounded before comparing, so a PNG's 300 dpi, stored as 11811 dots per
                // metre and read back as 299.9994, passes a 300 rule. Both axes must equal
                // MaxResolution, so a lower DPI fails as well.
                if ((int)Math.Round(bmp.HorizontalResolution) != m_mfpRule.MaxResolution || (int)Math.Round(bmp.VerticalResolution) != m_mfpRule.MaxResolution)
                {
                    result = string.Format(Resources.Main_Message_MFP_FileDpiFailed, m_mfpRule.MaxResolution);
                    LogWriter.Write(LogLevel.Error, "MFPのルールチェックに違反がありました。" + result, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }

                // Width and height are each compared against the long-side limit, so either side
                // over it fails whatever the page orientation.
                if (bmp.Size.Height > m_mfpRule.LongSideMaxPixel || bmp.Size.Width > m_mfpRule.LongSideMaxPixel)
                {
                    result = Resources.Main_Message_MFP_DocumentSizeFailed;
                    LogWriter.Write(LogLevel.Error, "MFPのルールチェックに違反がありました。" + result, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }
            }
            finally
            {
                // Releases the GDI+ image on every path, including the early returns inside the
                // try.
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }

            // All checks passed, and result is left exactly as the caller passed it.
            return false;
        }

    }
}
