// Stands in for AForge.NET's image handling: the 32 bpp pixel access the filters below share.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging
{
    internal static class Pixels
    {
        /// <summary>
        /// Draws the image into a new 32 bpp bitmap and lets the transform rewrite its BGRA bytes.
        /// </summary>
        public static Bitmap Transform(Bitmap image, Action<byte[]> transform)
        {
            var result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
            }

            var data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                var bytes = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                transform(bytes);
                Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            }
            finally
            {
                result.UnlockBits(data);
            }

            return result;
        }
    }
}
