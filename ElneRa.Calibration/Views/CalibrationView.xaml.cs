/*
 * Code-behind for the calibration screen; it only loads the markup, and Prism pairs it with its
 * view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for CalibrationView.xaml
    /// </summary>
    public partial class CalibrationView : UserControl
    {
        public CalibrationView()
        {
            InitializeComponent();
        }
    }
}
