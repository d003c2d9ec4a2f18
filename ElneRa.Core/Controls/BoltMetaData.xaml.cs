/*
 * Code-behind for a bolt metadata control whose text input handler lets only digits through.
 */
using Prism.Events;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElneRa.Core.Controls
{
    /// <summary>
    /// Interaction logic for BoltMetaData.xaml
    /// </summary>
    public partial class BoltMetaData : UserControl
    {
        public BoltMetaData()
        {
            InitializeComponent();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); 
            // Handled becomes true when the typed text holds any non-digit, so "7" passes while
            // "7a" or "." is dropped.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
