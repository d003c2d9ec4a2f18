// Stands in for AForge.NET's Grayscale filter.
using System;
using System.Drawing;

namespace AForge.Imaging.Filters
{
    /// <summary>Replaces each pixel by the weighted sum of its red, green and blue.</summary>
    public class Grayscale
    {
        private readonly double _red;
        private readonly double _green;
        private readonly double _blue;

        public Grayscale(double red, double green, double blue)
        {
            _red = red;
            _green = green;
            _blue = blue;
        }

        public Bitmap Apply(Bitmap image)
        {
            return Pixels.Transform(image, bytes =>
            {
                for (var i = 0; i < bytes.Length; i += 4)
                {
                    var grey = (byte)Math.Clamp((int)Math.Round(_blue * bytes[i] + _green * bytes[i + 1] + _red * bytes[i + 2]), 0, 255);
                    bytes[i] = bytes[i + 1] = bytes[i + 2] = grey;
                }
            });
        }

        public static class CommonAlgorithms
        {
            /// <summary>The ITU-R BT.709 luma weights.</summary>
            public static readonly Grayscale BT709 = new Grayscale(0.2126, 0.7152, 0.0722);
        }
    }
}
