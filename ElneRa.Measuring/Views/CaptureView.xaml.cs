using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for CaptureView.xaml
    /// </summary>
    public partial class CaptureView : UserControl
    {
        


        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in the view model.
        /// </summary>
        public CaptureView()
        {
            InitializeComponent();
        }
    }
}
