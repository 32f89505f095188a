// Stand-in for Prism's dialog service (Prism.Services.Dialogs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Prism.Ioc;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Only three of Prism's results are defined. Prism also has Abort, Retry, Ignore, Yes and No.
    /// </summary>
    public enum ButtonResult
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// This interface has no members, unlike Prism's, so a view model must cast the parameters to
    /// DialogParameters to read them.
    /// </summary>
    public interface IDialogParameters
    {
    }

    public class DialogParameters : IDialogParameters
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Add(string key, object value)
        {
            values.TryAdd(key, value);
        }

        /// <summary>
        /// A key that was not added gives the default of T.
        /// </summary>
        public T GetValue<T>(string key)
        {
            // A stored value of another type throws InvalidCastException here, where Prism's
            // GetValue tries to convert it.
            return values.TryGetValue(key, out object value) ? (T)value : default;
        }
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result)
        {
            Result = result;
        }

        public ButtonResult Result { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogWindow
    {
        object DataContext { get; set; }

        Window Owner { get; set; }

        Style Style { get; set; }

        IDialogResult Result { get; set; }

        event RoutedEventHandler Loaded;

        event EventHandler Closed;

        event CancelEventHandler Closing;

        void Close();

        void Show();

        bool? ShowDialog();
    }

    public interface IDialogService
    {
        void Show(string name);

        void ShowDialog(string name, IDialogParameters parameters = null, Action<IDialogResult> callback = null);
    }

    internal class DialogService : IDialogService
    {
        public void Show(string name)
        {
            Open(name, null, null).Show();
        }

        public void ShowDialog(string name, IDialogParameters parameters = null, Action<IDialogResult> callback = null)
        {
            Open(name, parameters, callback).ShowDialog();
        }

        /// <summary>
        /// The view registered under the name, in a window owned by the main window, with its view model as DataContext.
        /// </summary>
        private Window Open(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var view = (FrameworkElement)ContainerLocator.Container.Resolve(typeof(object), name);
            var viewModel = (IDialogAware)view.DataContext;
            // A plain Window is used, so Prism's registered dialog window and Dialog.WindowStyle
            // have no effect here.
            var window = new Window
            {
                Content = view,
                DataContext = viewModel,
                Owner = Application.Current.MainWindow,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.SetBinding(Window.TitleProperty, nameof(IDialogAware.Title));
            IDialogResult result = null;
            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            viewModel.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !viewModel.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                viewModel.RequestClose -= requestClose;
                viewModel.OnDialogClosed();
                callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
            };
            viewModel.OnDialogOpened(parameters ?? new DialogParameters());
            return window;
        }
    }
}
