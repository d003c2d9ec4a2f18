/*
 * Code-behind for the new-rod screen; it filters typed input in number boxes down to digits and
 * one decimal point.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for NewRodView.xaml
    /// </summary>
    public partial class NewRodView : UserControl
    {
        public NewRodView()
        {
            InitializeComponent();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            Regex regex = new Regex("[^0-9.]+");
            // Any character other than a digit or dot is blocked. A comma is blocked as well, but
            // if the text has no dot yet, a dot is added at the end and the caret moves after it,
            // so typing a comma into "12" gives "12.".
            bool _Handle = regex.IsMatch(e.Text);

            // Comma Handling
            if (e.Text == ",")
            {
                if (!tbox.Text.Contains("."))
                {
                    tbox.Text += ".";
                    tbox.Select(tbox.Text.Length, 0);
                }
            }

            // Dot's Handling
            if (e.Text == ".")
            {
                // A second dot is refused, so typing "." into "1.5" leaves it unchanged.
                if (tbox.Text.Contains("."))
                {
                    _Handle = true;
                }
            }
            e.Handled = _Handle;
        }
    }
}
