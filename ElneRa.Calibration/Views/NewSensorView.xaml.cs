/*
 * Code-behind for the new-sensor screen. Its number boxes accept only digits and one decimal
 * point, and a typed comma turns into that point.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for NewSensorView.xaml
    /// </summary>
    public partial class NewSensorView : UserControl
    {
        public NewSensorView()
        {
            InitializeComponent();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            Regex regex = new Regex("[^0-9.]+");
            // The regex flags any character that is neither a digit nor a dot, and e.Handled set
            // to true stops that character from reaching the box.
            bool _Handle = regex.IsMatch(e.Text);

            // Comma Handling
            if (e.Text == ",")
            {
                if (!tbox.Text.Contains("."))
                {
                    // The dot goes at the end of the text whatever the caret position, and the
                    // caret is moved to the end. The comma itself stays blocked, so typing a comma
                    // into "7" gives "7.".
                    tbox.Text += ".";
                    tbox.Select(tbox.Text.Length, 0);
                }
            }

            // Dot's Handling
            if (e.Text == ".")
            {
                // Once a dot exists, another is refused, so "3.25" stays as it is.
                if (tbox.Text.Contains("."))
                {
                    _Handle = true;
                }
            }
            e.Handled = _Handle;
        }
    }
}
