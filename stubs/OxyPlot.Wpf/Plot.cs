// Stand-in for OxyPlot.Wpf (not served by the package registry): only the members this program calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    /// <summary>Draws its line series as polylines scaled to its axes (ranges fit the data where not set).</summary>
    public class Plot : Control
    {
        public Plot()
        {
            Axes.CollectionChanged += OnElementsChanged;
            Series.CollectionChanged += OnElementsChanged;
        }

        public ObservableCollection<LinearAxis> Axes { get; } = new ObservableCollection<LinearAxis>();

        public ObservableCollection<LineSeries> Series { get; } = new ObservableCollection<LineSeries>();

        protected override IEnumerator LogicalChildren => Axes.Cast<object>().Concat(Series).GetEnumerator();

        /// <summary>Redraws; callable from any thread.</summary>
        internal void InvalidatePlot()
        {
            if (Dispatcher.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var size = RenderSize;
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(size));

            var foreground = Foreground ?? Brushes.Black;
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            FormattedText Text(string s, double emSize, Brush brush) =>
                new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, emSize, brush, pixelsPerDip);

            double top = 6;
            var area = new Rect(50, top, Math.Max(0, size.Width - 60), Math.Max(0, size.Height - top - 24));
            if (area.Width < 1 || area.Height < 1)
            {
                return;
            }

            var lines = Series.Select(s => (series: s, points: s.GetPoints())).ToList();
            var (xMin, xMax) = Range(Axes.FirstOrDefault(a => a.IsHorizontal), lines.SelectMany(l => l.points).Select(p => p.X));
            var (yMin, yMax) = Range(Axes.FirstOrDefault(a => !a.IsHorizontal), lines.SelectMany(l => l.points).Select(p => p.Y));

            var axisPen = new Pen(foreground, 1);
            dc.DrawRectangle(null, axisPen, area);
            var label = FontSize * 0.9;
            // Each axis is labelled only at its two ends, with no ticks or grid lines, whereas
            // OxyPlot axes draw labelled ticks along their whole length.
            dc.DrawText(Text(yMax.ToString("G4"), label, foreground), new Point(2, area.Top));
            var yMinText = Text(yMin.ToString("G4"), label, foreground);
            dc.DrawText(yMinText, new Point(2, area.Bottom - yMinText.Height));
            dc.DrawText(Text(xMin.ToString("G4"), label, foreground), new Point(area.Left, area.Bottom + 2));
            var xMaxText = Text(xMax.ToString("G4"), label, foreground);
            dc.DrawText(xMaxText, new Point(area.Right - xMaxText.Width, area.Bottom + 2));

            Point ToScreen(DataPoint p) => new Point(
                area.Left + (p.X - xMin) / (xMax - xMin) * area.Width,
                area.Bottom - (p.Y - yMin) / (yMax - yMin) * area.Height);

            dc.PushClip(new RectangleGeometry(area));
            var legendY = area.Top + 2;
            for (var i = 0; i < lines.Count; i++)
            {
                var (series, points) = lines[i];
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    var drawing = false;
                    foreach (var point in points)
                    {
                        // An undefined (NaN) point breaks the line.
                        if (double.IsNaN(point.X) || double.IsNaN(point.Y))
                        {
                            drawing = false;
                        }
                        else if (drawing)
                        {
                            context.LineTo(ToScreen(point), true, false);
                        }
                        else
                        {
                            context.BeginFigure(ToScreen(point), false, false);
                            drawing = true;
                        }
                    }
                }

                dc.DrawGeometry(null, new Pen(foreground, 1.5), geometry);

                if (!string.IsNullOrEmpty(series.Title))
                {
                    var legend = Text(series.Title, label, foreground);
                    dc.DrawText(legend, new Point(area.Right - legend.Width - 4, legendY));
                    legendY += legend.Height;
                }
            }

            dc.Pop();
        }

        private static (double min, double max) Range(LinearAxis axis, System.Collections.Generic.IEnumerable<double> values)
        {
            var data = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            // An end the axis leaves unset fits the data exactly, with no padding, whereas OxyPlot
            // axes by default widen the data range by a small padding at each end.
            var min = axis != null && !double.IsNaN(axis.Minimum) ? axis.Minimum : data.DefaultIfEmpty(0).Min();
            var max = axis != null && !double.IsNaN(axis.Maximum) ? axis.Maximum : data.DefaultIfEmpty(1).Max();
            return max > min ? (min, max) : (min, min + 1);
        }

        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (PlotElement element in e.OldItems ?? Array.Empty<PlotElement>())
            {
                element.Owner = null;
                RemoveLogicalChild(element);
            }

            foreach (PlotElement element in e.NewItems ?? Array.Empty<PlotElement>())
            {
                element.Owner = this;
                AddLogicalChild(element);
            }

            InvalidatePlot();
        }
    }
}
