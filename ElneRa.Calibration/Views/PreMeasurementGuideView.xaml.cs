using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for PreMeasurementGuideView.xaml
    /// </summary>
    public partial class PreMeasurementGuideView : UserControl
    {
        public PreMeasurementGuideView()
        {
            // Loads the layout and bindings declared in PreMeasurementGuideView's XAML.
            InitializeComponent();
        }
    }
}
