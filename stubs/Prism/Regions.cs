// Stand-in for Prism's regions and region navigation (Prism.Regions, Prism.Navigation).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Navigation
{
    public interface IDestructible
    {
        void Destroy();
    }
}

namespace Prism.Regions
{
    public class NavigationContext
    {
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public interface IRegion
    {
        ObservableCollection<object> Views { get; }

        void Add(object view, string viewName);

        void Deactivate(object view);

        void RequestNavigate(string target);
    }

    public class Region : IRegion
    {
        private readonly Dictionary<string, object> namedViews = new Dictionary<string, object>();

        public ObservableCollection<object> Views { get; } = new ObservableCollection<object>();

        internal virtual ObservableCollection<object> ActiveViews { get; } = new ObservableCollection<object>();

        public void Add(object view, string viewName)
        {
            namedViews[viewName] = view;
            Views.Add(view);
        }

        internal virtual void Activate(object view)
        {
            if (!ActiveViews.Contains(view))
            {
                ActiveViews.Add(view);
            }
        }

        public void Deactivate(object view)
        {
            ActiveViews.Remove(view);
        }

        /// <summary>
        /// Reuses the view added under that name, else adds the one registered under it.
        /// </summary>
        public void RequestNavigate(string target)
        {
            object[] from = ActiveViews.ToArray();
            if (!namedViews.TryGetValue(target, out object view))
            {
                Add(view = ContainerLocator.Container.Resolve(typeof(object), target), target);
            }
            NavigateFrom(from, 0, view, new NavigationContext());
        }

        private void NavigateFrom(object[] from, int index, object view, NavigationContext context)
        {
            if (index < from.Length)
            {
                Action<bool> next = ok =>
                {
                    if (ok)
                    {
                        NavigateFrom(from, index + 1, view, context);
                    }
                };
                if (ViewModelOf(from[index]) is IConfirmNavigationRequest confirm)
                {
                    confirm.ConfirmNavigationRequest(context, next);
                }
                else
                {
                    next(true);
                }
                return;
            }
            foreach (object active in from)
            {
                (ViewModelOf(active) as INavigationAware)?.OnNavigatedFrom(context);
            }
            Activate(view);
            (ViewModelOf(view) as INavigationAware)?.OnNavigatedTo(context);
        }

        private static object ViewModelOf(object view)
        {
            return (view as FrameworkElement)?.DataContext;
        }
    }

    internal class SingleActiveRegion : Region
    {
        internal override void Activate(object view)
        {
            foreach (object active in ActiveViews.Where(v => v != view).ToArray())
            {
                Deactivate(active);
            }
            base.Activate(view);
        }
    }

    public class AllActiveRegion : Region
    {
        internal override ObservableCollection<object> ActiveViews => Views;
    }

    public interface IRegionManager
    {
        Dictionary<string, IRegion> Regions { get; }

        void RequestNavigate(string regionName, string source);

        void RegisterViewWithRegion(string regionName, string viewName);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly List<(string Region, string View)> registry = new List<(string, string)>();

        public Dictionary<string, IRegion> Regions { get; } = new Dictionary<string, IRegion>();

        public static string GetRegionName(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (RegionManager)ContainerLocator.Container.Resolve<IRegionManager>();
            string name = (string)e.NewValue;
            IRegion region = ContainerLocator.Container.Resolve<RegionAdapterMappings>().GetMapping(d.GetType()).Initialize(d);
            manager.Regions[name] = region;
            foreach (var entry in manager.registry.Where(r => r.Region == name))
            {
                manager.AddView(region, entry.View);
            }
        }

        public void RequestNavigate(string regionName, string source)
        {
            Regions[regionName].RequestNavigate(source);
        }

        /// <summary>
        /// The view is added now if the region exists, and to each region of that name that appears later.
        /// </summary>
        public void RegisterViewWithRegion(string regionName, string viewName)
        {
            registry.Add((regionName, viewName));
            if (Regions.TryGetValue(regionName, out IRegion region))
            {
                AddView(region, viewName);
            }
        }

        private void AddView(IRegion region, string viewName)
        {
            region.Add(ContainerLocator.Container.Resolve(typeof(object), viewName), viewName);
        }
    }

    public interface IRegionBehaviorFactory
    {
    }

    internal class RegionBehaviorFactory : IRegionBehaviorFactory
    {
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget);
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
        }

        public IRegion Initialize(object regionTarget)
        {
            IRegion region = CreateRegion();
            Adapt(region, (T)regionTarget);
            return region;
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>
    /// The ContentControl shows its one active view; a view added while none is active becomes active.
    /// </summary>
    internal class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion target, ContentControl regionTarget)
        {
            var region = (Region)target;
            region.ActiveViews.CollectionChanged += (s, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (s, e) =>
            {
                if (region.ActiveViews.Count == 0)
                {
                    region.Activate(e.NewItems[0]);
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }

    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping<TControl, TAdapter>() where TAdapter : IRegionAdapter
        {
            mappings[typeof(TControl)] = ContainerLocator.Container.Resolve<TAdapter>();
        }

        /// <summary>
        /// The adapter of the host's type, or of its nearest base type that has one.
        /// </summary>
        internal IRegionAdapter GetMapping(Type controlType)
        {
            while (!mappings.ContainsKey(controlType))
            {
                controlType = controlType.BaseType;
            }
            return mappings[controlType];
        }
    }
}
