// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        IModuleCatalog AddModule<T>() where T : IModule;
    }

    /// <summary>Module types in the order they were added; PrismApplication creates them through the container.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IReadOnlyList<Type> Modules => _modules;

        public IModuleCatalog AddModule<T>() where T : IModule
        {
            if (!_modules.Contains(typeof(T))) _modules.Add(typeof(T));
            return this;
        }
    }
}
