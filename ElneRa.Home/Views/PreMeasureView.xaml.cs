using System.Windows.Controls;

namespace ElneRa.Home.Views
{
    /// <summary>
    /// Interaction logic for PreMeasureView.xaml
    /// </summary>
    public partial class PreMeasureView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; HomeModule pairs this view with PreMeasureViewModel.
        /// </summary>
        public PreMeasureView()
        {
            InitializeComponent();
        }
    }
}
