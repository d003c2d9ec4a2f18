using System.Windows.Controls;

namespace ElneRa.Calibration.Views
{
    /// <summary>
    /// Interaction logic for RemoveRodDialog.xaml
    /// </summary>
    public partial class RemoveRodDialog : UserControl
    {
        public RemoveRodDialog()
        {
            // Loads the layout and bindings declared in RemoveRodDialog's XAML.
            InitializeComponent();
        }
    }
}
