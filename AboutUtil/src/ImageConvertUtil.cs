/*
 * Resizes an image file so its longer side has a given pixel length, saves it in a chosen format,
 * and reports failure as an empty path. Convert loads the source and lets GetSizeChangedBitmap
 * scale it in proportion. It then builds the output name from the source's base name and the
 * extension that GetExtensionString maps from the format, and saves. GetFormatType maps an
 * extension string back to a format.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D; //InterpolationMode高品質縮小画像のために必要

namespace AboutUtil
{
    public class ImageConvertUtil
    {
        /// <summary>
        /// Returns the saved file's full path, or an empty string when the input file is missing or
        /// any load, resize or save step throws.
        /// </summary>
        public static string Convert( string inputImageFilePath, string outputDirPath, ImageFormat formatType, int longSidePixel )
        {
            //ファイル存在チェック
            if ( !File.Exists( inputImageFilePath ) )
            {
                return string.Empty;
            }

            Bitmap bitmap = null;
            Bitmap convertBitmap = null;
            string fullName = string.Empty;

            try
            {
                //リサイズするイメージのファイル名を取得する
                string name = Path.GetFileNameWithoutExtension( inputImageFilePath );

                bitmap = new Bitmap( inputImageFilePath );

                convertBitmap = GetSizeChangedBitmap( bitmap, longSidePixel, bitmap.Width, bitmap.Height );

                //保存パスを作成
                fullName = Path.Combine( outputDirPath, string.Format( "{0}.{1}", name, GetExtensionString( formatType ) ) );

                // The output keeps the input's base name, so photo.png saved as Jpeg becomes
                // photo.jpg in outputDirPath. A format with no mapped extension gives a name
                // ending in a dot.
                convertBitmap.Save( fullName, formatType );
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                if ( bitmap != null )
                {
                    bitmap.Dispose();
                }

                if ( convertBitmap != null )
                {
                    convertBitmap.Dispose();
                }
            }

            return fullName;
        }

        /// <summary>
        /// 画像ファイルBitmap取得
        /// </summary>
        public static Bitmap GetSizeChangedBitmap( Bitmap bitmap, int longSidePixel, int originalWidth, int originalHeight )
        {
            int width;
            int height;

            //横の方がなげー画像？
            bool isLandscape = originalWidth >= originalHeight;
            // Worked example: a 4000x3000 image with longSidePixel 800 is landscape with scale
            // 0.2, giving 800x600; a 3000x4000 image gives 600x800. A square counts as landscape,
            // and a target above the long side enlarges the image. A value of zero or less skips
            // resizing and returns the input instance itself, not a copy.
            if ( longSidePixel > 0 )
            {
                int long_side = isLandscape ? originalWidth : originalHeight;
                int short_side = isLandscape ? originalHeight : originalWidth;

                //倍率計算
                double scale = longSidePixel / (double)long_side;

                long_side = longSidePixel;
                // The cast truncates, so 1000x333 scaled to 500 gives a short side of 166 rather
                // than a rounded 167.
                short_side = (int)( short_side * scale );

                width = isLandscape ? long_side : short_side;
                height = isLandscape ? short_side : long_side;

                Bitmap resizeBitmap = new Bitmap( width, height );
                Graphics graphics = Graphics.FromImage( resizeBitmap );

                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage( bitmap, 0, 0, resizeBitmap.Width, resizeBitmap.Height );

                return resizeBitmap;
            }

            //リサイズ要素なければそのまま返す
            return bitmap;
        }

        /// <summary>
        /// imageFormat を拡張子文字列に変換
        /// </summary>
        /// <param name="formatType"></param>
        /// <returns></returns>
        public static string GetExtensionString( ImageFormat formatType )
        {
            // Compared with Equals, and only the five formats below are mapped; any other, such as
            // Icon, yields an empty string.
            if ( formatType.Equals( ImageFormat.Bmp ) )
            {
                return "bmp";
            }
            else if ( formatType.Equals( ImageFormat.Gif ) )
            {
                return "gif";
            }
            else if ( formatType.Equals( ImageFormat.Jpeg ) )
            {
                return "jpg";
            }
            else if ( formatType.Equals( ImageFormat.Png ) )
            {
                return "png";
            }
            else if ( formatType.Equals( ImageFormat.Tiff ) )
            {
                return "tif";
            }

            return string.Empty;
        }

        public static ImageFormat GetFormatType( string format )
        {
            // Matching ignores case but is otherwise exact, so "JPG" maps to Jpeg while "jpeg" or
            // any unknown string falls through to Gif. A null format throws.
            if ( format.ToLower() == "bmp" )
            {
                return ImageFormat.Bmp;
            }
            else if ( format.ToLower() == "gif" )
            {
                return ImageFormat.Gif;
            }
            else if ( format.ToLower() == "jpg" )
            {
                return ImageFormat.Jpeg;
            }
            else if ( format.ToLower() == "png" )
            {
                return ImageFormat.Png;
            }
            else if ( format.ToLower() == "tif" )
            {
                return ImageFormat.Tiff;
            }
            else
            {
                return ImageFormat.Gif;
            }
        }
    }
}
