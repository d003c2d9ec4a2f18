/*
 * Maps a sync State to a coloured brush for display, and throws for any bound value that is not a
 * State.
 */
using ElneRa.Core.Cloud;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ElneRa.Core.Converters
{

    [ValueConversion(typeof(State), typeof(System.Drawing.Color))]
    public class SyncInfoValueColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value also fails this test and throws.
            if (!(value is State))
                throw new ArgumentException("value not of type StateValue");
            var state = (State)value;
            // NotSyncedUp is green, Conflict red, Modified orange, NotSyncedDown light sea green
            // and Same white; any other State returns Colors.Black.
            switch (state)
            {
                case State.NotSyncedUp:
                    return new SolidColorBrush(Colors.Green);
                case State.Conflict:
                    return new SolidColorBrush(Colors.Red);
                case State.Modified:
                    return new SolidColorBrush(Colors.Orange);
                case State.NotSyncedDown:
                    return new SolidColorBrush(Colors.LightSeaGreen);
                case State.Same:
                    return new SolidColorBrush(Colors.White);
                default:
                    return Colors.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back yields null for every input.
            return null;
        }
    }

}
