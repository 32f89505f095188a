/*
 * Abstract base for view models that use Prism regions, dialogs and events. The constructor stores
 * the region manager, dialog service, event aggregator and container for subclasses. Two helpers
 * show a message dialog that reports the clicked button, and a short toast.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using NortaRix.Lib.WPF.Helpers;
using System.Windows;
using PriviRel.Core.ViewModels;

namespace PriviRel.Core.Mvvm
{
    public abstract class UIViewModel : ViewModelBase
    {
        #region 属性
        /// <summary>
        /// Region管理者
        /// </summary>
        protected IRegionManager RegionManager { get; private set; }
        /// <summary>
        /// DialogService
        /// </summary>
        protected IDialogService DialogService { get; private set; }
        /// <summary>
        /// EventAggregator
        /// </summary>
        protected IEventAggregator EventAggregator { get; private set; }

        protected IContainerExtension Container { get; private set; }


        #endregion

        #region 构造函数

        public UIViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container)
        {
            RegionManager = regionManager;
            DialogService = dialogService;
            EventAggregator = eventAggregator;
            Container = container;
        }
        #endregion

        #region 其他操作
        protected ButtonResult ShowMsgDialog(string content, string title,string okButtonName="确定",string cancelButtonName="取消",bool isShowCancel=true)
        {
            DialogParameters paras = new DialogParameters();
            paras.Add("IsShowCancel", isShowCancel);
            paras.Add("Title", title);
            paras.Add("NoticeMsg", content);
            paras.Add("OKButtonName", okButtonName);
            paras.Add("CancelButtonName", cancelButtonName);

            ButtonResult br = ButtonResult.None;
            // Prism's ShowDialog is modal and calls back when the dialog closes, so br holds the
            // result by the time it is returned. It stays None if the result is not a
            // MsgDialogResult.
            DialogService.ShowDialog("MsgDialogView", paras, p =>
             {
                 var v = p as MsgDialogResult;
                 if (v != null)
                 {
                     br = v.Result;
                 }
             });
            return br;
        }
        #region Toast
        /// <summary>
        /// 显示toast提示信息
        /// </summary>
        /// <param name="msg"></param>
        protected void ShowToast(string msg)
        {
            // Passes the message to UIHelper.ShowToast with fixed extra arguments; only the
            // message varies per call.
            UIHelper.ShowToast(msg, "", 3, null, 500+2 , 50 + 6);//增加边宽，方便截图
        }

 

        #endregion
        #endregion
    }
}
