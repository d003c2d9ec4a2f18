/*
 * Code-behind for the calibration processing screen; it only loads the markup, and Prism pairs it
 * with its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for ProcessingCalibrationView.xaml
    /// </summary>
    public partial class ProcessingCalibrationView : UserControl
    {
        public ProcessingCalibrationView()
        {
            InitializeComponent();
        }
    }
}
