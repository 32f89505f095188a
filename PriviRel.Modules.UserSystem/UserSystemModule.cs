/*
 * Prism module that wires the user area into the shell. Its constructor subscribes to two
 * aggregator events on the UI thread: ShowUserUpgradeViewEvent opens or reuses a UserUpgradeView
 * for the published type, and LogoutEvent closes every open UserUpgradeView. Prism calls
 * RegisterTypes first, which registers the user view for navigation and the login and letter
 * dialogs. It then calls OnInitialized, which places UserView in UserRegion and starts the shared
 * user view model's StartFeatrue routine.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using PriviRel.Core.Event;
using PriviRel.Core.ViewModels;
using PriviRel.Modules.UserSystem.ViewModels;
using PriviRel.Modules.UserSystem.Views;
using System.Windows;

namespace PriviRel.Modules.UserSystem
{
    public class UserSystemModule : IModule
    {
        readonly IRegionManager _regionManager;
        private readonly IEventAggregator eventAggregator;

        public UserSystemModule(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            // The event payload is an int, so it is cast back to SucaiType here; publishers send
            // (int)SucaiType values.
            eventAggregator.GetEvent<ShowUserUpgradeViewEvent>().Subscribe(s => UserUpgradeView.ShowView((SucaiType)s), ThreadOption.UIThread);
            eventAggregator.GetEvent<LogoutEvent>().Subscribe(s => {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w is UserUpgradeView)
                    {
                        w.Close();
                    }
                }
            }, ThreadOption.UIThread);

        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _regionManager.RegisterViewWithRegion("UserRegion", nameof(UserView));
            VMLocator.UserViewModel.StartFeatrue();

        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<UserView>();
            containerRegistry.RegisterDialog<LoginView>();
            containerRegistry.RegisterDialog<AdvancedLetterView>();
        }
    }
}
