using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for DeleteMeasureDialog.xaml
    /// </summary>
    public partial class DeleteMeasureDialog : UserControl
    {
        public DeleteMeasureDialog()
        {
            // Builds the layout from the XAML; without it the dialog stays empty.
            InitializeComponent();
        }
    }
}
