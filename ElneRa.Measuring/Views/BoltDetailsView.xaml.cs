using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for BoltDetailsView.xaml
    /// </summary>
    public partial class BoltDetailsView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in BoltDetailsViewModel.
        /// </summary>
        public BoltDetailsView()
        {
            InitializeComponent();
        }
    }
}
