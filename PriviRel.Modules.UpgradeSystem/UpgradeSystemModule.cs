/*
 * Plugs the upgrade feature into the Prism shell. RegisterTypes registers the navigation view and
 * makes UpgradeViewModel a container singleton. OnInitialized then puts the navigation view into
 * SoftUpdateRegion and starts a background version check. The view model has to be resolved before
 * the check, because its constructor fills the static Helper fields that the check and its
 * callbacks read.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using PriviRel.Modules.UpgradeSystem.ViewModels;
using PriviRel.Modules.UpgradeSystem.Views;

namespace PriviRel.Modules.UpgradeSystem
{
    /// <summary>
    /// 软件升级模块
    /// </summary>
    public class UpgradeSystemModule : IModule
    {
        /// <summary>
        /// 放在这里便于 Initd 调用
        /// </summary>
        public IContainerExtension container;
        /// <summary>
        /// 获取 <see cref="Prism.Regions.IRegionManager"/>对象
        /// </summary>
        public IRegionManager RegionManager { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="regionManager"><see cref="Prism.Regions.IRegionManager"/>对象</param>
        /// <param name="container"><see cref="Prism.Ioc.IContainerExtension"/>对象</param>
        public UpgradeSystemModule(IRegionManager regionManager, IContainerExtension container)
        {
            RegionManager = regionManager;

            this.container = container;

        }

        /// <summary>
        /// 模块被加载后的事件
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegionManager.RegisterViewWithRegion("SoftUpdateRegion", "UpgradeNavigationView");

            //初始化
            container.Resolve<UpgradeViewModel>();

            // Startup check: showSoftNewestMsg false leaves the up-to-date message empty. With
            // ignoreGrayUpdate false, a non-forced update opens the window only if auto-check is
            // on, nothing was dismissed in the last 24 hours and the update is not gray.
            UpgradeViewModel.Helper.StartCheckUpdate(false, false);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<UpgradeNavigationView>();
            containerRegistry.RegisterSingleton<UpgradeViewModel>();
        }
    }
}
