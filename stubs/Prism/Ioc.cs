// Stand-in for Prism's container abstraction (Prism.Ioc), over the Unity container.
using System;
using Unity;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        void RegisterSingleton<T>();

        void RegisterForNavigation<T>();

        void RegisterDialog<T>();
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    internal static class ContainerLocator
    {
        internal static Prism.Unity.UnityContainerExtension Container;
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;

    internal class UnityContainerExtension : IContainerExtension
    {
        internal IUnityContainer Instance { get; } = new UnityContainer();

        public UnityContainerExtension()
        {
            Instance.RegisterInstance<IContainerExtension>(this);
        }

        public T Resolve<T>()
        {
            return Instance.Resolve<T>();
        }

        internal object Resolve(Type type, string name = null)
        {
            return Instance.Resolve(type, name);
        }

        public void RegisterSingleton<T>()
        {
            Instance.RegisterSingleton<T>();
        }

        public void RegisterForNavigation<T>()
        {
            Instance.RegisterType<object, T>(typeof(T).Name);
        }

        public void RegisterDialog<T>()
        {
            Instance.RegisterType<object, T>(typeof(T).Name);
        }
    }
}
