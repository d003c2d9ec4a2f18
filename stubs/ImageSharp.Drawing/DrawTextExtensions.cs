// Stand-in for SixLabors.ImageSharp.Drawing (not to be used here): only the members this program calls. DrawText fills the glyph outlines of SixLabors.Fonts (non-zero winding, no anti-aliasing).
using System;
using System.Collections.Generic;
using System.Numerics;
using SixLabors.Fonts;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    public static class DrawTextExtensions
    {
        /// <summary>
        /// Draws the text with its top-left corner at the location (72 dpi): the glyph outlines are
        /// flattened to edges and filled by scanline with the non-zero winding rule, the colour
        /// blended by its alpha.
        /// </summary>
        public static IImageProcessingContext DrawText(this IImageProcessingContext source, string text, Font font, Color color, PointF location)
        {
            if (string.IsNullOrEmpty(text))
            {
                return source;
            }

            var outline = new Outline();
            TextRenderer.RenderTextTo(outline, text, new TextOptions(font) { Origin = new Vector2(location.X, location.Y) });
            if (outline.Edges.Count == 0)
            {
                return source;
            }

            var min = new Vector2(float.MaxValue);
            var max = new Vector2(float.MinValue);
            foreach (var (a, b) in outline.Edges)
            {
                min = Vector2.Min(min, Vector2.Min(a, b));
                max = Vector2.Max(max, Vector2.Max(a, b));
            }

            var box = Rectangle.Intersect(
                new Rectangle(new Point(0, 0), source.GetCurrentSize()),
                Rectangle.FromLTRB((int)MathF.Floor(min.X), (int)MathF.Floor(min.Y), (int)MathF.Ceiling(max.X), (int)MathF.Ceiling(max.Y)));
            if (box.Width <= 0 || box.Height <= 0)
            {
                return source;
            }

            // The colour is always laid over the pixels below by its alpha, and the context's
            // drawing options (blending mode, anti-aliasing) are never read, whereas
            // ImageSharp.Drawing's DrawText follows the options set on the processing context.
            var fill = color.ToPixel<RgbaVector>().ToVector4();
            var keep = 1 - fill.W;
            return source.ProcessPixelRowsAsVector4((row, start) =>
            {
                // Where the row's pixel centres cross the edges, and which way each edge runs.
                var y = start.Y + 0.5f;
                var crossings = new List<(float X, int Winding)>();
                foreach (var (a, b) in outline.Edges)
                {
                    if ((a.Y <= y) != (b.Y <= y))
                    {
                        crossings.Add((a.X + (y - a.Y) / (b.Y - a.Y) * (b.X - a.X), b.Y > a.Y ? 1 : -1));
                    }
                }

                crossings.Sort((p, q) => p.X.CompareTo(q.X));
                var winding = 0;
                for (var i = 0; i < crossings.Count - 1; i++)
                {
                    winding += crossings[i].Winding;
                    if (winding == 0)
                    {
                        continue;
                    }

                    var from = Math.Max(0, (int)MathF.Ceiling(crossings[i].X - 0.5f) - start.X);
                    var to = Math.Min(row.Length, (int)MathF.Ceiling(crossings[i + 1].X - 0.5f) - start.X);
                    for (var x = from; x < to; x++)
                    {
                        var under = row[x];
                        row[x] = new Vector4(
                            fill.X * fill.W + under.X * keep,
                            fill.Y * fill.W + under.Y * keep,
                            fill.Z * fill.W + under.Z * keep,
                            fill.W + under.W * keep);
                    }
                }
            }, box);
        }

        /// <summary>Collects the glyph outlines as straight edges, curves flattened to 8 segments.</summary>
        private sealed class Outline : IGlyphRenderer
        {
            private const int Segments = 8;
            private Vector2 _start;
            private Vector2 _current;

            public List<(Vector2 A, Vector2 B)> Edges { get; } = new List<(Vector2 A, Vector2 B)>();

            public void MoveTo(Vector2 point)
            {
                _start = point;
                _current = point;
            }

            public void LineTo(Vector2 point)
            {
                Edges.Add((_current, point));
                _current = point;
            }

            public void QuadraticBezierTo(Vector2 secondControlPoint, Vector2 point)
            {
                var from = _current;
                for (var i = 1; i <= Segments; i++)
                {
                    var t = (float)i / Segments;
                    LineTo((1 - t) * (1 - t) * from + 2 * (1 - t) * t * secondControlPoint + t * t * point);
                }
            }

            public void CubicBezierTo(Vector2 secondControlPoint, Vector2 thirdControlPoint, Vector2 point)
            {
                var from = _current;
                for (var i = 1; i <= Segments; i++)
                {
                    var t = (float)i / Segments;
                    var u = 1 - t;
                    LineTo(u * u * u * from + 3 * u * u * t * secondControlPoint + 3 * u * t * t * thirdControlPoint + t * t * t * point);
                }
            }

            public void EndFigure()
            {
                if (_current != _start)
                {
                    LineTo(_start);
                }
            }

            public bool BeginGlyph(in FontRectangle bounds, in GlyphRendererParameters parameters) => true;

            public void BeginFigure()
            {
            }

            public void EndGlyph()
            {
            }

            public void BeginText(in FontRectangle bounds)
            {
            }

            public void EndText()
            {
            }

            public TextDecorations EnabledDecorations() => TextDecorations.None;

            public void SetDecoration(TextDecorations textDecorations, Vector2 start, Vector2 end, float thickness)
            {
            }
        }
    }
}
