/*
 * Shows user account web pages for upgrade, personal assets and bill details in a Miniblink
 * window, and passes page script calls back to the client. ShowView builds the page address from
 * the configured base URL, then either reuses a matching open window or creates a new one. The
 * constructor registers a JsAssetCallbackProxy and wires its close, logout and resize callbacks to
 * the window. After the window loads, a background loop asks the page by script every three
 * seconds whether it holds the current user id, and pushes the id if not.
 */
using Miniblink;
using NortaRix.Lib.WPF.Helpers;
using PriviRel.Core.Config;
using PriviRel.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using VZUtils;
using WpfMiniBlink;

namespace PriviRel.Modules.UserSystem.Views
{
    /// <summary>
    /// UserUpgradeView.xaml 的交互逻辑
    /// </summary>
    public partial class UserUpgradeView : MiniblinkWindow
    {
        private CancellationTask task;
        private bool checkCookie;

        public static void ShowView(SucaiType type)
        {
            var url = VMLocator.ConfigViewModel.SucaiUrl;
            // Default size for the personal and bill pages; the upgrade page uses a smaller
            // window, and an unknown type keeps the bare base URL.
            int w = 1178;
            int h = 782;
            switch (type)
            {
                case SucaiType.Upgrade:
                    url += "/mc/personal/charge-model?ver=advance&type=3d";
                    w = 790;
                    h = 556;
                    break;
                case SucaiType.Personal:
                    url += "/mc/personal/assets?type=3d";
                    break;
                case SucaiType.Bill:
                    url += "/mc/personal/assets?tab=BillDetails&type=3d";
                    break;
                default:
                    break;
            }
            foreach (var item in System.Windows.Application.Current.Windows)
            {
                // A window is reused only when its InputUrl matches exactly, so ShowView never
                // opens a second window for an address that is already shown.
                if (item is UserUpgradeView view && view.InputUrl == url)
                {
                    // When an Upgrade window is already showing the upgrade page, it is left as it
                    // is. A matching window of another type reloads the address; for example,
                    // asking for Personal while Personal is open refreshes that page.
                    if (type == SucaiType.Upgrade && view.SucaiType == type)
                    {
                        return;
                    }
                    else
                    {
                        if (view.SucaiType != SucaiType.Upgrade)
                        {
                            view.LoadUrl(url);
                        }

                        return;
                    }
                }
            }
            new UserUpgradeView(type, url)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Width = w,
                Height = h,
            }.Show();
        }

        public SucaiType SucaiType { get; private set; }

        public string InputUrl { get; private set; }

        private string userId = "";
        JsAssetCallbackProxy proxy = new JsAssetCallbackProxy();
        public UserUpgradeView(SucaiType type, string url)
        {
            this.InputUrl = url;
            this.SucaiType = type;
            InitializeComponent();
            this.ProxyList.Add(proxy);
            this.Loaded += (s, e) =>
            {
                LoadUrl(url);
                // The uid is read at load time. With no user or no uid it becomes "-1", which
                // OnLoop treats as logged out.
                userId = VMLocator.UserViewModel?.User?.uid ?? "-1";
                checkCookie = true;
                task = TaskExt.RealTimeRun(this.OnLoop);
                // Turning Topmost on and then off brings the new window to the front without
                // keeping it pinned above other windows.
                Topmost = true;
                Topmost = false;
            };
            this.Closing += (s, e) =>
            {
                // Stops the polling task and then restarts the shared user view model's feature
                // routine, which the module also starts at initialization.
                task?.Stop(1500);
                VMLocator.UserViewModel.StartFeatrue();
            };
            proxy.closeFormCallback = () => this.Close();
            proxy.logoutCallback = () => VMLocator.UserViewModel.LogoutCommand.Execute();
            // The page sends a JSON object of strings. For example, {"width":"800","height":"600"}
            // resizes the window to 800 by 600. A missing, zero or negative value leaves the size
            // alone, and parse errors are swallowed.
            proxy.setFormSizeCallback = (json) =>
            {
                try
                {
                    var dict = json.JsonToT<Dictionary<string, string>>();
                    int w = 0;
                    int h = 0;
                    if (dict?.ContainsKey("width") == true)
                    {
                        w = int.Parse(dict["width"]);
                    }
                    if (dict?.ContainsKey("height") == true)
                    {
                        h = int.Parse(dict["height"]);
                    }
                    if (w > 0 && h > 0)
                    {
                        Width = w;
                        Height = h;
                    }
                }
                catch { }
            };
        }

        private void OnLoop()
        {
            // Runs off the UI thread. Each pass queues the script calls onto the UI thread and
            // then sleeps for three seconds.
            while (checkCookie)
            {
                UIHelper.BeginInvokeOnUI(() =>
                {
                    // For a known user, the page is asked whether it holds that id and is given
                    // the id if not. For "-1", the page is asked about "-1" and is given an empty
                    // id if it does not hold it.
                    if (userId != "-1")
                    {
                        var res = RunJs($"HasSmUserId('{userId}')");
                        if (res == null || res.ToString().ToLower() != "true")
                        {
                            RunJs($"window.SetUserid('{userId}')");
                        }
                    }
                    else
                    {
                        var res = RunJs($"HasSmUserId('{userId}')");
                        if (res == null || res.ToString().ToLower() != "true")
                        {
                            RunJs($"window.SetUserid('')");
                        }
                    }
                });
                Thread.Sleep(3000);
            }
        }
    }

    /// <summary>
    /// Object exposed to page script through ProxyList. Each method forwards to a public delegate
    /// field and does nothing while that field is unset. UserUpgradeView sets only the close,
    /// logout and resize delegates.
    /// </summary>
    public class JsAssetCallbackProxy
    {
        public CloseFormCallback closeFormCallback;
        public OpenSmPersonalCallback openSmPersonalCallback;
        public AddDataSourceCallback addDataSourceCallback;
        public ShowMaterialDetailCallback showMaterialDetailCallback;
        public SetSwitchEthernetCallback setSwitchEthernetCallback;
        public SetFormSizeCallback setFormSizeCallback;
        public BindServiceCallback bindServiceCallback;
        public RestartClientCallback restartClientCallback;
        public SaveNotRestatClientCallback saveNotRestatClientCallback;
        public SetFormStyleCallback setFormStyleCallback;
        public LogoutCallback logoutCallback;
        public OpenUrlOnBroswerCallback openUrlOnBroswerCallback;
        [NetFunc]
        public void CloseSmPersonal()
        {
            closeFormCallback?.Invoke();
        }
        public void openSmPersonal()
        {
            openSmPersonalCallback?.Invoke();
        }

        [NetFunc]
        public void AddDataSource(object json)
        {
            // The argument arrives as a script object, so it is serialized back to a JSON string
            // before being passed on.
            var str = json.ObjectToJson();
            addDataSourceCallback?.Invoke(str);
        }

        [NetFunc()]
        public void ShowMaterialDetail(string json)
        {
            showMaterialDetailCallback?.Invoke(json);
        }

        [NetFunc()]
        public void SetSwitchEthernet(string json)
        {
            setSwitchEthernetCallback?.Invoke(json);
        }

        [NetFunc()]
        public void SetFormSize(string json)
        {
            setFormSizeCallback?.Invoke(json);
        }

        [NetFunc()]
        public void setFormStyle(string json)
        {
            setFormStyleCallback?.Invoke(json);
        }

        [NetFunc()]
        public void BindService()
        {
            bindServiceCallback?.Invoke();
        }

        [NetFunc()]
        public void RestartClient()
        {
            restartClientCallback?.Invoke();
        }

        [NetFunc()]

        public void SaveNotRestatClient()
        {
            saveNotRestatClientCallback?.Invoke();
        }
        [NetFunc()]

        public void Logout()
        {
            logoutCallback?.Invoke();
        }
        [NetFunc()]
        public void openInvoicePdf(string url)
        {
            openUrlOnBroswerCallback?.Invoke(url);
        }
    }
}
