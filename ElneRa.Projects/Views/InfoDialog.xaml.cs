using System.Windows.Controls;

namespace ElneRa.Projects.Views
{
    /// <summary>
    /// Interaction logic for InfoDialog.xaml
    /// </summary>
    public partial class InfoDialog : UserControl
    {
        /// <summary>
        /// Paired with InfoDialogViewModel through the navigation registration in ProjectsModule.
        /// </summary>
        public InfoDialog()
        {
            InitializeComponent();
        }
    }
}
