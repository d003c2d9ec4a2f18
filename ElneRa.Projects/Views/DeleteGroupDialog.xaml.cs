using System.Windows.Controls;


namespace ElneRa.Projects.Views
{
    /// <summary>
    /// Interaction logic for DeleteGroupDialog.xaml
    /// </summary>
    public partial class DeleteGroupDialog : UserControl
    {
        /// <summary>
        /// Paired with DeleteGroupDialogViewModel through the registration in ProjectsModule.
        /// </summary>
        public DeleteGroupDialog()
        {
            InitializeComponent();
        }
    }
}
