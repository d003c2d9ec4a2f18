/*
 * Code-behind for the calibration capture screen; it only loads the markup, and Prism pairs it
 * with its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for CalibrationCaptureView.xaml
    /// </summary>
    public partial class CalibrationCaptureView : UserControl
    {
        public CalibrationCaptureView()
        {
            InitializeComponent();
        }
    }
}
