/*
 * A view model for the scene menu entry. It adds one lazily resolved SceneView to the content
 * region under the name "SceneView" and ties the entry's IsChecked state to menu-selection events.
 * Checking the entry publishes UnSelectMenuEvent so that other entries uncheck, then navigates the
 * region. Unchecking it deactivates the view.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Event;
using PriviRel.Core.Mvvm;
using PriviRel.Modules.SceneSystem.Views;
using System;

namespace PriviRel.Modules.SceneSystem.ViewModels
{
    public class SceneNavigationViewModel : RegionViewModelBase
    {
        private const string VIEW_NAME = "SceneView";
        private IRegion region;
        public SceneNavigationViewModel(IRegionManager regionManager
            , IDialogService dialogService
            , IEventAggregator eventAggregator
            , IContainerExtension container)
            : base(regionManager, dialogService, eventAggregator, container)
        {
            region = regionManager.Regions["ContentRegion"];
            // Reading View here resolves the instance that later navigation and Deactivate act on,
            // so all of them use the same SceneView.
            region.Add(View, VIEW_NAME);

            // A checked entry publishes its own name, so any other name means a different entry
            // has taken the selection.
            eventAggregator.GetEvent<UnSelectMenuEvent>().Subscribe(s =>
            {
                if (s != VIEW_NAME)
                {
                    IsChecked = false;
                }
            });
            eventAggregator.GetEvent<SelectMenuEvent>().Subscribe(s =>
            {
                if (s == VIEW_NAME)
                {
                    IsChecked = true;
                }
            });
        }

        private bool? m_IsChecked = false;

        public bool? IsChecked
        {
            get { return m_IsChecked; }
            set
            {
                // SetProperty returns false for an unchanged value, so setting the same state
                // again neither republishes the event nor navigates, which keeps the subscriptions
                // above from looping.
                if (SetProperty(ref m_IsChecked, value))
                {
                    if (value == true)
                    {
                        EventAggregator.GetEvent<UnSelectMenuEvent>().Publish(VIEW_NAME);
                        region.RequestNavigate(VIEW_NAME);
                    }
                    else
                    {
                        region.Deactivate(View);
                    }
                }
            }
        }

        private object view;
        public object View => view ??= Container.Resolve<SceneView>();
    }
}
