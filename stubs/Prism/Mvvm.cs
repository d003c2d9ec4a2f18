// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>Finds and creates view models: registered pairings first, then the naming convention.</summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> Pairings = new Dictionary<Type, Type>();
        private static Func<Type, object> _factory = Activator.CreateInstance;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory)
            => _factory = factory ?? throw new ArgumentNullException(nameof(factory));

        public static void Register(Type viewType, Type viewModelType)
        {
            lock (Pairings) Pairings[viewType] = viewModelType;
        }

        /// <summary>Registered pairing only (no convention).</summary>
        public static Type GetRegisteredViewModelType(Type viewType)
        {
            lock (Pairings) return Pairings.TryGetValue(viewType, out var vm) ? vm : null;
        }

        /// <summary>Registered pairing, else X.Views.Foo → X.ViewModels.FooViewModel (FooView → FooViewModel too), same assembly.</summary>
        public static Type GetViewModelType(Type viewType)
        {
            var registered = GetRegisteredViewModelType(viewType);
            if (registered != null) return registered;
            var fullName = viewType.FullName;
            if (fullName == null) return null;
            var ns = viewType.Namespace ?? "";
            // A top-level namespace named Views maps to ViewModels here, while Prism only replaces
            // '.Views.' inside the full name, so it leaves such a type's namespace unchanged.
            var vmNamespace = ns.EndsWith(".Views") ? ns.Substring(0, ns.Length - ".Views".Length) + ".ViewModels"
                : ns == "Views" ? "ViewModels" : ns.Replace(".Views.", ".ViewModels.");
            var prefix = vmNamespace.Length > 0 ? vmNamespace + "." : "";
            var names = new List<string>();
            if (viewType.Name.EndsWith("View")) names.Add(viewType.Name + "Model");
            // For FooView this stub tries FooViewModel and then FooViewViewModel, but Prism tries
            // only FooViewModel.
            names.Add(viewType.Name + "ViewModel");
            foreach (var name in names)
            {
                var type = viewType.Assembly.GetType(prefix + name);
                if (type != null) return type;
            }
            return null;
        }

        public static object CreateViewModel(Type viewModelType) => _factory(viewModelType);

        /// <summary>Locates, creates and hands over the view model of a view; does nothing when none is found.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var vmType = GetViewModelType(view.GetType());
            if (vmType == null) return;
            setDataContext(view, CreateViewModel(vmType));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d)) return;
            if (e.NewValue is true && d is FrameworkElement)
                ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, vm) => ((FrameworkElement)view).DataContext = vm);
        }
    }
}
