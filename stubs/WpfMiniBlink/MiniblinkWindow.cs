// Stand-in for WpfMiniBlink's browser window: a window holding one MiniblinkBrowser.
using System.Collections.Generic;
using System.Windows;

namespace WpfMiniBlink
{
    public class MiniblinkWindow : Window
    {
        private readonly MiniblinkBrowser browser = new MiniblinkBrowser();

        public MiniblinkWindow()
        {
            Content = browser;
        }

        /// <summary>
        /// Objects whose [NetFunc] methods are bound before each load.
        /// </summary>
        public List<object> ProxyList { get; } = new List<object>();

        public void LoadUrl(string url)
        {
            foreach (var proxy in ProxyList)
            {
                browser.RegisterNetFunc(proxy);
            }
            browser.LoadUri(url);
        }

        public object RunJs(string js)
        {
            return browser.RunJs(js);
        }
    }
}
