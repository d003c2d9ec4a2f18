// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.DryIoc
{
    /// <summary>
    /// Application base: builds the container, registers the framework services, runs RegisterTypes,
    /// configures modules and region behaviours, creates the shell, initializes the modules, then shows the shell.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        private readonly ModuleCatalog _moduleCatalog = new ModuleCatalog();
        private Window _shell;

        public PrismApplication()
        {
        }

        protected IContainerExtension Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new PrismContainer();
            Container = container;
            container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            container.RegisterSingleton(typeof(IRegionBehaviorFactory), typeof(RegionBehaviorFactory));
            container.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            container.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            container.RegisterInstance(typeof(IModuleCatalog), _moduleCatalog);
            ViewModelLocationProvider.SetDefaultViewModelFactory(container.Resolve);
            var locator = new ContainerServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);

            RegisterTypes(container);
            ConfigureModuleCatalog(_moduleCatalog);
            ConfigureDefaultRegionBehaviors(container.Resolve<IRegionBehaviorFactory>());
            RegionManager.SetDefaultRegionManager(container.Resolve<IRegionManager>() as RegionManager);

            _shell = CreateShell();
            if (_shell != null) MainWindow = _shell;
            InitializeModules();
            OnInitialized();
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        /// <summary>
        /// This base body adds no behaviour, whereas Prism's registers its default region
        /// behaviours, so regions here get only the behaviours an override adds.
        /// </summary>
        protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
        }

        /// <summary>Creates each catalogued module through the container, in order, and calls RegisterTypes then OnInitialized.</summary>
        protected virtual void InitializeModules()
        {
            foreach (var moduleType in _moduleCatalog.Modules)
            {
                var module = (IModule)Container.Resolve(moduleType);
                module.RegisterTypes(Container);
                module.OnInitialized(Container);
            }
        }

        protected virtual void OnInitialized()
        {
            if (_shell == null) return;
            MainWindow = _shell;
            _shell.Show();
        }

        private sealed class ContainerServiceLocator : ServiceLocatorImplBase
        {
            private readonly IContainerProvider _container;

            public ContainerServiceLocator(IContainerProvider container) => _container = container;

            protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType);

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                if (_container is IContainerRegistry registry && !registry.IsRegistered(serviceType)) return Array.Empty<object>();
                return new[] { _container.Resolve(serviceType) };
            }
        }
    }
}
