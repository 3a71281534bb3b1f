/*
 * Static, stateless helpers used independently of one another: converting a GDI+ image to a WPF
 * BitmapImage through PNG bytes in memory, rendering a UIElement to a bitmap at a chosen DPI,
 * expanding %Folder% and {Date} style tokens in strings, stripping characters not allowed in file
 * names, and mapping a type name string to a Type. The single-argument capture overload only fixes
 * the DPI and delegates to the two-argument one. The image and visual methods log failures and
 * return null instead of throwing, so callers must check for null; the string helpers throw on
 * null input.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;

namespace AboutUtil
{
	/// <summary>
	/// Shared helpers for image conversion, visual capture, and path/name variable substitution.
	/// </summary>
	public class GlueUtility
	{
        /// <summary>
        /// Copying into a new Bitmap lets the caller keep ownership of the source image; only the
        /// copy is disposed here, and the result is rebuilt from PNG bytes, so it does not depend
        /// on the source after return.
        /// </summary>
        public static BitmapImage ConvertImageToWpfBitmap( System.Drawing.Image image )
        {
            try
            {
                // Returns null on null input or any failure, never throws; failures are only
                // logged.
                if( image == null ) return null;
                using( var originalBitmap = new System.Drawing.Bitmap( image ) )
                {
                if(originalBitmap == null ) return null;
				var bitmapImage = new BitmapImage();
                // bitmapImageはImageのSourceにセットできるだけで、pictureBoxのImageプロパティで使用すると例外出るから、MemoryStreamを経由させる
                using( var ms = new MemoryStream() )
                {
                    // PNG is lossless and keeps the alpha channel, so transparency in the source
                    // survives the conversion.
                    originalBitmap.Save( ms, System.Drawing.Imaging.ImageFormat.Png );

                    bitmapImage.BeginInit();
                    // The stream is copied to a new MemoryStream because the using block disposes
                    // ms before the image may be loaded.
                    bitmapImage.StreamSource = new MemoryStream( ms.ToArray() );
                    bitmapImage.EndInit();
                }
				return bitmapImage;
                }
			}
			catch(Exception ex )
			{
				LogWriter.WriteException( "ConvertImageToWpfBitmap", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
				return null;
			}
		}


#region Visual

        /// <summary>
        /// 指定したビジュアルの画像を、Bitmap形式で出力する
        /// </summary>
        public static BitmapSource CreateBitmapSourceFromVisual( UIElement target )
        {
            LogWriter.Write( LogLevel.Debug, $"CreateBitmapSourceFromVisual Start", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
            // 300 dpi gives a print-quality capture; for example, a 96x48 element becomes 300x150
            // pixels.
            var dpiX = 300;
            var dpiY = 300;
            try
            {
                // The Point carries the DPI pair: X is the horizontal DPI and Y the vertical one.
                // The catch below only sees failures outside the overload, because that overload
                // catches its own exceptions and returns null.
                return CreateBitmapSourceFromVisual( target, new Point( dpiX, dpiY ) );
            }
            catch( Exception ex )
            {
                LogWriter.WriteException( "CreateBitmapSourceFromVisual", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                return null;
            }
        }

        /// <summary>
        /// 指定したビジュアルの画像を、Bitmap形式で出力する
        /// </summary>
        public static BitmapSource CreateBitmapSourceFromVisual( UIElement target, Point dpi )
        {
            LogWriter.Write( LogLevel.Debug, $"CreateBitmapSourceFromVisual Start", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
            var dpiX = dpi.X;
            var dpiY = dpi.Y;
            try
            {
                if( target == null )
                {
                    return null;
                }

                // RenderSize is in device-independent units (1/96 inch) and stays zero until the
                // element has been laid out. A zero size gives a zero pixel dimension, which
                // RenderTargetBitmap rejects, so the catch below returns null.
                var height = target.RenderSize.Height;
                var width = target.RenderSize.Width;
                // The pixel size is the DIP size scaled by dpi/96 and truncated by the int cast.
                // For example, a 200x100 element at 150 dpi gives 200*150/96 = 312.5 → 312 and
                // 100*150/96 = 156.25 → 156 pixels.
                var renderBitmap =
                        new RenderTargetBitmap(
                        (int)( width * dpiX / 96.0 ),
                        (int)( height * dpiY / 96.0 ),
                        dpiX, dpiY, PixelFormats.Pbgra32 );
                // Drawing through a VisualBrush at the origin captures the element regardless of
                // its position in its parent.
                var visualBrush = new VisualBrush( target );

                var drawingVisual = new DrawingVisual();
                using( var dc = drawingVisual.RenderOpen() )
                {
                    // The rectangle is given in DIPs, and the bitmap's own DPI scales it up to
                    // fill the pixel buffer sized above.
                    dc.DrawRectangle( visualBrush, null, new Rect( new Point(), new Point( width, height ) ) );
                }
                // Rendering runs on the calling thread, so this method must be called on the
                // thread that owns target.
                renderBitmap.Render( drawingVisual );
                LogWriter.Write( LogLevel.Debug, $"CreateBitmapSourceFromVisual End", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );

                return renderBitmap;
            }
            catch( Exception ex )
            {
                LogWriter.WriteException( "CreateBitmapSourceFromVisual", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                return null;
            }
        }

#endregion

        /// <summary>
        /// Tokens are case-sensitive and replaced in order; unknown %...% tokens are left as they
        /// are. Throws on null path.
        /// </summary>
        public static string ResolvePathName(string path)
		{
			// %MyDocuments% and %Personal% both expand to SpecialFolder.Personal. No token is a
			// prefix of another once the closing % is included (for example, %Desktop% does not
			// match inside %DesktopDirectory%), so the order of the replacements does not change
			// the result.
			var newPath = path.Replace( "%MyDocuments%", Environment.GetFolderPath( Environment.SpecialFolder.Personal ) );
			newPath = newPath.Replace( "%Desktop%", Environment.GetFolderPath( Environment.SpecialFolder.Desktop ) );
			newPath = newPath.Replace( "%Programs%", Environment.GetFolderPath( Environment.SpecialFolder.Programs ) );
			newPath = newPath.Replace( "%Personal%", Environment.GetFolderPath( Environment.SpecialFolder.Personal ) );
			newPath = newPath.Replace( "%Favorites%", Environment.GetFolderPath( Environment.SpecialFolder.Favorites ) );
			newPath = newPath.Replace( "%Startup%", Environment.GetFolderPath( Environment.SpecialFolder.Startup ) );
			newPath = newPath.Replace( "%Recent%", Environment.GetFolderPath( Environment.SpecialFolder.Recent ) );
			newPath = newPath.Replace( "%SendTo%", Environment.GetFolderPath( Environment.SpecialFolder.SendTo ) );
			newPath = newPath.Replace( "%MyMusic%", Environment.GetFolderPath( Environment.SpecialFolder.MyMusic ) );
			newPath = newPath.Replace( "%StartMenu%", Environment.GetFolderPath( Environment.SpecialFolder.StartMenu ) );
			newPath = newPath.Replace( "%DesktopDirectory%", Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory ) );
			newPath = newPath.Replace( "%Templates%", Environment.GetFolderPath( Environment.SpecialFolder.Templates ) );
			newPath = newPath.Replace( "%ApplicationData%", Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) );
			newPath = newPath.Replace( "%LocalApplicationData%", Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) );
			newPath = newPath.Replace( "%InternetCache%", Environment.GetFolderPath( Environment.SpecialFolder.InternetCache ) );
			newPath = newPath.Replace( "%History%", Environment.GetFolderPath( Environment.SpecialFolder.History ) );
			newPath = newPath.Replace( "%CommonApplicationData%", Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ) );
			newPath = newPath.Replace( "%System%", Environment.GetFolderPath( Environment.SpecialFolder.System ) );
			newPath = newPath.Replace( "%ProgramFiles%", Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles ) );
			newPath = newPath.Replace( "%MyPictures%", Environment.GetFolderPath( Environment.SpecialFolder.MyPictures ) );
			newPath = newPath.Replace( "%CommonProgramFiles%", Environment.GetFolderPath( Environment.SpecialFolder.CommonProgramFiles ) );
			newPath = newPath.Replace( "%CommonApplicationData%", Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ) );
			// This resolves to the current working directory, not the exe's folder.
			newPath = newPath.Replace( "%MyApplicationDirectory%", Directory.GetCurrentDirectory() );

			return newPath;
		}

		/// <summary>
		/// Every token reads DateTime.Now separately, so tokens in one name can straddle a second
		/// boundary.
		/// </summary>
		public static string ResolveVariables( string baseName )
		{
			// サブディレクトリ名などで使える変数の解決
			string name = baseName.Replace( "{Date}", DateTime.Now.ToString( "yyyyMMdd" ) );
			// "{Date}" with its closing brace does not match inside "{DateTime}" or
			// "{FormattedDate}", so each token is replaced only by its own line.
			name = name.Replace( "{DateTime}", DateTime.Now.ToString( "yyyyMMddHHmmss" ) );
			// In .NET custom formats, "/" and ":" are placeholders for the current culture's date
			// and time separators, so the Formatted* tokens can differ by culture. Because those
			// separators can include characters that are invalid in file names, the result may
			// need EliminateInvaridFileNameChars before it is used as a path segment. HH is the
			// 24-hour clock.
			name = name.Replace( "{FormattedDate}", DateTime.Now.ToString( "yyyy/MM/dd" ) );
			name = name.Replace( "{FormattedDateTime}", DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" ) );
			return name;
		}

		/// <summary>
		/// Invalid characters are removed, not replaced with a substitute: "a/b" becomes "ab", and
		/// an empty string is returned unchanged. A null baseString throws at IndexOfAny.
		/// </summary>
		public static string EliminateInvaridFileNameChars( string baseString )
		{
			string removeResult = baseString;

			// 不正な文字を取り除く
			char[] invalidChars = Path.GetInvalidFileNameChars();
			// Quick scan first, so the per-character replacements run only when something invalid
			// is present.
			if( removeResult.IndexOfAny( invalidChars ) >= 0 )
			{
				// 取り除き対象文字で置き換え
				foreach( char c in invalidChars )
				{
					// Replacing with an empty string removes every occurrence of c in one call, so
					// each invalid character needs only a single pass.
					removeResult = removeResult.Replace( c.ToString(), string.Empty );
				}
			}
			return removeResult;
		}
		

		/// <summary>
		/// Only "number", compared case-insensitively, maps to double; null or anything else maps
		/// to string.
		/// </summary>
		public static Type GetTypeFromTypeString( string typeStr )
		{
			// 型番の取得
			Type ret = null;
			// The null check comes first, so null falls through to the string default instead of
			// throwing; "Number" and "NUMBER" both map to double.
			if( typeStr != null && typeStr.ToUpper() == "NUMBER" )
			{
				ret = typeof( double );
			}
			else
			{
				// default
				ret = typeof( string );
			}

			return ret;
		}
	}
	

}
