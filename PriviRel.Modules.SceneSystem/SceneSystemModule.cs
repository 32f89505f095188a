/*
 * A Prism module that registers the scene navigation and scene views for region navigation and the
 * edit view as a dialog. Once initialized, it places the navigation view in the menu region.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using PriviRel.Modules.SceneSystem.ViewModels;
using PriviRel.Modules.SceneSystem.Views;

namespace PriviRel.Modules.SceneSystem
{
    public class SceneSystemModule : IModule
    {
        private readonly IRegionManager RegionManager;
        public SceneSystemModule(IRegionManager regionManager)
        {
            RegionManager = regionManager;
        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Prism calls this after RegisterTypes, so the name "SceneNavigationView" resolves to
            // the type registered there.
            RegionManager.RegisterViewWithRegion("MenuRegion", "SceneNavigationView");
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<SceneNavigationView>();
            containerRegistry.RegisterForNavigation<SceneView>();
            containerRegistry.RegisterDialog<EditSceneView>();
        }
    }
}
