/*
 * Gives fast per-pixel access to a Bitmap by locking its whole area as 24-bit RGB in the
 * constructor, then reading and writing bytes of that buffer through Marshal. The lock is held
 * until Dispose; after that, GetPixel and SetPixel fall back to the Bitmap's own methods.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AboutMediaDrive
{
    public class FastBitmap : IDisposable
    {
        private Bitmap _bmp;
        private BitmapData _img;

        public FastBitmap(Bitmap original)
        {
            _bmp = original;
            BeginAccess();
        }

        private void BeginAccess()
        {
            _img = _bmp.LockBits(new Rectangle(0, 0, _bmp.Width, _bmp.Height),
            ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
        }

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed == true)
                return;

            if (disposing == true)
            {
                if (_img != null)
                {
                    _bmp.UnlockBits(_img);
                    _img = null;
                }
            }

            disposed = true;
        }

        public Color GetPixel(int x, int y)
        {
            if (_img == null)
                return _bmp.GetPixel(x, y);

            IntPtr ptr = _img.Scan0;
            // Byte offset of the pixel is 3 bytes per pixel plus Stride bytes per row, because
            // rows can be padded; for x=2, y=1 and a stride of 12 this gives 6+12=18.
            int loc = x * 3 + (_img.Stride) * y;
            // Format24bppRgb stores each pixel as blue, green, red with no alpha, so the returned
            // colour is always opaque.
            byte B = Marshal.ReadByte(ptr, loc);
            byte G = Marshal.ReadByte(ptr, loc + 1);
            byte R = Marshal.ReadByte(ptr, loc + 2);
            return Color.FromArgb(R, G, B);
        }

        public void SetPixel(int x, int y, Color col)
        {
            if (_img == null)
            {
                _bmp.SetPixel(x, y, col);
                return;
            }

            IntPtr ptr = _img.Scan0;
            int loc = x * 3 + (_img.Stride) * y;
            Marshal.WriteByte(ptr, loc, col.B);
            Marshal.WriteByte(ptr, loc + 1, col.G);
            Marshal.WriteByte(ptr, loc + 2, col.R);
        }
    }
}
