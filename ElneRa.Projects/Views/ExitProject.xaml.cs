namespace ElneRa.Projects.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExitProject.xaml
    /// </summary>
    public partial class ExitProject : UserControl
    {
        /// <summary>
        /// Paired with ExitProjectViewModel through the dialog registration in ProjectsModule.
        /// </summary>
        public ExitProject()
        {
            InitializeComponent();
        }
    }
}
