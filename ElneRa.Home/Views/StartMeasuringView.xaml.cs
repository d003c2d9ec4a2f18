using System.Windows.Controls;

namespace ElneRa.Home.Views
{
    /// <summary>
    /// Interaction logic for StartMeasuringView.xaml
    /// </summary>
    public partial class StartMeasuringView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; HomeModule pairs this view with StartMeasuringViewModel.
        /// </summary>
        public StartMeasuringView()
        {
            InitializeComponent();
        }
    }
}
