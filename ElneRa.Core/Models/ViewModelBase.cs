/*
 * ViewModelBase is an abstract navigation-aware view model that keeps the shared application
 * commands and lets subclasses override the navigation callbacks.
 */
namespace ElneRa.Core.Models
{
    using Prism.Mvvm;
    using Prism.Regions;

    public abstract class ViewModelBase : BindableBase, INavigationAware
    {
        protected readonly IApplicationCommands ApplicationCommands;

        protected ViewModelBase(IApplicationCommands applicationCommands)
        {
            this.ApplicationCommands = applicationCommands;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Always returning true lets Prism reuse an existing instance instead of creating a new
        /// view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Navigates to the home view through the shared navigation command.
        /// </summary>
        protected void GoHome()
        {
            this.ApplicationCommands.NavigateCommand.Execute(NavigationNames.HomeView);
        }
    }
}
