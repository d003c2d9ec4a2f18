/*
 * One-way converter that shows an element only when the bound integer equals the integer written
 * in the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElneRa.Core.Converters
{
    public class IntToVisibilityConverter : IValueConverter
    {
        private object GetVisibility(int value, int target)
        {
            if (value == target)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not an int, null included, collapses the element.
            if (!(value is int))
                return Visibility.Collapsed;

            int i = (int)value;
            // The parameter must be a string holding an integer, or int.Parse throws; value 2 with
            // "2" gives Visible, with "3" Collapsed.
            int target = int.Parse((string)parameter);

            return GetVisibility(i, target);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
