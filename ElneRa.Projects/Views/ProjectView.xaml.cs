/*
 * Turns clicks inside the project view's group rows into event-aggregator messages, a delete
 * confirmation and a documentation pop-up. Each handler gets the clicked row's ProjectGroup from
 * the sender's DataContext and the ProjectViewModel from the view's own DataContext. Toggling a
 * group open prepares a pending sub group in NewGroup, which SubGroupAdded later adds to the group
 * and replaces. Services are fetched from the ServiceLocator on each use.
 */
namespace ElneRa.Projects.Views
{
    using CommonServiceLocator;
    using ElneRa.Core;
    using ElneRa.Core.Events;
    using ElneRa.Core.Models;
    using ElneRa.Projects.Events;
    using ElneRa.Projects.ViewModels;
    using Prism.Events;
    using Prism.Services.Dialogs;
    using System;
    using System.Linq;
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

        /// <summary>
        /// The cast throws if the DataContext is anything other than a ProjectViewModel.
        /// </summary>
        private ProjectViewModel ViewModel => (ProjectViewModel)DataContext;

        private static IEventAggregator Events => ServiceLocator.Current.GetInstance<IEventAggregator>();

        /// <summary>
        /// The group of the template row the clicked element sits in.
        /// </summary>
        private static ProjectGroup GroupOf(object sender) => (ProjectGroup)((FrameworkElement)sender).DataContext;

        private void MainGroupAdded(object sender, RoutedEventArgs e)
        {
            Events.GetEvent<NewMainGroupAddedEvent>().Publish(ViewModel.NewGroup);
        }

        /// <summary>
        /// Opening a group also starts the sub group it may receive.
        /// </summary>
        private void GroupToggled(object sender, RoutedEventArgs e)
        {
            var group = GroupOf(sender);
            if (group.Selected)
            {
                // The pending sub group is numbered one past the current children. For example, a
                // group with 2 children prepares number 3.
                group.NewGroup = new ProjectGroup(ViewModel.ThisProject.Id, group, group.Children.Count + 1);
                Events.GetEvent<ProjectMainGroupSelectedEvent>().Publish(group);
            }
            else
            {
                Events.GetEvent<ProjectMainGroupDeSelectedEvent>().Publish(group);
            }
        }

        private void SubGroupAdded(object sender, RoutedEventArgs e)
        {
            var group = GroupOf(sender);
            var newGroup = group.NewGroup;
            // The pending group is added first, so the Count read on the next line already
            // includes it. For example, 3 children before the click gives 4, and the next pending
            // group is numbered 5.
            group.Children.Add(newGroup);
            group.NewGroup = new ProjectGroup(ViewModel.ThisProject.Id, group, group.Children.Count + 1);
            // The group that was just added is published, not the new pending one.
            Events.GetEvent<NewGroupAddedEvent>().Publish(newGroup);
        }

        private void ImportIntoGroup(object sender, RoutedEventArgs e)
        {
            Events.GetEvent<ImportIntoGroupEvent>().Publish(GroupOf(sender));
        }

        private void AddImage(object sender, RoutedEventArgs e)
        {
            Events.GetEvent<AddImageEvent>().Publish(GroupOf(sender));
        }

        private void DeleteGroup(object sender, RoutedEventArgs e)
        {
            var group = GroupOf(sender);
            // The "title" key is the one the delete dialog's view model reads when it opens.
            var parameters = new DialogParameters { { "title", "Delete group" } };
            ServiceLocator.Current.GetInstance<IDialogService>().ShowDialog("DeleteGroupDialog", parameters, result =>
            {
                // Only OK publishes the delete, so Cancel leaves the group in place.
                if (result.Result == ButtonResult.OK)
                {
                    Events.GetEvent<DeleteGroupEvent>().Publish(group);
                }
            });
        }

        private void ShowDocumentation(object sender, RoutedEventArgs e)
        {
            var container = new DocumentationViewContainer
            {
                ImageUrls = GroupOf(sender).DocumentationImages.ToArray(),
                SourceProject = ViewModel.ThisProject
            };
            ServiceLocator.Current.GetInstance<IApplicationCommands>().PopUpCommand.Execute(
                new Tuple<string, INavigationPayload>("DocumentationView", container));
        }
    }
}
