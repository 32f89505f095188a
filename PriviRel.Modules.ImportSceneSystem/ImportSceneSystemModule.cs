/*
 * Registers the two import-scene menu views with the container for navigation and places both in
 * the menu region. Prism calls RegisterTypes before OnInitialized, so the view names used at
 * startup are already registered when the region requests them.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using PriviRel.Modules.ImportSceneSystem.Views;

namespace PriviRel.Modules.ImportSceneSystem
{
    public class ImportSceneSystemModule : IModule
    {
        private readonly IRegionManager RegionManager;

        public ImportSceneSystemModule(IRegionManager regionManager)
        {
            RegionManager = regionManager;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Both views go into the same "MenuRegion", so each appears as its own menu entry,
            // keyed by its class name.
            RegionManager.RegisterViewWithRegion("MenuRegion", nameof(ImportSceneNavigationView));
            RegionManager.RegisterViewWithRegion("MenuRegion", nameof(ImportSceneTeacherNavigationView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<ImportSceneNavigationView>();
            containerRegistry.RegisterForNavigation<ImportSceneTeacherNavigationView>();
        }
    }
}
