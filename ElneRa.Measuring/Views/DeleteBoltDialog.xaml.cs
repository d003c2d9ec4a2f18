using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for DeleteBoltDialog.xaml
    /// </summary>
    public partial class DeleteBoltDialog : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in the view model.
        /// </summary>
        public DeleteBoltDialog()
        {
            InitializeComponent();
        }
    }
}
