// Stand-in for OxyPlot.Wpf (not served by the package registry): only the members this program calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using OxyPlot.Axes;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
[assembly: XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]

namespace OxyPlot.Wpf
{
    /// <summary>An axis or series of a Plot: a logical child of it, so bindings see its DataContext.</summary>
    public abstract class PlotElement : FrameworkElement
    {
        internal Plot Owner { get; set; }

        protected static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotElement)d).Owner?.InvalidatePlot();
        }
    }

    public class LinearAxis : PlotElement
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(AxisPosition), typeof(LinearAxis), new PropertyMetadata(AxisPosition.Left, Changed));

        /// <summary>NaN (the default) fits the axis to the data.</summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(LinearAxis), new PropertyMetadata(double.NaN, Changed));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(LinearAxis), new PropertyMetadata(double.NaN, Changed));

        public AxisPosition Position { get => (AxisPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        internal bool IsHorizontal => Position == AxisPosition.Bottom || Position == AxisPosition.Top;
    }

    public class LineSeries : PlotElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(LineSeries), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(LineSeries), new PropertyMetadata(null, Changed));

        /// <summary>DataPoint items.</summary>
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        internal List<DataPoint> GetPoints()
        {
            var points = new List<DataPoint>();
            try
            {
                foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
                {
                    // Only items that are DataPoint values are plotted and any other item is
                    // skipped, whereas OxyPlot's LineSeries can also map other items through
                    // DataFieldX and DataFieldY or IDataPointProvider.
                    if (item is DataPoint point)
                    {
                        points.Add(point);
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                // Changed while being read from another thread; the change notification redraws.
            }

            return points;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (LineSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= series.OnItemsChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += series.OnItemsChanged;
            }

            series.Owner?.InvalidatePlot();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Owner?.InvalidatePlot();
        }
    }
}
