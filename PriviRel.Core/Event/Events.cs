/*
 * Event types for Prism's event aggregator. Each class only fixes the payload type its subscribers
 * receive: a Scene, a string, an int, or an object for USBChanged.
 */
using Prism.Events;
using PriviRel.Core.Models;

namespace PriviRel.Core.Event
{
    public class ProcessExitEvent : PubSubEvent<Scene> { }
    public class SceneAddEvent : PubSubEvent<Scene> { }
    public class SceneRefreshEvent : PubSubEvent<string> { }
    public class SelectMenuEvent : PubSubEvent<string> { }
    public class UnSelectMenuEvent : PubSubEvent<string> { }
    public class ShowUserUpgradeViewEvent : PubSubEvent<int> { }
    public class CloseLoginWindowEvent : PubSubEvent<int> { }
    public class LogoutEvent : PubSubEvent<int> { }
    public class USBChanged : PubSubEvent<object> { }
}
