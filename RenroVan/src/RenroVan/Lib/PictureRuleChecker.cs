/*
 * Checks an image file against size rules and puts the first violation, as a resource message,
 * into the ref result. Each violation is also logged as an error. The message type chosen at
 * construction picks ScanSnap or user-selection wording for size errors. Returns true on any
 * violation and false when the image passes, leaving result unchanged.
 */
using AboutUtil;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;

namespace RenroVan.Lib
{
    public class PictureRuleChecker
    {
        /// <summary>
        /// Selects only which message set is used; the rules are the same for both.
        /// </summary>
        public enum PictureRuleMesssageType
        {
            ScanSnap,
            UserSelection,
        }

        /// <summary>
        /// Width and height must each lie from 300 to 3500 pixels inclusive, and the longer side
        /// must be at least 900.
        /// </summary>
        private const int MAX_PIXEL = 3500;
        private const int MIN_PIXEL = 300;
        private const int MIN_PIXEL_AT_LONG_SIDE = 900;

        private PictureRuleMesssageType m_messageType { get; set; }

        public PictureRuleChecker(PictureRuleMesssageType type)
        {
            m_messageType = type;
        }

        public bool ExistsImageSizeViolation(string path, ref string result)
        {
            // A missing file counts as a violation, and its message does not include the path.
            if (!File.Exists(path))
            {
                result = AboutWpfControl.Properties.Resources.Main_Message_Scan_FileNotFound;
                LogWriter.Write(LogLevel.Error, "画像のルールチェックに違反がありました。" + result + Environment.NewLine + path, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }
            Bitmap bitmap = null;
            try
            {
                try
                {
                    // Any exception while opening the bitmap, such as an unreadable or unsupported
                    // file, is reported as a violation.
                    bitmap = new Bitmap(path);
                }
                catch (Exception)
                {
                    result = AboutWpfControl.Properties.Resources.Main_Message_Scan_FileCanNotOpen + "\r\n" + path;
                    LogWriter.Write(LogLevel.Error, "画像のルールチェックに違反がありました。" + result + Environment.NewLine + path, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }
                bool hasError = false;
                // Width is checked first, then height, then the long side, and only the first
                // failure is reported. Example: a 200 by 5000 image reports only the width error.
                if (bitmap.Size.Width < MIN_PIXEL || bitmap.Size.Width > MAX_PIXEL)
                {
                    result = m_messageType == PictureRuleMesssageType.ScanSnap ? AboutWpfControl.Properties.Resources.Main_Message_Scan_ScanSnap_WidthError : AboutWpfControl.Properties.Resources.Main_Message_Scan_File_WidthError;
                    hasError = true;
                }
                else if (bitmap.Size.Height < MIN_PIXEL || bitmap.Size.Height > MAX_PIXEL)
                {
                    result = m_messageType == PictureRuleMesssageType.ScanSnap ? AboutWpfControl.Properties.Resources.Main_Message_Scan_ScanSnap_HeightError : AboutWpfControl.Properties.Resources.Main_Message_Scan_File_HeightError;
                    hasError = true;
                }
                else
                {
                    // Example: 800 by 700 passes both range checks, but its long side of 800 is
                    // under 900, so it fails. 900 by 300 passes.
                    var longSide = bitmap.Size.Height > bitmap.Size.Width ? bitmap.Size.Height : bitmap.Size.Width;
                    if (longSide < MIN_PIXEL_AT_LONG_SIDE)
                    {
                        result = m_messageType == PictureRuleMesssageType.ScanSnap ? AboutWpfControl.Properties.Resources.Main_Message_Scan_ScanSnap_LongSideError : AboutWpfControl.Properties.Resources.Main_Message_Scan_File_LongSideError;
                        hasError = true;
                    }
                }
                if (hasError)
                {
                    LogWriter.Write(LogLevel.Error, "画像のルールチェックに違反がありました。" + result + Environment.NewLine + path, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return true;
                }
            }
            finally
            {
                // Runs on every return inside the try, including the violation returns, so the
                // bitmap is always released.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
            return false;
        }
    }
}
