namespace ElneRa.Projects.Views
{
    using ElneRa.Core.Models;
    using ElneRa.Projects.ViewModels;

    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProjectView.xaml
    /// </summary>
    public partial class ProjectView : UserControl
    {
        /// <summary>
        /// Paired with ProjectViewModel through the navigation registration in ProjectsModule, via
        /// this view.
        /// </summary>
        public ProjectView()
        {
            InitializeComponent();
        }
    }
}
