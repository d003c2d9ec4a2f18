// Stand-in for SixLabors.ImageSharp.Drawing (not to be used here): only the members this program calls. It does not render glyphs.
using System.Numerics;
using SixLabors.Fonts;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    public static class DrawTextExtensions
    {
        /// <summary>
        /// Marks where the text goes: fills the box the text measures (72 dpi) at the location with
        /// the colour, blended by its alpha, so the image carries a visible label band.
        /// </summary>
        public static IImageProcessingContext DrawText(this IImageProcessingContext source, string text, Font font, Color color, PointF location)
        {
            if (string.IsNullOrEmpty(text))
            {
                return source;
            }

            var size = TextMeasurer.MeasureSize(text, new TextOptions(font));
            var box = Rectangle.Intersect(
                new Rectangle(new Point(0, 0), source.GetCurrentSize()),
                Rectangle.Round(new RectangleF(location.X, location.Y, size.Width, size.Height)));
            if (box.Width <= 0 || box.Height <= 0)
            {
                return source;
            }

            var fill = color.ToPixel<RgbaVector>().ToVector4();
            var keep = 1 - fill.W;
            return source.ProcessPixelRowsAsVector4(row =>
            {
                for (var i = 0; i < row.Length; i++)
                {
                    var under = row[i];
                    row[i] = new Vector4(
                        fill.X * fill.W + under.X * keep,
                        fill.Y * fill.W + under.Y * keep,
                        fill.Z * fill.W + under.Z * keep,
                        fill.W + under.W * keep);
                }
            }, box);
        }
    }
}
