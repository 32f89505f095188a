// Stand-in for Prism's modules (Prism.Modularity).
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        void AddModule<T>() where T : IModule;
    }

    internal class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> modules = new List<Type>();

        public void AddModule<T>() where T : IModule
        {
            modules.Add(typeof(T));
        }

        /// <summary>
        /// In catalog order, each module is made by the container, registers its types, then is initialized.
        /// </summary>
        internal void Load(Prism.Unity.UnityContainerExtension container)
        {
            foreach (Type type in modules)
            {
                var module = (IModule)container.Resolve(type);
                module.RegisterTypes(container);
                module.OnInitialized(container);
            }
        }
    }
}
