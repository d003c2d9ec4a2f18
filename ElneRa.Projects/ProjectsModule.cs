/*
 * Prism module for the project screens. It registers each view with its view model, for region
 * navigation or as a dialog. Once initialized, it points the CachedImage file cache at a
 * CachedImages folder beside the executable. Prism calls RegisterTypes before OnInitialized, so
 * every registration exists before any later navigation.
 */
namespace ElneRa.Projects
{
    using ElneRa.Projects.ViewModels;
    using ElneRa.Projects.Views;
    using Prism.Ioc;
    using Prism.Modularity;
    using Prism.Regions;
    using System;

    public class ProjectsModule : IModule
    {
        private IRegionManager _regionManager;

        public ProjectsModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // These settings live on static members, so they apply to every user of that cache in
            // the process.
            CachedImage.FileCache.AppCacheMode = CachedImage.FileCache.CacheMode.Folder;
            CachedImage.FileCache.AppCacheDirectory = AppDomain.CurrentDomain.BaseDirectory + "\\CachedImages\\";
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<ProjectsView, ProjectsViewModel>();
            containerRegistry.RegisterForNavigation<ProjectView, ProjectViewModel>();
            containerRegistry.RegisterForNavigation<BoltsView, BoltsViewModel>();
            containerRegistry.RegisterForNavigation<DocumentationView, DocumentationViewModel>();
            // ExitProject is the only pair registered as a Prism dialog; every other pair here is
            // registered for navigation.
            containerRegistry.RegisterDialog<ExitProject, ExitProjectViewModel>();
            containerRegistry.RegisterForNavigation<DeleteProjectDialog, DeleteProjectDialogViewModel>();
            containerRegistry.RegisterForNavigation<DeleteGroupDialog, ViewModels.DeleteGroupDialogViewModel>();
            containerRegistry.RegisterForNavigation<ErrorDialog, ViewModels.ErrorDialogViewModel>();
            containerRegistry.RegisterForNavigation<InfoDialog, ViewModels.InfoDialogViewModel>();
            containerRegistry.RegisterForNavigation<ImportSm2, Projects.ViewModels.ImportSm2ViewModel>();
        }
    }
}
