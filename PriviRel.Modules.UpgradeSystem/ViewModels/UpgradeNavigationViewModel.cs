/*
 * Backs the navigation-region entry for updates. Its command resolves the singleton
 * UpgradeViewModel and runs that model's CheckUpdateCommand, which starts a user-requested check
 * that also reports an up-to-date result.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Mvvm;

namespace PriviRel.Modules.UpgradeSystem.ViewModels
{
    public class UpgradeNavigationViewModel : RegionViewModelBase
    {
        public UpgradeNavigationViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
        }
        private RelayCommand m_CheckUpdateCommand;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public RelayCommand CheckUpdateCommand =>
            m_CheckUpdateCommand
            ?? (m_CheckUpdateCommand = new RelayCommand(
                () =>
                {
                    Container.Resolve<UpgradeViewModel>()?.CheckUpdateCommand.Execute();
                }));
    }
}
