/*
 * Code-behind for the remove-sensor dialog; it only loads the markup, and Prism pairs it with its
 * view model.
 */
using ElneRa.Calibration.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for RemoveSensorDialog.xaml
    /// </summary>
    public partial class RemoveSensorDialog : UserControl
    {
        public RemoveSensorDialog()
        {
            InitializeComponent();
        }
    }
}
