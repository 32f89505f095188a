/*
 * Backs a help menu entry whose command opens a fixed help page in the browser and then resets the
 * entry's toggle state.
 */
using NortaRix.Lib.WPF.Helpers;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Mvvm;

namespace PriviRel.Modules.ImportSceneSystem.ViewModels
{
    public class ImportSceneTeacherNavigationViewModel : RegionViewModelBase
    {
        private const string HELP_URL = @"https://help.example/doc/import-scene";
        private RelayCommand m_HelpCommand;
        private bool? m_IsChecked = false;

        public ImportSceneTeacherNavigationViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
        }


        #region 属性

        public bool? IsChecked
        {
            get => m_IsChecked;
            set => Set(ref m_IsChecked, value);
        }

        #endregion 属性


        #region 命令

        public RelayCommand HelpCommand
        {
            get => m_HelpCommand ?? (m_HelpCommand = new RelayCommand(() =>
            {
                // Any exception from opening the browser is caught and ignored, so the command
                // never fails visibly.
                try
                {
                    LibHelper.OpenUrlInBrowser(HELP_URL);
                }
                catch
                {
                }
                finally
                {
                    // The finally block clears the toggle whether the page opened or not.
                    IsChecked = false;
                }
            }));
        }

        #endregion 命令
    }
}
