/*
 * Code-behind for the bolt form; apart from loading XAML, it has only a handler that blocks
 * non-digit text input.
 */
namespace ElneRa.Projects.Views
{
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for BoltsView.xaml
    /// </summary>
    public partial class BoltsView : UserControl
    {
        public BoltsView()
        {
            InitializeComponent();
        }

        public void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Any character outside 0 to 9 marks the input handled and cancels it: "7" passes, "-"
            // or "." is blocked.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
