/*
 * View model behind the material menu entry. At construction it adds the material content view to
 * the content region and navigates to it. Its IsChecked toggle shows that view or deactivates it.
 * Menu entries coordinate through UnSelectMenuEvent: checking this entry publishes its view name,
 * and the entry unchecks itself when any other name arrives.
 */
using System;
using System.ComponentModel;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core;
using PriviRel.Core.Event;
using PriviRel.Core.Mvvm;
using PriviRel.Modules.MaterialSystem.Views;

namespace PriviRel.Modules.MaterialSystem.ViewModels
{
    public class MaterialNavigationViewModel : RegionViewModelBase
    {
        private const int PAGE_SIZE = 20;
        private const string VIEW_NAME = nameof(MaterialView);

        IRegion region;
        object view;
        /// <summary>
        /// Starts checked, to match the constructor navigating to the content view.
        /// </summary>
        private bool? m_IsChecked = true;
        public bool? IsChecked
        {
            get
            {
                return m_IsChecked;
            }
            set
            {
                // The actions below run only when Set reports a change.
                if (Set(ref m_IsChecked, value))
                {
                    if (value == true)
                    {
                        // Publishing before navigating lets other subscribers uncheck themselves.
                        // The subscriber here ignores its own name, so this entry stays checked.
                        EventAggregator.GetEvent<UnSelectMenuEvent>().Publish(VIEW_NAME);
                        region.RequestNavigate(VIEW_NAME);

                        MitaLin.Core.Helper.SensorsHelper.Instance?.PriviRelInputRoom(null, true, "无");

                    }
                    else
                    {
                        region.Deactivate(View);
                    }
                }
            }
        }

        /// <summary>
        /// Resolved once and cached, so the same instance is added to the region, navigated to and
        /// later deactivated.
        /// </summary>
        public object View => view ?? (view = Container.Resolve<MaterialView>());

        public MaterialNavigationViewModel(
            IRegionManager regionManager,
            IDialogService dialogService,
            IEventAggregator eventAggregator,
            IContainerExtension container) :
            base(regionManager, dialogService, eventAggregator, container)
        {
            region = regionManager.Regions["ContentRegion"];
            // The view is added under VIEW_NAME before navigating so the region has the instance
            // under that name.
            region.Add(View, VIEW_NAME);

            region.RequestNavigate(nameof(MaterialView));

            eventAggregator.GetEvent<UnSelectMenuEvent>().Subscribe(s =>
            {
                if (s != VIEW_NAME)
                {
                    // Goes through the setter, so a change to false deactivates the content view.
                    IsChecked = false;
                }
            });
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
    }
}
