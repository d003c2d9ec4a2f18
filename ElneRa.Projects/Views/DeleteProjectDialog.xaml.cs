namespace ElneRa.Projects.Views
{
    using System.Windows.Controls;


    /// <summary>
    /// Interaction logic for DeleteProjectDialog.xaml
    /// </summary>
    public partial class DeleteProjectDialog : UserControl
    {
        /// <summary>
        /// Paired with DeleteProjectDialogViewModel through the registration in ProjectsModule.
        /// </summary>
        public DeleteProjectDialog()
        {
            InitializeComponent();
        }
    }
}
