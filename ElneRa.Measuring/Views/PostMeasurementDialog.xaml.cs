using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for PostMeasurementDialog.xaml
    /// </summary>
    public partial class PostMeasurementDialog : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in the view model.
        /// </summary>
        public PostMeasurementDialog()
        {
            InitializeComponent();
        }
    }
}
