/*
 * Prism module for the material feature. RegisterTypes makes the navigation menu view and the
 * material content view resolvable by their class names. Prism then calls OnInitialized, which
 * places the navigation view in the menu region.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using PriviRel.Modules.MaterialSystem.Views;

namespace PriviRel.Modules.MaterialSystem
{
    public class MaterialSystemModule : IModule
    {
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// 内部容器
        /// </summary>
        private readonly IContainerExtension _container;

        public MaterialSystemModule(IContainerExtension container,IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Navigating by a string key works because RegisterTypes has already registered the
            // view under its class name.
            _regionManager.RequestNavigate("MenuRegion", nameof(MaterialNavigationView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<MaterialNavigationView>();
            containerRegistry.RegisterForNavigation<MaterialView>();
        }
    }
}
