using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for PreMesurmentGuideView.xaml
    /// </summary>
    public partial class PreMesurmentGuideView : UserControl
    {
        public PreMesurmentGuideView()
        {
            // Loads the layout and bindings declared in PreMesurmentGuideView's XAML.
            InitializeComponent();
        }
    }
}
