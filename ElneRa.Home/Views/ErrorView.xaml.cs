using System.Windows.Controls;

namespace ElneRa.Home.Views
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml
    /// </summary>
    public partial class ErrorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; HomeModule pairs this view with ErrorViewModel.
        /// </summary>
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
