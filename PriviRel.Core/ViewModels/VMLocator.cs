/*
 * Static locator that creates UserViewModel and ConfigViewModel on first access. EventAggregator
 * must be set before UserViewModel is first read, because its constructor subscribes through it.
 */
using Prism.Events;
using Prism.Ioc;

namespace PriviRel.Core.ViewModels
{
    public static class VMLocator
    {
        public static IEventAggregator EventAggregator { get; set; }
        private static UserViewModel _UserViewModel;
        public static UserViewModel UserViewModel => _UserViewModel ?? (_UserViewModel = new UserViewModel(EventAggregator));
        private static ConfigViewModel _ConfigViewModel;
        public static ConfigViewModel ConfigViewModel => _ConfigViewModel ?? (_ConfigViewModel = new ConfigViewModel());
    }
}
