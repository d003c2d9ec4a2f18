using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for ScanTagModal.xaml
    /// </summary>
    public partial class ScanTagModal : UserControl
    {
        public ScanTagModal()
        {
            // Loads the layout and bindings declared in ScanTagModal's XAML.
            InitializeComponent();
        }
    }
}
