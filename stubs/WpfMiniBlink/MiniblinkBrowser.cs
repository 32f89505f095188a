// Stand-in for WpfMiniBlink's browser control: renders no page, shows the URL it loads and raises the load events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using Miniblink;

namespace WpfMiniBlink
{
    public class MiniblinkBrowser : ContentControl
    {
        // The functions page scripts may call, by name.
        private readonly Dictionary<string, NetFunc> netFuncs = new Dictionary<string, NetFunc>();

        public string DocumentTitle { get; private set; }

        public event EventHandler<NavigateEventArgs> NavigateBefore;

        public event EventHandler<LoadUrlBeginEventArgs> LoadUrlBegin;

        public event EventHandler<NetResponseEventArgs> NetResponse;

        public void BindNetFunc(NetFunc func)
        {
            netFuncs[func.Name] = func;
        }

        /// <summary>
        /// Binds each public method of the object marked [NetFunc] under its own name.
        /// </summary>
        public void RegisterNetFunc(object obj)
        {
            foreach (var method in obj.GetType().GetMethods().Where(m => m.GetCustomAttribute<NetFuncAttribute>() != null))
            {
                BindNetFunc(new NetFunc(method.Name, context => method.Invoke(obj, context.Parameters), null));
            }
        }

        public void LoadUri(string url)
        {
            NavigateBefore?.Invoke(this, new NavigateEventArgs { Url = url, Type = NavigateType.Other });
            var begin = new LoadUrlBeginEventArgs { Url = url };
            LoadUrlBegin?.Invoke(this, begin);
            Content = url;
            DocumentTitle = url;
            NetResponse?.Invoke(this, new NetResponseEventArgs());
            foreach (var callback in begin.EndWatchers)
            {
                callback(new LoadUrlEndArgs { Url = url });
            }
        }

        /// <summary>
        /// No script engine runs here, so a script gives no result.
        /// </summary>
        public object RunJs(string js)
        {
            return null;
        }
    }
}
