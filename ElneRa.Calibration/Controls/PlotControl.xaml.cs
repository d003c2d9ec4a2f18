/*
 * Code-behind for a WPF plot control that draws a current curve, a reference curve, a vertical
 * position indicator and a horizontal trigger line. Callers set Current, Reference, Length and
 * Trigger. Whenever either curve changes, the X bounds are recomputed and the indicator is rebuilt
 * from them. A Trigger change rebuilds the trigger line from the lower bound. The derived values
 * Indicator, Flank, Minimum and Maximum are private dependency properties. The control sets itself
 * as the DataContext of its content, so the XAML's bindings read these values from the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using ElneRa.Core.Extensions;
using Prism.Ioc;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace ElneRa.Calibration.Controls
{
    /// <summary>
    /// Interaction logic for PlotControl.xaml
    /// </summary>
    public partial class PlotControl : UserControl
    {
        public DataPoint[] Current
        {
            get { return (DataPoint[])GetValue(CurrentProperty); }
            set { SetValue(CurrentProperty, value); }
        }
        /// <summary>
        /// Shares ReferenceChanged with Reference, so replacing the current curve also recomputes
        /// the bounds. When both curves are set, Reference still decides the X range.
        /// </summary>
        public static readonly DependencyProperty CurrentProperty =
            DependencyProperty.Register("Current", typeof(DataPoint[]), typeof(PlotControl), new PropertyMetadata(null, ReferenceChanged));
        public string CurrentTitle
        {
            get { return (string)GetValue(CurrentTitleProperty); }
            set { SetValue(CurrentTitleProperty, value); }
        }
        public static readonly DependencyProperty CurrentTitleProperty =
            DependencyProperty.Register("CurrentTitle", typeof(string), typeof(PlotControl), new PropertyMetadata(null));

        /// <summary>
        /// This is the single change callback for both curves. It forwards to the instance so the
        /// bounds and the indicator are rebuilt.
        /// </summary>
        private static void ReferenceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotControl)d).OnReferenceChanged();
        }
        public DataPoint[] Reference
        {
            get { return (DataPoint[])GetValue(ReferenceProperty); }
            set { SetValue(ReferenceProperty, value); }
        }
        public static readonly DependencyProperty ReferenceProperty =
            DependencyProperty.Register("Reference", typeof(DataPoint[]), typeof(PlotControl), new PropertyMetadata(null, ReferenceChanged));

        private static void LengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotControl)d).OnLengthChanged();
        }
        public double Length
        {
            get { return (double)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }
        /// <summary>
        /// Defaults to 0.0. Each change only rebuilds the indicator, using the bounds already
        /// stored.
        /// </summary>
        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.Register("Length", typeof(double), typeof(PlotControl), new PropertyMetadata(0.0, LengthChanged));

        private static void TriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PlotControl)d).OnTriggerChanged();
        }
        public Point? Trigger
        {
            get { return (Point?)GetValue(TriggerProperty); }
            set { SetValue(TriggerProperty, value); }
        }
        /// <summary>
        /// Nullable, so setting null clears the trigger line instead of drawing one at the origin.
        /// </summary>
        public static readonly DependencyProperty TriggerProperty =
            DependencyProperty.Register("Trigger", typeof(Point?), typeof(PlotControl), new PropertyMetadata(null, TriggerChanged));

        private DataPoint[] Indicator
        {
            get { return (DataPoint[])GetValue(IndicatorProperty); }
            set { SetValue(IndicatorProperty, value); }
        }
        /// <summary>
        /// These are derived values kept as dependency properties, so the plot's bindings update
        /// when they are reassigned. Only this class writes them.
        /// </summary>
        private static readonly DependencyProperty IndicatorProperty =
            DependencyProperty.Register("Indicator", typeof(DataPoint[]), typeof(PlotControl), new PropertyMetadata(null));
        private DataPoint[] Flank
        {
            get { return (DataPoint[])GetValue(FlankProperty); }
            set { SetValue(FlankProperty, value); }
        }
        private static readonly DependencyProperty FlankProperty =
            DependencyProperty.Register("Flank", typeof(DataPoint[]), typeof(PlotControl), new PropertyMetadata(null));

        private double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        /// <summary>
        /// Minimum and Maximum hold the X range of the curve that defines the bounds. Both are 0
        /// when no curve is set.
        /// </summary>
        private static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(PlotControl), new PropertyMetadata(0.0));
        private double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        private static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(PlotControl), new PropertyMetadata(0.0));

        public PlotControl()
        {
            InitializeComponent();

            // Bindings in the XAML content resolve against this control, not against any
            // DataContext inherited from the parent.
            content.DataContext = this;
        }

        private void OnReferenceChanged()
        {
            // Reference wins over Current. For example, with Reference X spanning 0 to 500 and
            // Current X spanning 10 to 480, the bounds are 0 and 500.
            if (Reference != null)
            {
                // The bounds are the first and last X values, so each curve array is read as
                // ordered by X.
                Minimum = Reference[0].X;
                Maximum = Reference[Reference.Length - 1].X;
            }
            else if (Current != null)
            {
                Minimum = Current[0].X;
                Maximum = Current[Current.Length - 1].X;
            }
            else
            {
                Minimum = 0;
                Maximum = 0;
            }

            // The indicator position depends on the bounds, so it must be rebuilt after they
            // change or it would stay at the old scale.
            OnLengthChanged();
        }
        private void OnLengthChanged()
        {
            if (Reference != null || Current != null)
            {
                // Length is passed through the Range extension together with the current bounds to
                // get the indicator's X.
                var l = Length.Range(Minimum, Maximum);
                // The indicator is a vertical segment at that X, running from Y 0 to Y 255.
                Indicator = new DataPoint[] { new DataPoint(l, 0), new DataPoint(l, 255) };
            }
            else { Indicator = null; }
        }
        private void OnTriggerChanged()
        {
            if (Trigger != null && (Reference != null || Current != null))
            {
                // The trigger line runs horizontally from the lower bound to the trigger point.
                // For example, with Minimum 0 and Trigger (120, 80), it goes from (0, 80) to (120,
                // 80).
                Flank = new DataPoint[] { new DataPoint(Minimum, Trigger.Value.Y), new DataPoint(Trigger.Value.X, Trigger.Value.Y) };
            }
            else { Flank = null; }
        }
    }
}
