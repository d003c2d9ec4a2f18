// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public class NavigationParameters : ParametersBase
    {
    }

    public class NavigationContext
    {
        public NavigationContext(Uri uri, NavigationParameters parameters)
        {
            Uri = uri;
            // Prism also reads query parameters from the Uri (such as 'Foo?id=1') into Parameters,
            // but this stub keeps only the parameters passed in.
            Parameters = parameters ?? new NavigationParameters();
        }

        public Uri Uri { get; }
        public NavigationParameters Parameters { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; }
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        object Context { get; set; }
        IRegionManager RegionManager { get; set; }
        IRegionBehaviorCollection Behaviors { get; }
        IRegionManager Add(object view);
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        bool ContainsRegionWithName(string regionName);
        void Add(IRegion region);
        bool Remove(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager RequestNavigate(string regionName, string source);
        IRegionManager RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
        IRegionManager RequestNavigate(string regionName, Uri source);
        IRegionManager RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters);
    }

    public class ViewsCollection : IViewsCollection
    {
        private readonly List<object> _items = new List<object>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _items.Count;
        public bool Contains(object value) => _items.Contains(value);

        internal void Add(object view)
        {
            _items.Add(view);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, view, _items.Count - 1));
        }

        internal bool Remove(object view)
        {
            var index = _items.IndexOf(view);
            if (index < 0) return false;
            _items.RemoveAt(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, view, index));
            return true;
        }

        public IEnumerator<object> GetEnumerator() => _items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A region with at most one active view; adding a view to a region with no active view activates it.</summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();

        public Region(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Behaviors = new RegionBehaviorCollection(this);
        }

        public string Name { get; }
        public IViewsCollection Views => _views;
        public IViewsCollection ActiveViews => _activeViews;
        public object Context { get; set; }
        public IRegionManager RegionManager { get; set; }
        public IRegionBehaviorCollection Behaviors { get; }

        public IRegionManager Add(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view)) throw new InvalidOperationException($"The view is already in region '{Name}'.");
            _views.Add(view);
            if (_activeViews.Count == 0) Activate(view);
            return RegionManager;
        }

        public void Remove(object view)
        {
            // Removing a view that is not in the region does nothing here, where Prism's Region
            // throws an ArgumentException.
            _activeViews.Remove(view);
            _views.Remove(view);
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));
            if (_activeViews.Contains(view)) return;
            foreach (var other in _activeViews.ToList()) Deactivate(other);
            _activeViews.Add(view);
        }

        public void Deactivate(object view)
        {
            // Deactivating a view the region does not hold is ignored here, whereas Prism's Region
            // throws an ArgumentException for it.
            _activeViews.Remove(view);
        }
    }

    public class RegionCollection : IRegionCollection
    {
        private readonly List<IRegion> _regions = new List<IRegion>();
        private readonly IRegionManager _owner;

        public RegionCollection(IRegionManager owner) => _owner = owner;

        public IRegion this[string regionName] => _regions.FirstOrDefault(r => r.Name == regionName)
            ?? throw new KeyNotFoundException($"No region named '{regionName}' exists.");

        public bool ContainsRegionWithName(string regionName) => _regions.Any(r => r.Name == regionName);

        public void Add(IRegion region)
        {
            if (ContainsRegionWithName(region.Name))
                throw new InvalidOperationException($"A region named '{region.Name}' already exists.");
            _regions.Add(region);
            region.RegionManager = _owner;
        }

        /// <summary>
        /// Prism also clears the RegionManager of a removed region, but this stub leaves it set.
        /// </summary>
        public bool Remove(string regionName) => _regions.RemoveAll(r => r.Name == regionName) > 0;

        public IEnumerator<IRegion> GetEnumerator() => _regions.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Holds the regions and navigates them. The attached RegionName property creates a region on a ContentControl
    /// and adds it to the application-wide manager (see <see cref="SetDefaultRegionManager"/>).
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static RegionManager _default;
        private static readonly List<KeyValuePair<string, DependencyObject>> Pending = new List<KeyValuePair<string, DependencyObject>>();

        private readonly IContainerProvider _container;
        private readonly ViewRegistry _views;
        private readonly IRegionBehaviorFactory _behaviors;

        public RegionManager(IContainerProvider container, ViewRegistry views, IRegionBehaviorFactory behaviors)
        {
            _container = container;
            _views = views;
            _behaviors = behaviors;
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        /// <summary>Makes <paramref name="manager"/> the one that RegionName creates regions in; regions named before this call are created now.</summary>
        public static void SetDefaultRegionManager(RegionManager manager)
        {
            List<KeyValuePair<string, DependencyObject>> pending;
            lock (Pending)
            {
                _default = manager;
                pending = Pending.ToList();
                Pending.Clear();
            }
            foreach (var entry in pending) manager?.CreateRegion(entry.Key, entry.Value);
        }

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(host) || !(e.NewValue is string name) || name.Length == 0) return;
            RegionManager manager;
            lock (Pending)
            {
                manager = _default;
                if (manager == null) Pending.Add(new KeyValuePair<string, DependencyObject>(name, host));
            }
            manager?.CreateRegion(name, host);
        }

        /// <summary>Creates a region shown by <paramref name="host"/> (a ContentControl), adds it, then creates and attaches every registered behaviour.</summary>
        public IRegion CreateRegion(string name, DependencyObject host)
        {
            // Only a ContentControl can host a region here, while Prism's adapters also accept an
            // ItemsControl or a Selector.
            if (!(host is ContentControl contentControl))
                throw new InvalidOperationException($"Region '{name}' is set on a {host?.GetType().Name}; only a ContentControl can host a region.");
            var region = new Region(name);
            // Prism rejects a ContentControl whose Content is already set or bound, but this stub
            // overwrites the Content with the first active view, or with null when none is active.
            region.ActiveViews.CollectionChanged += (s, e) => contentControl.Content = region.ActiveViews.FirstOrDefault();
            Regions.Add(region);
            foreach (var key in _behaviors) region.Behaviors.Add(key, _behaviors.CreateFromKey(key));
            return region;
        }

        public IRegionManager RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, null);

        public IRegionManager RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, new Uri(source ?? throw new ArgumentNullException(nameof(source)), UriKind.RelativeOrAbsolute), navigationParameters);

        public IRegionManager RequestNavigate(string regionName, Uri source) => RequestNavigate(regionName, source, null);

        public IRegionManager RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters)
        {
            // A missing region throws here, whereas Prism reports the failure through the
            // navigation callback and fails quietly when there is none. An unregistered view name
            // likewise throws here instead of failing through the callback.
            if (!Regions.ContainsRegionWithName(regionName))
                throw new InvalidOperationException($"Cannot navigate: no region named '{regionName}' exists.");
            var region = Regions[regionName];
            // For a relative Uri the whole original string, query included, must match a
            // registered name, so 'Foo?id=1' finds no view, whereas Prism strips the query first.
            var name = source.IsAbsoluteUri ? source.Segments.Last() : source.OriginalString;
            var viewType = _views.Find(name)
                ?? throw new InvalidOperationException($"Cannot navigate region '{regionName}' to '{name}': no view is registered under that name (RegisterForNavigation).");
            var context = new NavigationContext(source, navigationParameters);

            var view = region.Views.FirstOrDefault(v => v.GetType() == viewType && IsNavigationTarget(v, context)) ?? CreateView(viewType);
            var active = region.ActiveViews.FirstOrDefault();
            // There is no IConfirmNavigationRequest step or KeepAlive removal here as in Prism, so
            // the previous view stays in Views and is only deactivated.
            if (active != null && !ReferenceEquals(active, view)) ForEachNavigationAware(active, a => a.OnNavigatedFrom(context));
            if (!region.Views.Contains(view)) region.Add(view);
            region.Activate(view);
            ForEachNavigationAware(view, a => a.OnNavigatedTo(context));
            return this;
        }

        /// <summary>An existing view is reused unless it or its DataContext is INavigationAware and declines.</summary>
        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            var accepted = true;
            ForEachNavigationAware(view, a => accepted &= a.IsNavigationTarget(context));
            return accepted;
        }

        internal static void ForEachNavigationAware(object view, Action<INavigationAware> action)
        {
            if (view is INavigationAware aware) action(aware);
            if (view is FrameworkElement element && element.DataContext is INavigationAware model && !ReferenceEquals(model, view)) action(model);
        }

        private object CreateView(Type viewType)
        {
            var view = _container.Resolve(viewType);
            WireViewModel(_container, view);
            return view;
        }

        /// <summary>Sets the DataContext to the view's paired view model, unless the view was auto-wired by ViewModelLocator.</summary>
        internal static void WireViewModel(IContainerProvider container, object view)
        {
            if (!(view is FrameworkElement element) || ViewModelLocator.GetAutoWireViewModel(element)) return;
            var viewModelType = ViewModelLocationProvider.GetRegisteredViewModelType(view.GetType());
            if (viewModelType != null) element.DataContext = container.Resolve(viewModelType);
        }
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        private IRegion _region;

        public IRegion Region
        {
            get => _region;
            set
            {
                if (IsAttached) throw new InvalidOperationException("The region of an attached behaviour cannot change.");
                _region = value;
            }
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (_region == null) throw new InvalidOperationException("Set Region before attaching the behaviour.");
            IsAttached = true;
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        void Add(string key, IRegionBehavior regionBehavior);
        bool ContainsKey(string key);
        IRegionBehavior this[string key] { get; }
    }

    /// <summary>Adding a behaviour sets its Region and attaches it.</summary>
    public class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion _region;
        private readonly List<KeyValuePair<string, IRegionBehavior>> _behaviors = new List<KeyValuePair<string, IRegionBehavior>>();

        public RegionBehaviorCollection(IRegion region) => _region = region;

        public IRegionBehavior this[string key] => _behaviors.FirstOrDefault(b => b.Key == key).Value
            ?? throw new KeyNotFoundException($"Region '{_region.Name}' has no behaviour '{key}'.");

        public void Add(string key, IRegionBehavior regionBehavior)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (regionBehavior == null) throw new ArgumentNullException(nameof(regionBehavior));
            if (ContainsKey(key)) throw new ArgumentException($"Region '{_region.Name}' already has a behaviour '{key}'.", nameof(key));
            _behaviors.Add(new KeyValuePair<string, IRegionBehavior>(key, regionBehavior));
            regionBehavior.Region = _region;
            regionBehavior.Attach();
        }

        public bool ContainsKey(string key) => _behaviors.Any(b => b.Key == key);

        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() => _behaviors.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        bool ContainsKey(string behaviorKey);
        IRegionBehavior CreateFromKey(string key);
    }

    /// <summary>Behaviour keys in registration order; behaviours are created through the container.</summary>
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IContainerProvider _container;
        private readonly List<KeyValuePair<string, Type>> _types = new List<KeyValuePair<string, Type>>();

        public RegionBehaviorFactory(IContainerProvider container) => _container = container;

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (behaviorKey == null) throw new ArgumentNullException(nameof(behaviorKey));
            if (behaviorType == null || !typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
                throw new ArgumentException($"{behaviorType} does not implement IRegionBehavior.", nameof(behaviorType));
            if (!ContainsKey(behaviorKey)) _types.Add(new KeyValuePair<string, Type>(behaviorKey, behaviorType));
        }

        public bool ContainsKey(string behaviorKey) => _types.Any(t => t.Key == behaviorKey);

        public IRegionBehavior CreateFromKey(string key)
        {
            var entry = _types.FirstOrDefault(t => t.Key == key);
            if (entry.Value == null) throw new KeyNotFoundException($"No region behaviour is registered under '{key}'.");
            return (IRegionBehavior)_container.Resolve(entry.Value);
        }

        public IEnumerator<string> GetEnumerator() => _types.Select(t => t.Key).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
