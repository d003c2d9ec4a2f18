using System.Windows.Controls;

namespace ElneRa.Measuring.Views
{
    /// <summary>
    /// Interaction logic for SaveProjectDialog.xaml
    /// </summary>
    public partial class SaveProjectDialog : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour lives in the view model.
        /// </summary>
        public SaveProjectDialog()
        {
            InitializeComponent();
        }
    }
}
