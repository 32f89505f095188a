/*
 * Backs a message box dialog. The opener passes dialog parameters, OnDialogOpened copies them into
 * bindable properties, and each command closes the dialog through OnRequestClose with a
 * MsgDialogResult holding OK or Cancel. Every property setter goes through Set with its own
 * property name, so bound text and button visibility update when the parameters arrive. The window
 * itself can be dragged by any element bound to DragCommand.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Mvvm;
using System.Windows;

namespace PriviRel.Core.ViewModels
{
    /// <summary>
    /// Message box dialog; the caller sets text, title and buttons through dialog parameters named
    /// after these properties.
    /// </summary>
    public class MsgDialogViewModel : DialogViewModelBase
    {
        private string m_Title;
        /// <summary>
        /// Overrides the base Title so the text passed in by the opener is raised under the Title
        /// name and the dialog header binding refreshes.
        /// </summary>
        public override string Title { get => m_Title; set => Set(ref m_Title, value, nameof(Title)); }

        /// <summary>
        /// Takes the four services only to hand them to the base class; no setup happens here.
        /// </summary>
        public MsgDialogViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {

        }

        private string m_NoticeMsg;
        public string NoticeMsg { get => m_NoticeMsg; set => Set(ref m_NoticeMsg, value, nameof(NoticeMsg)); }

        private bool m_IsShowCancel;
        public bool IsShowCancel { get => m_IsShowCancel; set => Set(ref m_IsShowCancel, value, nameof(IsShowCancel)); }

        private string m_OKButtonName = "确定";
        public string OKButtonName { get => m_OKButtonName; set => Set(ref m_OKButtonName, value, nameof(OKButtonName)); }

        private string m_CancelButtonName = "取消";
        public string CancelButtonName { get => m_CancelButtonName; set => Set(ref m_CancelButtonName, value, nameof(CancelButtonName)); }

        /// <summary>
        /// Parameters that are missing arrive as default values, so the button names may become
        /// null rather than keep 确定/取消.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // Only a DialogParameters instance is read; any other IDialogParameters implementation
            // leaves every property at its current value, including the 确定/取消 defaults.
            var prsmParam = parameters as DialogParameters;
            if (prsmParam != null)
            {
                IsShowCancel = prsmParam.GetValue<bool>(nameof(IsShowCancel));
                NoticeMsg = prsmParam.GetValue<string>(nameof(NoticeMsg));
                Title = prsmParam.GetValue<string>(nameof(Title));
                OKButtonName = prsmParam.GetValue<string>(nameof(OKButtonName));
                CancelButtonName = prsmParam.GetValue<string>(nameof(CancelButtonName));
            };
        }

        #region CloseCommand
        /// <summary>
        /// Each command is built on first read and kept in its field, so bindings always get the
        /// same instance.
        /// </summary>
        private RelayCommand<DependencyObject> m_CloseCommand;
        /// <summary>
        /// Closing the window reports Cancel, the same as the Cancel button.
        /// </summary>
        public RelayCommand<DependencyObject> CloseCommand => m_CloseCommand ?? (m_CloseCommand = new RelayCommand<DependencyObject>(arg =>
        {
            OnRequestClose(new MsgDialogResult() { Result = ButtonResult.Cancel });
        }));
        #endregion

        #region DragCommand
        private RelayCommand<DependencyObject> m_DragCommand;
        public RelayCommand<DependencyObject> DragCommand => m_DragCommand ?? (m_DragCommand = new RelayCommand<DependencyObject>(arg =>
        {
            // Needs a DependencyObject hosted in a window; otherwise nothing is dragged.
            Window.GetWindow(arg)?.DragMove();
        }));
        #endregion

        #region OKCommand
        private RelayCommand<DependencyObject> m_OKCommand;
        public RelayCommand<DependencyObject> OKCommand => m_OKCommand ?? (m_OKCommand = new RelayCommand<DependencyObject>(arg =>
        {
            // Parameters is left unset, so the caller receives only the button result.
            OnRequestClose(new MsgDialogResult() { Result = ButtonResult.OK });
        }));
        #endregion

        #region CancelCommand
        private RelayCommand<DependencyObject> m_CancelCommand;
        public RelayCommand<DependencyObject> CancelCommand => m_CancelCommand ?? (m_CancelCommand = new RelayCommand<DependencyObject>(arg =>
        {
            OnRequestClose(new MsgDialogResult() { Result = ButtonResult.Cancel });
        }));
        #endregion
    }

    /// <summary>
    /// Carries the pressed button back to the caller; this view model never fills Parameters, so it
    /// stays null.
    /// </summary>
    public class MsgDialogResult : IDialogResult
    {
        public IDialogParameters Parameters { get; set; }

        public ButtonResult Result { get; set; }
    }
}
