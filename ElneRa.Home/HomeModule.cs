/*
 * Plugs the home screens into Prism. RegisterTypes maps each of the four views to its view model
 * for navigation under the view's class name. OnInitialized then shows HomeView in the Body region
 * through the region manager received in the constructor.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using ElneRa.Core;
using ElneRa.Home.Views;
using ElneRa.Home.ViewModels;

namespace ElneRa.Home
{
    public class HomeModule : IModule
    {
        private IRegionManager _regionManager;
        public HomeModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;

        }
        /// <summary>
        /// Prism runs this after RegisterTypes, so the HomeView name is already registered when the
        /// request is made.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _regionManager.RequestNavigate(RegionNames.Body, "HomeView");
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<HomeView,HomeViewModel>();
            containerRegistry.RegisterForNavigation<StartMeasuringView, StartMeasuringViewModel>();
            containerRegistry.RegisterForNavigation<PreMeasureView, PreMeasureViewModel>();
            containerRegistry.RegisterForNavigation<ErrorView, ErrorViewModel>();
            
         
        }
        
    }
}
