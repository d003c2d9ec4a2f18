using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for ScanTagView.xaml
    /// </summary>
    public partial class ScanTagView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in the view model.
        /// </summary>
        public ScanTagView()
        {
            InitializeComponent();
        }
    }
}
