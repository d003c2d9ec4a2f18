using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for CaptureIsZeroDialog.xaml
    /// </summary>
    public partial class CaptureIsZeroDialog : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; logic is in CaptureIsZeroDialogViewModel.
        /// </summary>
        public CaptureIsZeroDialog()
        {
            InitializeComponent();
        }
    }
}
