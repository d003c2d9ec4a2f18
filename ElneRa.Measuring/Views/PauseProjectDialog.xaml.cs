using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for PauseProjectDialog.xaml
    /// </summary>
    public partial class PauseProjectDialog : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in the view model.
        /// </summary>
        public PauseProjectDialog()
        {
            InitializeComponent();
        }
    }
}
