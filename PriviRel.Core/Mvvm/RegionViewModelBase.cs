using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Downloader;
using PriviRel.Core.Models;
using PriviRel.Core.ViewModels;
using System;
using System.IO.Compression;
using System.Linq;
using System.Windows;

namespace PriviRel.Core.Mvvm
{
    /// <summary>
    /// Base for region-hosted view models: accepts every navigation request and always confirms
    /// leaving, so subclasses override only what they need to block or filter.
    /// </summary>
    public class RegionViewModelBase : UIViewModel, INavigationAware, IConfirmNavigationRequest
    {



        #region 生命周期
        public RegionViewModelBase(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) :
            base(regionManager, dialogService, eventAggregator, container)
        {

        }

        /// <summary>
        /// Allows an implementer to confirm or cancel navigation away from this instance.
        /// </summary>
        /// <param name="navigationContext">Contextual information about the navigation.</param>
        /// <param name="continuationCallback">A callback used by implementers to confirm or cancel the navigation.</param>
        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Navigation away is never vetoed here; an override that forgets to call the callback
            // leaves the navigation pending.
            continuationCallback(true);
        }

        /// <summary>
        /// Called to determine if this instance can handle the navigation request.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        /// <returns>True if this instance accepts the navigation request; otherwise false.</returns>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this existing instance for any request to the same
            // view instead of creating a new one.
            return true;
        }

        /// <summary>
        /// Called when the implementer is being navigated away from.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Called when the implementer has been navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
        #endregion

    }



}
