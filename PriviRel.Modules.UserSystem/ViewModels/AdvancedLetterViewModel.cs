/*
 * View model for the letter dialog. CloseCommand closes the dialog with a Cancel result, and
 * VersionPageCommand hands a purchase page address to ProcessUtil.Run. LoadedCommand records in
 * LetterConfig that the letter has been shown, and UserViewModel checks that flag before opening
 * it again.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core;
using PriviRel.Core.Config;
using PriviRel.Core.ViewModels;
using PriviRel.Core.Mvvm;
using NortaRix.Lib.WPF.Helpers;
using System.Windows;

namespace PriviRel.Modules.UserSystem.ViewModels
{
    internal class AdvancedLetterViewModel : DialogViewModelBase
    {
        public override string Title { get; set; } = "致用户的一封信";

        public AdvancedLetterViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
        }
        private RelayCommand m_CloseCommand;
        public RelayCommand CloseCommand => m_CloseCommand ?? (m_CloseCommand = new RelayCommand(() =>
        {
            OnRequestClose(new Prism.Services.Dialogs.DialogResult(ButtonResult.Cancel));
        }));
        private RelayCommand m_VersionPageCommand;
        public RelayCommand VersionPageCommand => m_VersionPageCommand ?? (m_VersionPageCommand = new RelayCommand(() =>
         {
             VZUtils.ProcessUtil.Run("https://www.vendor.example/buy/");
         }));
        private RelayCommand m_LoadedCommand;
        public RelayCommand LoadedCommand => m_LoadedCommand ?? (m_LoadedCommand = new RelayCommand(() =>
        {
            // The flag is saved when the dialog loads, not when it closes. The letter is therefore
            // suppressed for later starts even if the user dismisses it without pressing any
            // button.
            LetterConfig config = LetterConfig.Load();
            config.DisableAdvancedLetter = true;
            config.Save();
        }));
    }
}
