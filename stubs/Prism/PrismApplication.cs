// Stand-in for Prism's application class (Prism.Unity.PrismApplication).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        /// <summary>
        /// Makes the container and its services, shows the shell with its regions, then loads the modules.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new UnityContainerExtension();
            Container = ContainerLocator.Container = container;
            container.Instance.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.Instance.RegisterSingleton<IRegionManager, RegionManager>();
            container.Instance.RegisterSingleton<IDialogService, DialogService>();
            container.Instance.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
            RegisterTypes(container);
            var moduleCatalog = new ModuleCatalog();
            ConfigureModuleCatalog(moduleCatalog);
            var regionAdapterMappings = new RegionAdapterMappings();
            ConfigureRegionAdapterMappings(regionAdapterMappings);
            container.Instance.RegisterInstance(regionAdapterMappings);
            MainWindow = CreateShell();
            MainWindow.Show();
            moduleCatalog.Load(container);
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected virtual void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            regionAdapterMappings.RegisterMapping<ContentControl, ContentControlRegionAdapter>();
        }
    }
}
