// Stand-in for ZXing.Net.Bindings.Windows.Compatibility (not served by the package registry): only the members this program calls.
using System.Drawing;
using ZXing.Windows.Compatibility;

namespace ZXing
{
    /// <summary>A barcode reader for System.Drawing bitmaps.</summary>
    public class BarcodeReader : BarcodeReader<Bitmap>
    {
        public BarcodeReader()
            : base(bitmap => new BitmapLuminanceSource(bitmap))
        {
        }
    }
}
