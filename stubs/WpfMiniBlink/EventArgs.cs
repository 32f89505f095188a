// Stand-in for Miniblink's load and navigation event data.
using System;
using System.Collections.Generic;

namespace Miniblink
{
    public enum NavigateType
    {
        Other,
        NewWindow
    }

    public class NavigateEventArgs : EventArgs
    {
        public string Url { get; set; }

        public NavigateType Type { get; set; }
    }

    public class NetResponseEventArgs : EventArgs
    {
    }

    public class LoadUrlEndArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class LoadUrlBeginEventArgs : EventArgs
    {
        internal readonly List<Action<LoadUrlEndArgs>> EndWatchers = new List<Action<LoadUrlEndArgs>>();

        public string Url { get; set; }

        public void WatchLoadUrlEnd(Action<LoadUrlEndArgs> callback, object state)
        {
            EndWatchers.Add(callback);
        }
    }
}
