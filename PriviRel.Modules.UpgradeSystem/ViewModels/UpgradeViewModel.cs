/*
 * Drives the update cycle: a background query of the upgrade API for a newer version, a download
 * of the setup file, an MD5 check and the launch of the installer. The static Helper class does
 * the work and reaches the view through static fields that the UpgradeViewModel constructor fills,
 * so the singleton must exist before any Helper call touches the view. Local choices (auto-check,
 * stable-only, last dismissal time and setup path) live in an UpdateSetting that each helper loads
 * and saves itself. Downloaders are cached per address and path, and their events push status and
 * progress back to the view model.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using NortaRix.FileDownloader;
using NortaRix.Lib.WPF.Helpers;
using PriviRel.Core.Helper;
using PriviRel.Core.Mvvm;
using PriviRel.Core.ViewModels;
using PriviRel.Core.Views;
using PriviRel.Modules.UpgradeSystem.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using VZUtils;
using TaskStatus = NortaRix.FileDownloader.TaskStatus;

namespace PriviRel.Modules.UpgradeSystem.ViewModels
{
    /// <summary>
    /// Bound to UpgradeView. Its properties mirror the latest check result, the force flag, the
    /// window mode and the download progress, and its commands are the window's actions.
    /// </summary>
    public class UpgradeViewModel : RegionViewModelBase
    {
        #region 检更新信息
        /// <summary>
        /// 更新数据体或错误信息
        /// </summary>
        private SoftUpdateResult m_SoftUpdateResult;
        /// <summary>
        /// 软件更新状态及下载进度
        /// </summary>
        [JsonProperty("SoftUpdateResult")]
        public SoftUpdateResult SoftUpdateResult
        {
            get { return m_SoftUpdateResult; }
            set
            {
                Set(ref m_SoftUpdateResult, value);
                // Keeps forceUpdate in step with the assigned result; a result without a detail
                // leaves the previous force flag in place.
                if (value?.detail != null)
                {
                    forceUpdate = value.detail.isForce;
                }
            }
        }
        /// <summary>
        /// 是否自动检查更新
        /// </summary>
        private bool? m_AutoChecked;
        /// <summary>
        /// 是否自动检查更新
        /// </summary>
        [JsonProperty("AutoChecked")]
        public bool? AutoChecked
        {
            get { return m_AutoChecked; }
            set
            {
                // Writes to the settings file only when Set reports a change. The constructor's
                // first assignment turns null into true or false, so the loaded value is written
                // back once.
                if (Set(ref m_AutoChecked, value))
                {
                    Helper.UpdateAutoCheck(value == true);
                }
            }
        }
        #endregion
        #region 公用属性
        /// <summary>
        /// 是否隐藏下载按钮
        /// </summary>
        private int m_forceUpdate;

        /// <summary>
        /// Holds the server's isForce value as an int, not a bool.
        /// </summary>
        [JsonProperty("forceUpdate")]
        public int forceUpdate
        {
            get { return m_forceUpdate; }
            set { Set(ref m_forceUpdate, value); }
        }
        /// <summary>
        /// 是否是强制模式
        /// </summary>
        private bool m_Topmost;

        /// <summary>
        /// Set from result.IsConstraint() after each successful check, so it is true while a forced
        /// update is on screen.
        /// </summary>
        [JsonProperty("Topmost")]
        public bool Topmost
        {
            get { return m_Topmost; }
            set { Set(ref m_Topmost, value); }
        }
        /// <summary>
        /// 软件更新进度
        /// </summary>
        private TaskStatus m_Status;

        [JsonProperty("Status")]
        public TaskStatus Status
        {
            get { return m_Status; }
            set { Set(ref m_Status, value); }
        }

        /// <summary>
        /// Download percentage, copied from each progress event of the cached downloader.
        /// </summary>
        private int m_Progress;

        [JsonProperty("Progress")]
        public int Progress
        {
            get { return m_Progress; }
            set { Set(ref m_Progress, value); }
        }
        #endregion

        #region 窗口相关
        /// <summary>
        /// 是否屏蔽alt + F4功能
        /// </summary>
        private bool m_IgnoreAltF4;
        /// <summary>
        /// 是否屏蔽alt + F4功能
        /// </summary>
        [JsonProperty("IgnoreAltF4")]
        public bool IgnoreAltF4
        {
            get { return m_IgnoreAltF4; }
            set { Set(ref m_IgnoreAltF4, value); }
        }
        #endregion
        /// <summary>
        /// UpgradeViewModel
        /// </summary>
        /// <param name="regionManager"></param>
        /// <param name="eventAggregator"></param>
        public UpgradeViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
            //初始化
            SoftUpdateResult = new SoftUpdateResult();

            //默认自动检查更新（增加读取本地设置是否自动检查更新项）
            AutoChecked = UpgradeViewModel.Helper.IsAutoCheck();
            Status = TaskStatus.Ready;

            Progress = 0;

            // Publishes this instance, the dialog service and the container through Helper's
            // static fields so that static callbacks can reach the view. A later construction
            // would overwrite them; the module registers a singleton, so one instance holds them.
            UpgradeViewModel.Helper.UpgradeViewModel = this;
            UpgradeViewModel.Helper.DialogService = dialogService;
            UpgradeViewModel.Helper.Container = container;
        }
        /// <summary>
        /// 静态方法辅助决绝参数传递的问题
        /// </summary>
        public static class Helper
        {
            /// <summary>
            /// Filled by the UpgradeViewModel constructor and null until then. The helpers that
            /// update status or open windows read these fields.
            /// </summary>
            public static UpgradeViewModel UpgradeViewModel;
            public static IDialogService DialogService;
            public static IContainerExtension Container;

            /// <summary>
            /// Runs synchronously and either returns a result whose detail is newer or throws. It
            /// throws SoftNewestException when the server reports no update or the version is not
            /// newer. It throws a plain Exception for an empty response, a code other than "0", a
            /// missing detail or an unparsable version.
            /// </summary>
            private static SoftUpdateResult CheckAppVersion(bool showSoftNewestMsg = true)
            {
                Version ver = null;

                // The local version comes from Version.cfg in the current directory when that file
                // parses; otherwise it is the executing assembly's version.
                string versionFilePath = System.IO.Path.Combine(Environment.CurrentDirectory, "Version.cfg");

                if (FileUtil.IsFileExist(versionFilePath))
                {
                    if (Version.TryParse(FileUtil.ReadTextFromFile(versionFilePath), out Version verFromFile))
                    {
                        ver = verFromFile;
                    }
                }

                if (ver == null)
                {
                    ver = Assembly.GetExecutingAssembly().GetName().Version;
                }

                string curVersion = ver.ToString();

                #region 构造请求参数
                Dictionary<string, string> queryDict = new Dictionary<string, string>();

                queryDict.Add("curVersion", curVersion);            //当前版本号
                queryDict.Add("productType", "19");                 //Android-1，IOS-2，winpc-2，winpad-4，maccomputer-10，macpad-12，winsdk-14，androidtv-15,winsdk-20
                queryDict.Add("applicationType", "2");              //产品类型
                queryDict.Add("environment", "0");                  //正式0,测试1,内测2,公测3
                // Adds stable=1 when stable-only checking is on, including when no setting exists,
                // because IsStableCheck defaults to true; otherwise the parameter is left out.
                if (IsStableCheck())
                {
                    queryDict["stable"] = "1";
                }
                #endregion

                #region 构造返回的数据体
                // Blocking GET. An empty body and any JSON code other than "0" both end in the
                // same generic failure.
                string ret = HttpUtils.DoRequest(VMLocator.ConfigViewModel.UpgradeAPIUrl + "/upgrade_version?" + HttpUtil.UrlEncode(queryDict), null, "GET");

                if (string.IsNullOrEmpty(ret))
                {
                    throw new Exception("请求失败");
                }

                JObject jObject = (JObject)JsonConvert.DeserializeObject(ret);

                if (jObject["code"]?.ToString() != "0")
                {
                    throw new Exception("请求失败");
                }

                var result = jObject["data"]?.ToObject<SoftUpdateResult>();
                #endregion

                // An upgradeStatus of 0 with no detail is treated as up to date rather than as a
                // failure.
                if (result != null && result.upgradeStatus == 0 && result.detail == null)
                {
                    throw new SoftNewestException("当前版本已经是最新版本");
                }

                if (result?.detail == null)
                {
                    throw new Exception("请求失败");
                }

                Version lastVer = null;

                if (!Version.TryParse(result.detail.version, out lastVer))
                {
                    throw new Exception("版本转换失败");
                }
                else
                {
                    //主版本号超过2位
                    if (lastVer.Major.ToString().Length > 2)
                    {
                        // Keeps the last two digits of a long major part and turns an absent
                        // revision (-1) into 0. For example, 2024.5.1 becomes 24.5.1.0.
                        lastVer = new Version(
                            int.Parse(lastVer.Major.ToString().Substring(lastVer.Major.ToString().Length - 2, 2)),
                            lastVer.Minor,
                            lastVer.Build,
                            lastVer.Revision < 0 ? 0 : lastVer.Revision
                            );
                    }
                }

                if (lastVer <= ver)
                {
                    throw new SoftNewestException(showSoftNewestMsg ? "当前版本已经是最新版本" : string.Empty);
                }

                return result;
            }
            /// <summary>
            /// 检查安装文件是否存在，并且合法
            /// </summary>
            /// <param name="appVersionInfo"></param>
            /// <param name="updateSetting"></param>
            /// <returns></returns>
            public static bool CheckLocalSetupFile(SoftUpdateResult appVersionInfo, UpdateSetting updateSetting)
            {
                if (appVersionInfo == null || updateSetting == null)
                {
                    return false;
                }

                // If a file with the setup path plus ".resumetask" exists, the setup counts as not
                // ready, even when the setup file itself is present.
                var resumeTaskFile = updateSetting.SetupPath + ".resumetask";

                if (!string.IsNullOrEmpty(updateSetting.SetupPath)
                    && System.IO.File.Exists(updateSetting.SetupPath)
                    && !System.IO.File.Exists(resumeTaskFile))
                {
                    try
                    {
                        var expectedMd5 = appVersionInfo.detail?.md5;

                        if (string.IsNullOrWhiteSpace(expectedMd5))
                        {
                            System.Diagnostics.Trace.WriteLine("The setup file md5 is empty");
                            return false;
                        }

                        string actualMd5;

                        using (var md5 = System.Security.Cryptography.MD5.Create())
                        using (var stream = System.IO.File.OpenRead(updateSetting.SetupPath))
                        {
                            // BitConverter gives uppercase hex with dashes; removing the dashes
                            // yields the 32-character digest that is compared, ignoring case, with
                            // the trimmed server value.
                            actualMd5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                        }

                        if (string.Equals(actualMd5, expectedMd5.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }

                        System.Diagnostics.Trace.WriteLine("The setup file md5 not match");

                        try
                        {
                            // A mismatching file is deleted. A failed delete is only traced, and
                            // the result is still false.
                            System.IO.File.Delete(updateSetting.SetupPath);
                        }
                        catch (Exception deleteEx)
                        {
                            System.Diagnostics.Trace.WriteLine("Delete setup faild " + deleteEx.Message);
                        }

                        return false;
                    }
                    catch (Exception ex)
                    {
                        // Any read or hash error counts as an invalid file instead of propagating.
                        System.Diagnostics.Trace.WriteLine("Download setup faild " + ex.Message);
                        return false;
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("The setup file not exist of opened");
                    return false;
                }
            }

            /// <summary>
            /// Overload that loads the stored setting itself; with no saved setting there is no
            /// valid local file.
            /// </summary>
            public static bool CheckLocalSetupFile(SoftUpdateResult appVersionInfo)
            {
                if (appVersionInfo == null)
                {
                    return false;
                }

                UpdateSetting updateSetting = null;
                updateSetting = UpdateSetting.Load();

                return (updateSetting != null && CheckLocalSetupFile(appVersionInfo, updateSetting));
            }
            /// <summary>
            /// One downloader per address-plus-path key lives for the whole process, so repeated
            /// checks reuse the same download and its event handlers.
            /// </summary>
            private static ConcurrentDictionary<string, BaseFileDownloader> downloaders = new ConcurrentDictionary<string, BaseFileDownloader>();

            private static BaseFileDownloader GetOrCreate(string uri, string localPath, out bool isNew)
            {
                isNew = false;

                var key = uri + localPath;
                BaseFileDownloader downloader = null;

                // Loops until the key is found. When the key is absent, a downloader with
                // unlimited retries is added and the next pass reads it back, so the returned
                // object is whatever the dictionary holds for the key.
                while(!downloaders.TryGetValue(key, out downloader))
                {
                    //失败会一直重试
                    var newDownloader = new HttpFileDownloader(uri, localPath) { RetryCount = int.MaxValue };
                    
                    downloaders.TryAdd(key, newDownloader);
                    isNew = true;
                }

                return downloader;
            }

            /// <summary>
            /// Uses the detail's address and the setup path currently saved in the setting, so
            /// StartDownload must save the path before calling this. Returns null when no setting
            /// exists.
            /// </summary>
            public static BaseFileDownloader GetOrCreate(SoftUpdateResult appVersionInfo)
            {
                if (appVersionInfo == null)
                {
                    return null;
                }

                var setting = UpdateSetting.Load();

                if (setting != null)
                {
                    string setupPath = "";

                    if (string.IsNullOrEmpty(setupPath))
                    {
                        setupPath = setting.SetupPath;
                    }

                    var downloader = GetOrCreate(appVersionInfo.detail.renewAddress, setupPath, out bool isNew);

                    if (isNew && downloader != null)
                    {
                        // Handlers are attached only when this call reported creating the
                        // downloader, so each event updates the view once.
                        downloader.OnProgress2 += (object sender, DownloadProgressEventArgs e) =>
                        {
                            UpgradeViewModel.Status = downloader.TaskStatus;
                            UpgradeViewModel.Progress = e.Precent;
                        };

                        downloader.OnCompleted += (object sender, EventArgs e) =>
                        {
                            UpgradeViewModel.Status = downloader.TaskStatus;
                            // On completion a fresh check runs on the UI thread with
                            // ignoreGrayUpdate true. The window is shown again, or, for a forced
                            // update, StartUpdate launches the installer once the MD5 check
                            // passes.
                            UIHelper.BeginInvokeOnUI(()=> StartCheckUpdate(true));
                        };
                    }

                    return downloader;
                }

                return null;
            }
            /// <summary>
            /// 软件是否正在下载
            /// </summary>
            /// <param name="appVersionInfo"></param>
            /// <returns></returns>
            public static bool IsDownloading(SoftUpdateResult appVersionInfo)
            {
                UpdateSetting updateSetting = null;
                updateSetting = UpdateSetting.Load();

                if (updateSetting == null)
                {
                    return false;
                }

                var downloader = GetOrCreate(appVersionInfo);

                if (downloader == null)
                {
                    return false;
                }

                // Reports a download only while the cached downloader is Running. As a side
                // effect, the first call for a new address or path creates an idle downloader with
                // its handlers.
                return downloader.TaskStatus == TaskStatus.Running;
            }
            /// <summary>
            /// 下载
            /// </summary>
            /// <param name="appVersionInfo"></param>
            public static BaseFileDownloader StartDownload(SoftUpdateResult appVersionInfo)
            {
                if (appVersionInfo == null)
                {
                    return null;
                }

                BaseFileDownloader httpdown = null;

                UpdateSetting updateSetting = null;
                updateSetting = UpdateSetting.Load();

                var isLoaded = updateSetting != null;

                // Builds a GUID-named file in a TmpSetup folder under the temp directory, keeping
                // the download address's extension; an address ending in .exe gives a GUID name
                // ending in .exe.
                Func<string> createSetupPath = () =>
                {
                    var tmpFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TmpSetup");
                    FileUtil.CreateFolderIfNotExist(tmpFolder);
                    return System.IO.Path.Combine(tmpFolder, Guid.NewGuid().ToString() + System.IO.Path.GetExtension(appVersionInfo.detail.renewAddress));
                };

                if (!isLoaded)
                {
                    updateSetting = new UpdateSetting();
                }

                if (string.IsNullOrEmpty(updateSetting.SetupPath))
                {
                    updateSetting.SetupPath = createSetupPath();
                }

                // A setup file held open elsewhere gets a fresh path, and therefore a fresh
                // downloader key.
                if (FileUtil.IsFileExist(updateSetting.SetupPath) && FileUtil.FileIsOpen(updateSetting.SetupPath))
                {
                    updateSetting.SetupPath = createSetupPath();
                }

                // Saved before GetOrCreate because that method reads the path from the stored
                // setting, not from this object.
                updateSetting.Save();

                httpdown = GetOrCreate(appVersionInfo);

                // An already running download is returned as it is instead of being restarted.
                if (httpdown.TaskStatus != TaskStatus.Running)
                {
                    httpdown.StartAsync();
                }

                return httpdown;
            }
            /// <summary>
            /// 检查更新
            /// </summary>
            /// <param name="showSoftNewestMsg"></param>
            /// <returns></returns>
            public static Task<SoftUpdateResult> CheckAppVersionAsync(bool showSoftNewestMsg = true)
            {
                // Runs the blocking check on a task so the caller's thread is not held; its
                // exceptions surface when the task is awaited.
                return Task.Factory.StartNew(() => CheckAppVersion(showSoftNewestMsg));
            }

            /// <summary>
            /// 安装软件
            /// </summary>
            public static void RunSetupFile(SoftUpdateResult appVersionInfo, bool showAsk, bool killSelf, int killMS, bool runBeforeCheck)
            {
                UpdateSetting updateSetting = null;
                updateSetting = UpdateSetting.Load();

                if (updateSetting == null)
                {
                    return;
                }

                // With runBeforeCheck, the stored setup file's MD5 must match before anything
                // runs; without it, the stored path is launched directly.
                if (runBeforeCheck)
                {
                    if (!CheckLocalSetupFile(appVersionInfo, updateSetting))
                    {
                        return;
                    }
                }

                Action action = () =>
                {
                    ProcessUtil.Run(updateSetting.SetupPath);

                    if (killSelf)
                    {
                        // With a positive delay, the process is killed from a background task
                        // after the installer starts and the toast is shown; zero or less kills it
                        // at once.
                        if (killMS > 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                System.Threading.Thread.Sleep(killMS);
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            });

                            UIHelper.ShowToast("即将更新程序");
                        }
                        else
                        {
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                    }
                };

                if (showAsk)
                {
                    var killTip = killSelf ? "，将关闭程序" : "";

                    // The question is asked on the UI thread, and the installer runs only on OK.
                    // killTip adds a closing warning when killSelf is set.
                    UIHelper.InvokeOnUI(() =>
                    {
                        var r = System.Windows.MessageBox.Show($"程序正在运行{killTip}，确定现在更新？", appVersionInfo.detail.renewTitle + " - v" + appVersionInfo.detail.version, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);

                        if (r == System.Windows.MessageBoxResult.OK)
                        {
                            action();
                        }
                    });
                }
                else
                {
                    action();
                }
            }
            /// <summary>
            /// 是否自动检测版本升级
            /// </summary>
            /// <returns></returns>
            public static bool IsAutoCheck()
            {
                // A missing setting file counts as auto-check on.
                return UpdateSetting.Load()?.AutoCheckUpdate ?? true;
            }
            /// <summary>
            /// 是否仅检查稳定版
            /// </summary>
            /// <returns></returns>
            public static bool IsStableCheck()
            {
                // Defaults to true, so with no setting only stable versions are requested.
                return UpdateSetting.Load()?.OnlyCheckStable ?? true;
            }
            /// <summary>
            /// 是不是已经显示过了
            /// </summary>
            /// <returns></returns>
            public static bool DisableShowUpdate()
            {
                UpdateSetting updateSetting = null;
                bool result = false;

                updateSetting = UpdateSetting.Load();

                if (updateSetting != null)
                {
                    // True when the last dismissal was at most 24 hours ago. If dismissed at
                    // 10:00, a check at 09:00 the next day is suppressed (23 h), but one at 11:00
                    // is not (25 h).
                    result = (DateTime.Now - updateSetting.ShowTime) <= TimeSpan.FromHours(24);
                }

                return result;
            }
            /// <summary>
            /// 更新忽略时间
            /// </summary>
            public static void UpdateShowTime()
            {
                UpdateSetting updateSetting = null;

                updateSetting = UpdateSetting.Load();

                if (updateSetting == null)
                {
                    updateSetting = new UpdateSetting();
                }

                // IgnoreCommand calls this. The saved time suppresses automatic display for 24
                // hours but not manual checks.
                updateSetting.ShowTime = DateTime.Now;

                updateSetting.Save();
            }
            /// <summary>
            /// 更新自动检查更新到升级配置文件中
            /// </summary>
            /// <param name="autoCheckUpdate"></param>
            public static void UpdateAutoCheck(bool autoCheckUpdate)
            {
                UpdateSetting updateSetting = null;

                updateSetting = UpdateSetting.Load();

                if (updateSetting == null)
                {
                    updateSetting = new UpdateSetting();
                }

                updateSetting.AutoCheckUpdate = autoCheckUpdate;

                updateSetting.Save();
            }
            /// <summary>
            /// 更新仅检查稳定版到升级配置文件中
            /// </summary>
            /// <param name="onlyCheckStable"></param>
            public static void UpdateOnlyCheckStablek(bool onlyCheckStable)
            {
                UpdateSetting updateSetting = null;

                updateSetting = UpdateSetting.Load();

                if (updateSetting == null)
                {
                    updateSetting = new UpdateSetting();
                }

                updateSetting.OnlyCheckStable = onlyCheckStable;

                updateSetting.Save();
            }
            public static void StartUpdate(SoftUpdateResult args, bool showAsk, bool killSelf, int killMS, bool runBeforeCheck)
            {

                // Without a valid local file, Status is set to Running before the download starts
                // so the view shows it at once; with one, the installer is run with the caller's
                // options.
                if (!CheckLocalSetupFile(args))
                {
                    UpgradeViewModel.Status = TaskStatus.Running;

                    StartDownload(args);
                }
                else
                {
                    RunSetupFile(args, showAsk, killSelf, killMS, runBeforeCheck);
                }
            }
            /// <summary>
            /// 检测版本更新
            /// </summary>
            /// <param name="ignoreGrayUpdate">忽略灰度更新</param>
            /// <param name="showSoftNewestMsg">显示已经是最新版本信息</param>
            public static async void StartCheckUpdate(bool ignoreGrayUpdate = false, bool showSoftNewestMsg = true)
            {
                // As an async void method it catches every exception itself; a failure becomes a
                // toast and never reaches the caller.
                try
                {
                    var result = await CheckAppVersionAsync(showSoftNewestMsg);

                    // The result goes through SetValue on the existing instance, so the property
                    // setter does not run and forceUpdate has to be set on the next line.
                    UpgradeViewModel.SoftUpdateResult.SetValue(result);
                    UpgradeViewModel.forceUpdate = result?.detail?.isForce ?? 0;
                    
                    if (result != null)
                    {
                        try
                        {
                            System.Diagnostics.Trace.WriteLine("Check update args:" + JsonConvert.SerializeObject(result));
                        }
                        catch
                        {

                        }
                    }

                    // result is non-null here because CheckAppVersion throws instead of returning
                    // null or a result without a detail.
                    UpgradeViewModel.Topmost = result.IsConstraint();

                    // Decision order: (1) a constraint result downloads, or installs without
                    // asking and kills the app 3 s after launch, then opens the window modally;
                    // (2) a running download shows the window; (3) a manual check
                    // (ignoreGrayUpdate true) always shows it; (4) an automatic check shows it
                    // only when auto-check is on, there was no dismissal in the last 24 hours and
                    // the update is not gray.
                    if (result.IsConstraint())
                    {
                        //强制更新
                        UpgradeViewModel.Helper.StartUpdate(result, false, true, 3000, false);
                        // ShowDialog blocks until the window closes, and BackgrondCommand refuses
                        // to close it while IsConstraint() holds.
                        Container.Resolve<UpgradeView>().ShowDialog();
                    }
                    else if (IsDownloading(result))
                    {
                        //已经在下载了
                        Container.Resolve<UpgradeView>().Show();
                    }
                    else
                    {
                        if (ignoreGrayUpdate)
                        {
                            //强制显示可用更新
                            Container.Resolve<UpgradeView>().Show();
                        }
                        else if (IsAutoCheck())
                        {
                            if (DisableShowUpdate())
                            {
                                return;
                            }
                            else
                            {
                                //灰度升级
                                if (result.IsGrayUpdate())
                                {
                                    return;
                                }
                            }

                            Container.Resolve<UpgradeView>().Show();
                        }
                    }
                }
                catch (HttpRequestException httpex)
                {
                    //网络提示
                    UIHelper.ShowToast(httpex.Message);
                }
                catch (SoftNewestException newestex)
                {
                    // An up-to-date result is announced only for manual checks; every other
                    // failure always shows a toast.
                    if (ignoreGrayUpdate)
                    {
                        //库版提示
                        UIHelper.ShowToast(newestex.Message);
                    }
                }
                catch (Exception ex)
                {
                    //网络提示
                    UIHelper.ShowToast(ex.Message);
                }
            }
        }

        #region Command
        /// <summary>
        /// Install button: asks first, checks the MD5 before running and does not kill the app;
        /// when no valid file exists, it starts the download instead.
        /// </summary>
        private RelayCommand m_UpdateCommand;

        public RelayCommand UpdateCommand
        {
            get
            {
                return m_UpdateCommand ?? (m_UpdateCommand = new RelayCommand(
                                                () =>
                                                {
                                                    Helper.StartUpdate(SoftUpdateResult, true, false, 0, true);
                                                }));
            }
        }

        /// <summary>
        /// Manual check: ignoreGrayUpdate true shows the window even for gray updates or recent
        /// dismissals, and an up-to-date result is shown as a toast.
        /// </summary>
        private RelayCommand m_CheckUpdateCommand;

        public RelayCommand CheckUpdateCommand
        {
            get
            {
                return m_CheckUpdateCommand ?? (m_CheckUpdateCommand = new RelayCommand(
                                                () =>
                                                {
                                                    Helper.StartCheckUpdate(true, true);
                                                }));
            }
        }

        /// <summary>
        /// Records the dismissal time, which hides automatic prompts for 24 hours.
        /// </summary>
        private RelayCommand m_IgnoreCommand;

        public RelayCommand IgnoreCommand
        {
            get
            {
                return m_IgnoreCommand ?? (m_IgnoreCommand = new RelayCommand(
                                                () =>
                                                {
                                                    Helper.UpdateShowTime();
                                                }));
            }
        }

        private RelayCommand<Window> m_BackgrondCommand;

        public RelayCommand<Window> BackgrondCommand
        {
            get
            {
                return m_BackgrondCommand ?? (m_BackgrondCommand = new RelayCommand<Window>((w) =>
                                   {
                                       // The window stays open while
                                       // SoftUpdateResult.IsConstraint() is true.
                                       if (!SoftUpdateResult.IsConstraint())
                                       {
                                           w.Close();
                                       }
                                   }));
            }
        }
        #endregion
    }
}
