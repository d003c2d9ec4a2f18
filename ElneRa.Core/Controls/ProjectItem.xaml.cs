using ElneRa.Core.Events;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;

namespace ElneRa.Core.Controls
{
    /// <summary>
    /// Interaction logic for ProjectItem.xaml
    /// </summary>
    public partial class ProjectItem : UserControl
    {
        public ProjectItem()
        {
            InitializeComponent();
        }

        private void ProjectSelected(object sender, RoutedEventArgs e)
        {
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // The DataContext must be a Project, as in the project list's item template.
            eventAggregator.GetEvent<ProjectSelectedEvent>().Publish((Models.Project)DataContext);
        }
    }
}
