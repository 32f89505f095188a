/*
 * Hosts a Miniblink browser that loads the configured login page and connects that page to native
 * code. The constructor builds a proxy whose SetUserAccountInfo forwards to LoginSuccessHandler,
 * plus two scripts that create a page-side nativeUserAccountObject wrapper around it.
 * RegsiterAndRunJs registers the proxy and reruns those scripts at the start and end of each load
 * of the login URL and on every network response. When the page sends account JSON, the user is
 * saved, the view model is updated and the host window closes. A separately bound function lets
 * the page flag a drag, so that the next mouse-down moves the window.
 */
using Miniblink;
using NortaRix.Lib.WPF.Helpers;
using PriviRel.Core.Constants;
using PriviRel.Core.Helper;
using PriviRel.Core.Identity;
using PriviRel.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VZUtils;
using WpfMiniBlink;

namespace PriviRel.Modules.UserSystem.Controls
{
    public partial class LoginUC : UserControl
    {
        private string Url = "";
        /// <summary>
        /// Objects whose NetFunc-marked methods are registered with the browser; it holds only the
        /// account proxy.
        /// </summary>
        private  List<object> proxyList;
        /// <summary>
        /// Scripts run in list order, so the reset comes before the wrapper is rebuilt.
        /// </summary>
        private List<string> jsList;
        /// <summary>
        /// Set by the page through the drag function, cleared on mouse-up and read on mouse-down.
        /// </summary>
        private bool isDrag;
        private  string _dragfunc;

        public LoginUC()
        {
            InitializeComponent();

            JsUserAccountCallbackProxy proxy = new JsUserAccountCallbackProxy();
            proxyList = new List<object>() { proxy };
            proxy.callback = new JsUserAccountCallback(LoginSuccessHandler);

            jsList = new List<string>();
            // Resetting to null first makes the check in js2 pass on every run, so the wrapper is
            // always rebuilt.
            string js1 = "nativeUserAccountObject=null";
            string js2 = "if(!nativeUserAccountObject){" +
                         "nativeUserAccountObject = {" +
                             "setUserAccountInfo:function(json){ SetUserAccountInfo(json); }" +
                         "}" +
                         "}";
            jsList.Add(js1);
            jsList.Add(js2);

            // Mb_LoadUrlBegin compares this value by exact string equality; only a matching URL
            // triggers injection.
            Url = VMLocator.ConfigViewModel.LoginUrl;

            this.Loaded += LoginUC_Loaded;
            string guid = "6BC4BB06C0C0481BA2BA7165E24508BD";
            // Binds a page-callable function whose name is "drag" followed by the fixed suffix;
            // _dragfunc keeps that name.
            mb.BindNetFunc(new NetFunc(_dragfunc = "drag" + guid, DropStart, null));
        }
        object DropStart(NetFuncContext context)
        {
            // Writes the flag through the dispatcher, so it is set on the UI thread whose mouse
            // handlers read it.
            Dispatcher.Invoke(() =>
            {
                isDrag = true;
            });
            return null;
        }

        private void LoginSuccessHandler(string json)
        {
            // Any earlier config file is deleted before saving; only a successful save marks the
            // user logged in and closes the window, otherwise a failure toast is shown.
            UserInfo user = JsonUtil.ToObject<UserInfo>(json);
            FileUtil.DeleteFile(FilePaths.ThreeDUserInfoConfigFilePath);
            bool ok = user.Save();
            if (ok)
            {
                VMLocator.UserViewModel.User = user;
                VMLocator.UserViewModel.IsLogin = true;
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Close();
                }
            }
            else
            {
                UIHelper.ShowToast("登录失败");
            }
        }
        /// <summary>
        /// Handlers are attached before LoadUri, so the events of the first load are caught.
        /// </summary>
        private void LoginUC_Loaded(object sender, RoutedEventArgs e)
        {
            mb.LoadUrlBegin += Mb_LoadUrlBegin;
            mb.NetResponse += Mb_NetResponse;

            mb.NavigateBefore += Mb_NavigateBefore;

            mb.MouseDown += Mb_MouseDown;
            mb.MouseUp += Mb_MouseUp;

            mb.LoadUri(Url);
        }

        private void Mb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isDrag = false;
        }

        private void Mb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moves the window only after the page has flagged a drag; an ordinary click does
            // nothing.
            if (isDrag)
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.DragMove();
                }
            }
        }
        private void Mb_NavigateBefore(object sender, NavigateEventArgs e)
        {
            // Only new-window navigations get a separate 800x600 window with its own browser.
            if (e.Type == NavigateType.NewWindow)
            {
                Window myWindow = new Window()
                {
                    Width = 800,
                    Height = 600,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                Grid grid = new Grid();
                myWindow.Content = grid;
                MiniblinkBrowser mb = new MiniblinkBrowser();
                mb.NetResponse += delegate (object responseSender, NetResponseEventArgs responseArgs)
                {
                    // Refreshes the title on every response, so it follows the page once its title
                    // loads.
                    myWindow.Title = mb.DocumentTitle;
                };
                grid.Children.Add(mb);
                mb.LoadUri(e.Url);
                myWindow.Show();
            }
        }

        private void Mb_NetResponse(object sender, NetResponseEventArgs e)
        {
            RegsiterAndRunJs();
        }
        /// <summary>
        /// 绑定proxyList中的函数，并执行jsList中的js
        /// </summary>
        private void RegsiterAndRunJs()
        {
            if (proxyList != null)
            {
                if (proxyList is IList<object> list)
                {
                    foreach (var item in list)
                    {
                        mb.RegisterNetFunc(item);
                    }
                }
                else
                {
                    mb.RegisterNetFunc(proxyList);
                }
            }
            if (jsList != null && jsList.Count > 0)
            {
                foreach (var item in jsList)
                {
                    // Empty entries are skipped rather than run.
                    if (!string.IsNullOrEmpty(item))
                    {
                        mb.RunJs(item);
                    }
                }
            }
        }
        private void Mb_LoadUrlBegin(object sender, LoadUrlBeginEventArgs e)
        {
            // Injects at load start only when the request is the login page itself; requests for
            // other resources do not match.
            if (e.Url == Url)
            {
                RegsiterAndRunJs();
            }
            //当本次加载结束时执行以下函数
            e.WatchLoadUrlEnd((LoadUrlEndArgs endArgs) =>
            {
                if (endArgs.Url == Url)
                {
                    RegsiterAndRunJs();
                }
            }, null);
        }
    }
}
