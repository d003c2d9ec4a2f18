// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using Prism.Common;
using Prism.Ioc;
using Prism.Regions;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        Abort = 3,
        Cancel = 2,
        Ignore = 5,
        No = 7,
        None = 0,
        OK = 1,
        Retry = 4,
        Yes = 6
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        int Count { get; }
        IEnumerable<string> Keys { get; }
        T GetValue<T>(string key);
        IEnumerable<T> GetValues<T>(string key);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult() : this(ButtonResult.None) { }

        public DialogResult(ButtonResult result) : this(result, new DialogParameters()) { }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public IDialogParameters Parameters { get; }
        public ButtonResult Result { get; }
    }

    public interface IDialogAware
    {
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
        string Title { get; }
        event Action<IDialogResult> RequestClose;
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    /// <summary>Hosts a view registered by name (RegisterDialog or RegisterForNavigation) in a new Window.</summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;
        private readonly ViewRegistry _views;

        public DialogService(IContainerProvider container, ViewRegistry views)
        {
            _container = container;
            _views = views;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var viewType = _views.Find(name)
                ?? throw new InvalidOperationException($"Cannot show dialog '{name}': no view is registered under that name (RegisterDialog or RegisterForNavigation).");
            parameters ??= new DialogParameters();
            var view = _container.Resolve(viewType);
            RegionManager.WireViewModel(_container, view);
            var viewModel = (view as FrameworkElement)?.DataContext;

            var window = new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
                window.Owner = owner;

            IDialogResult result = null;
            // A dialog is still shown here when neither the view model nor the view implements
            // IDialogAware. In that case it gets no title, no close check and a None result. Prism
            // instead throws when the dialog's view model does not implement IDialogAware.
            var aware = viewModel as IDialogAware ?? view as IDialogAware;
            Action<IDialogResult> onRequestClose = r =>
            {
                result = r;
                window.Close();
            };

            if (aware != null)
            {
                aware.OnDialogOpened(parameters);
                window.Title = aware.Title ?? "";
                if (Array.Exists(aware.GetType().GetProperties(), p => p.Name == nameof(IDialogAware.Title)))
                    window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)) { Source = aware, Mode = BindingMode.OneWay });
                aware.RequestClose += onRequestClose;
                window.Closing += (s, e) =>
                {
                    if (!aware.CanCloseDialog()) e.Cancel = true;
                };
            }

            window.Closed += (s, e) =>
            {
                if (aware != null)
                {
                    aware.OnDialogClosed();
                    aware.RequestClose -= onRequestClose;
                }
                window.Content = null;
                callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
            };

            window.ShowDialog();
        }
    }
}
