using System.Windows.Controls;

namespace ElneRa.Projects.Views
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog : UserControl
    {
        /// <summary>
        /// Paired with ErrorDialogViewModel through the navigation registration in ProjectsModule.
        /// </summary>
        public ErrorDialog()
        {
            InitializeComponent();
        }
    }
}
