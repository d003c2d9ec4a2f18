// Stands in for AForge.NET's ContrastCorrection filter.
using System;
using System.Drawing;

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// Stretches each colour channel away from mid-grey by (100 + factor) / 100: 50 makes the
    /// contrast one and a half times stronger, negative factors soften it.
    /// </summary>
    public class ContrastCorrection
    {
        private readonly byte[] _table = new byte[256];

        public ContrastCorrection(int factor)
        {
            var scale = Math.Max(0, 100 + factor) / 100.0;
            for (var v = 0; v < 256; v++)
            {
                _table[v] = (byte)Math.Clamp((int)Math.Round((v - 128) * scale + 128), 0, 255);
            }
        }

        public Bitmap Apply(Bitmap image)
        {
            return Pixels.Transform(image, bytes =>
            {
                for (var i = 0; i < bytes.Length; i += 4)
                {
                    bytes[i] = _table[bytes[i]];
                    bytes[i + 1] = _table[bytes[i + 1]];
                    bytes[i + 2] = _table[bytes[i + 2]];
                }
            });
        }
    }
}
