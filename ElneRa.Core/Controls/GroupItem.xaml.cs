/*
 * Code-behind for a group tile that, when selected, broadcasts its bound ProjectGroup through
 * Prism's event aggregator.
 */
using ElneRa.Core.Events;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;

namespace ElneRa.Core.Controls
{
    /// <summary>
    /// Interaction logic for GroupItem.xaml
    /// </summary>
    public partial class GroupItem : UserControl
    {
        public GroupItem()
        {
            InitializeComponent();
        }

        private void GroupSelected(object sender, RoutedEventArgs e)
        {
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // DataContext must be a ProjectGroup or the cast throws, and the aggregator is fetched
            // from the service locator on every click.
            eventAggregator.GetEvent<GroupItemSelectedEvent>().Publish((Models.ProjectGroup)DataContext);
        }
    }
}
