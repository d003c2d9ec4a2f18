/*
 * Registers the settings screen with Prism so the application can reach it through region
 * navigation.
 */
namespace ElneRa.Settings
{
    using ElneRa.Settings.Views;
    using Prism.Ioc;
    using Prism.Modularity;

    public class SettingsModule : IModule
    {
        #region Methods

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Navigating by SettingsView's name creates the view with a SettingsViewModel
            // attached.
            containerRegistry.RegisterForNavigation<SettingsView, ViewModels.SettingsViewModel>();
        }

        #endregion Methods
    }
}
