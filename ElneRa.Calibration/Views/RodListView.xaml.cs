using System.Windows;
using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for RodListView.xaml
    /// </summary>
    public partial class RodListView : UserControl
    {
        public RodListView()
        {
            // Loads the layout and bindings declared in RodListView's XAML.
            InitializeComponent();
        }
    }
}
