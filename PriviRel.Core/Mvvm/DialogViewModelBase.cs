/*
 * Base for Prism dialog view models that implements IDialogAware on top of UIViewModel. A subclass
 * supplies Title and closes itself by calling OnRequestClose, which raises RequestClose for the
 * dialog service to act on. By default closing is always allowed and the open and close hooks do
 * nothing.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;

namespace PriviRel.Core.Mvvm
{
    public abstract class DialogViewModelBase : UIViewModel, IDialogAware
    {
        public DialogViewModelBase(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {

        }

        public abstract string Title { get; set; }

        public event Action<IDialogResult> RequestClose;

        public void OnRequestClose(IDialogResult ret)
        {
            this.RequestClose?.Invoke(ret);
        }

        public virtual bool CanCloseDialog()
        {
            return true;
        }

        public virtual void OnDialogClosed()
        {
           
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
           
        }
    }
}
