using System.Drawing;

namespace AboutHotProfile
{
    /// <summary>
    /// 依頼画像の読み込み
    /// </summary>
    public static class VerifierImage
    {
        /// <summary>
        /// TIFF ファイルの 1 ページ目を Bitmap にする (ファイルはロックしない)
        /// </summary>
        public static Bitmap CreateBitmapFromTiffFile(string path)
        {
            using (Image image = Image.FromFile(path))
            {
                return new Bitmap(image);
            }
        }
    }
}
