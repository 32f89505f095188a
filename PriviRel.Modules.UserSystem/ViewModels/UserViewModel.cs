/*
 * Backs the user region view. On construction it restores a saved UserInfo, and when that has a
 * uid it marks the shared VMLocator.UserViewModel as logged in. The commands hand work elsewhere:
 * login opens the login dialog, logout runs the shared view model's logout, and upgrade, personal
 * and bill publish ShowUserUpgradeViewEvent, which the module turns into a UserUpgradeView. The
 * loaded command may open the letter dialog once remote configuration is ready.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Event;
using PriviRel.Core.Mvvm;
using PriviRel.Core.Identity;
using PriviRel.Core.ViewModels;
using PriviRel.Core.Config;
using PriviRel.Modules.UserSystem.Views;
using System;
using System.Threading.Tasks;
using PriviRel.Core;

namespace PriviRel.Modules.UserSystem.ViewModels
{
    public class UserViewModel : RegionViewModelBase
    {
        public UserViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
            var user = UserInfo.Load();
            // A blank or whitespace uid counts as no saved login, and the shared view model is
            // then left unchanged.
            if (!string.IsNullOrWhiteSpace(user.uid))
            {
                VMLocator.UserViewModel.User = user;
                VMLocator.UserViewModel.IsLogin = true;
            }
        }
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
        }

        private DelegateCommand m_LoginCommand;
        public DelegateCommand LoginCommand => m_LoginCommand ?? (m_LoginCommand = new DelegateCommand(()=>
        {
            DialogService.ShowDialog(nameof(LoginView));
        }));
        private RelayCommand m_UpgradeCommand;
        public RelayCommand UpgradeCommand => m_UpgradeCommand ?? (m_UpgradeCommand = new RelayCommand(() =>
        {
            // The event carries an int, so the enum is cast here and cast back in the module's
            // subscriber.
            EventAggregator.GetEvent<ShowUserUpgradeViewEvent>().Publish((int)SucaiType.Upgrade);
        }));
        private DelegateCommand m_LogoutCommand;
        public DelegateCommand LogoutCommand => m_LogoutCommand ?? (m_LogoutCommand = new DelegateCommand(() =>
        {
            VMLocator.UserViewModel.LogoutCommand.Execute();
        }));
        private RelayCommand m_PersonalCommand;
        public RelayCommand PersonalCommand => m_PersonalCommand ?? (m_PersonalCommand = new RelayCommand(() =>
        {
            EventAggregator.GetEvent<ShowUserUpgradeViewEvent>().Publish((int)SucaiType.Personal);

        }));
        private RelayCommand m_BillCommand;
        public RelayCommand BillCommand => m_BillCommand ?? (m_BillCommand = new RelayCommand(() =>
        {
            EventAggregator.GetEvent<ShowUserUpgradeViewEvent>().Publish((int)SucaiType.Bill);

        }));
        private RelayCommand m_LoadedCommand;
        public RelayCommand LoadedCommand => m_LoadedCommand ?? (m_LoadedCommand = new RelayCommand(async()=>
        {
            // Waits half a second, then waits for RemoteConfig to finish initializing, before
            // deciding whether to show the letter.
            await Task.Delay(500);
            await RemoteConfig.Initialized;
            // The letter shows only while the local flag is unset and the remote switch is on.
            // AdvancedLetterViewModel sets the flag when the dialog loads, so the letter normally
            // appears once.
            if (!LetterConfig.Load().DisableAdvancedLetter && RemoteConfig.ENABLE_ADVANCED_LETTER)
            {
                DialogService.ShowDialog(nameof(AdvancedLetterView));
            }
        }));
        
    }
}
