/*
 * View model for the login dialog registered by the module. It adds only the dialog title and
 * passes the Prism region, dialog, event and container services through to DialogViewModelBase.
 */
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Modules.UserSystem.Views;
using System.Windows;
using PriviRel.Core.ViewModels;
using PriviRel.Core.Mvvm;
using Prism.Events;

namespace PriviRel.Modules.UserSystem.ViewModels
{
    public class LoginViewModel : DialogViewModelBase
    {
        public override string Title { get; set; } = "登录";

        public LoginViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
        }
    }
}
