using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for SensorListView.xaml
    /// </summary>
    public partial class SensorListView : UserControl
    {
        public SensorListView()
        {
            // Loads the layout and bindings declared in SensorListView's XAML.
            InitializeComponent();
        }
    }
}
