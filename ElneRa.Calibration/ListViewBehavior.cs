/*
 * Attached property that hides and restores a GridViewColumn. Setting it to false saves the
 * column's width and header style, then shrinks the column to zero width and drops that style;
 * setting it to true puts the saved values back. The saved values sit in a weak table keyed by the
 * column, so they do not keep a discarded column alive.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration
{
    public class ListViewBehavior : Control
    {
        static readonly ConditionalWeakTable<GridViewColumn, ColumnValues> OriginalColumnValues =
            new ConditionalWeakTable<GridViewColumn, ColumnValues>();

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached(
       "IsVisible", typeof(bool), typeof(ListViewBehavior), new PropertyMetadata(true, OnIsVisibleChanged));

        public static bool GetIsVisible(DependencyObject obj) => (bool)obj.GetValue(IsVisibleProperty);
        public static void SetIsVisible(DependencyObject obj, bool value) => obj.SetValue(IsVisibleProperty, value);

        static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on anything other than a GridViewColumn has no effect.
            if (!(d is GridViewColumn target))
                return;

            // An auto width of NaN is saved as NaN and comes back as auto.
            if (!GetIsVisible(target))
            {
                // stash the original values
                var original = OriginalColumnValues.GetOrCreateValue(target);
                original.Width = target.Width;
                original.Style = target.HeaderContainerStyle;

                // hide the column
                target.Width = 0;
                target.HeaderContainerStyle = null;
            }
            else
            {
                // show the column
                if (target.Width == 0
                    && OriginalColumnValues.TryGetValue(target, out ColumnValues original))
                {
                    // Restores only while the column is still zero wide and has saved values; a
                    // column widened by hand while hidden keeps that width and does not get its
                    // style back.
                    target.HeaderContainerStyle = original.Style;
                    target.Width = original.Width;
                }
            }
        }

        private class ColumnValues
        {
            public Style Style { get; set; }
            public double Width { get; set; }
        }
    }
}
