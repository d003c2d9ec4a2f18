/*
 * Code-behind for the post-calibration screen; it only loads the markup, and Prism pairs it with
 * its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for PostCalibrationView.xaml
    /// </summary>
    public partial class PostCalibrationView : UserControl
    {
        public PostCalibrationView()
        {
            InitializeComponent();
        }
    }
}
