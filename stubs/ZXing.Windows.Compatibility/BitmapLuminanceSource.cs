// Stand-in for ZXing.Net.Bindings.Windows.Compatibility (not served by the package registry): only the members this program calls.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ZXing.Windows.Compatibility
{
    /// <summary>The grey level of each pixel of a bitmap; transparent pixels count as white.</summary>
    internal class BitmapLuminanceSource : BaseLuminanceSource
    {
        public BitmapLuminanceSource(Bitmap bitmap)
            : base(bitmap.Width, bitmap.Height)
        {
            var format = bitmap.PixelFormat;
            if (format == PixelFormat.Format24bppRgb || format == PixelFormat.Format32bppRgb || format == PixelFormat.Format32bppArgb)
            {
                ReadPixels(bitmap, format);
                return;
            }

            // Other layouts (indexed, 16 bpp, 48/64 bpp, premultiplied) are drawn into a 32 bpp copy first.
            using var copy = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(copy))
            {
                graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            }

            ReadPixels(copy, PixelFormat.Format32bppArgb);
        }

        private BitmapLuminanceSource(byte[] luminances, int width, int height)
            : base(luminances, width, height)
        {
        }

        protected override LuminanceSource CreateLuminanceSource(byte[] newLuminances, int width, int height)
        {
            return new BitmapLuminanceSource(newLuminances, width, height);
        }

        private void ReadPixels(Bitmap bitmap, PixelFormat format)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var bytesPerPixel = format == PixelFormat.Format24bppRgb ? 3 : 4;
            var hasAlpha = format == PixelFormat.Format32bppArgb;

            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);
            try
            {
                var row = new byte[width * bytesPerPixel];
                for (var y = 0; y < height; y++)
                {
                    // Scan0 is the top row; a negative stride walks bottom-up storage.
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);

                    for (var x = 0; x < width; x++)
                    {
                        var p = x * bytesPerPixel;
                        // GDI+ keeps pixels as B, G, R[, A].
                        var luminance = (row[p + 2] * RChannelWeight + row[p + 1] * GChannelWeight + row[p] * BChannelWeight) >> ChannelWeight;
                        if (hasAlpha)
                        {
                            var alpha = row[p + 3];
                            luminance = (luminance * alpha + 255 * (255 - alpha)) / 255;
                        }

                        luminances[y * width + x] = (byte)luminance;
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
