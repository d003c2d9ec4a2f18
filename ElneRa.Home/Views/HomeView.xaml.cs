using System.Windows.Controls;

namespace ElneRa.Home.Views
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; HomeModule pairs this view with HomeViewModel.
        /// </summary>
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
