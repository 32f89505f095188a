// Stand-in for NortaRix.Lib.WPF's UIHelper: UI-thread calls, the single-instance mutex and toasts.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NortaRix.Lib.WPF.Interfaces;

namespace NortaRix.Lib.WPF.Helpers
{
    public static class UIHelper
    {
        private static SynchronizationContext context;
        private static string appName;
        private static ILogger logger;
        private static Mutex mutex;

        public static void Initialize(string name, int n, ILogger log)
        {
            appName = name;
            logger = log;
            context = SynchronizationContext.Current;
        }

        public static void BuildAppSingletonMutex(string name, out bool isNewApp)
        {
            mutex = new Mutex(true, name, out isNewApp);
        }

        public static void InvokeOnUI(Action action)
        {
            if (context == null)
            {
                action();
            }
            else
            {
                context.Send(_ => action(), null);
            }
        }

        public static void BeginInvokeOnUI(Action action)
        {
            if (context == null)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }

        /// <summary>
        /// Without the UI thread that Initialize took there is nowhere to show it, so it is only logged.
        /// </summary>
        public static void ShowToast(string msg, string title = "", int seconds = 3, object owner = null, double width = 300, double height = 50)
        {
            logger?.LogInfo(msg, title);
            if (context != null)
            {
                BeginInvokeOnUI(() => Toast(msg, string.IsNullOrEmpty(title) ? appName : title, seconds, width, height));
            }
        }

        private static void Toast(string msg, string title, int seconds, double width, double height)
        {
            var win = new Window
            {
                Title = title,
                Content = new TextBlock { Text = msg, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) },
                Width = width,
                Height = height,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                win.Close();
            };
            timer.Start();
            win.Show();
        }
    }
}
