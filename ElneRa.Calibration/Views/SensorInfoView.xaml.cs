using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for SensorInfoView.xaml
    /// </summary>
    public partial class SensorInfoView : UserControl
    {
        public SensorInfoView()
        {
            // Loads the layout and bindings declared in SensorInfoView's XAML.
            InitializeComponent();
        }
    }
}
