using System.Drawing;
using System.IO;

namespace AboutHotProfile
{
    /// <summary>
    /// 依頼画像の読み込み
    /// </summary>
    public static class VerifierImage
    {
        /// <summary>
        /// TIFF ファイルの 1 ページ目を Bitmap にする (ファイルはロックしない)。依頼 CSV の "\" 区切りのパスも読む
        /// </summary>
        public static Bitmap CreateBitmapFromTiffFile(string path)
        {
            using (Image image = Image.FromFile(path.Replace('\\', Path.DirectorySeparatorChar)))
            {
                return new Bitmap(image);
            }
        }
    }
}
