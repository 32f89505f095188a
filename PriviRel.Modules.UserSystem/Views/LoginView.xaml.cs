using Prism.Events;
using PriviRel.Core.Event;
using System.Windows;
using System.Windows.Controls;

namespace PriviRel.Modules.UserSystem.Views
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : UserControl
    {
        private readonly IEventAggregator eventAggregator;

        public LoginView(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            InitializeComponent();
            Loaded += LoginView_Loaded;
        }

        /// <summary>
        /// Runs each time the dialog is loaded, and each run adds another subscription to
        /// CloseLoginWindowEvent.
        /// </summary>
        private void LoginView_Loaded(object sender, RoutedEventArgs e)
        {
            Window w = Window.GetWindow(this);
            if (w != null)
            {
                // Setting Topmost on and then off brings the dialog to the front without leaving
                // it pinned above other windows.
                w.Topmost = true;
                w.Topmost = false;
            }
            // If no host window was found, w is null here and the close handler would throw when
            // the event fires. The handler is held strongly: nothing else keeps this lambda alive.
            eventAggregator.GetEvent<CloseLoginWindowEvent>().Subscribe(s =>
            {
                w.Close();
            }, ThreadOption.UIThread, true);
        }
    }
}
