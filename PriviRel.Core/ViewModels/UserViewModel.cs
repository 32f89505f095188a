/*
 * Holds the logged-in user and the feature level that decides which edition the UI shows. Setting
 * User, or receiving a USBChanged event, runs StartFeatrue. StartFeatrue asks the user-account and
 * USB dongle wrappers in turn, then stores the highest level it finds, in the order Advanced,
 * Enterprise, Trial, Free, in UserFeature. Setting UserFeature derives FeatureVersionType and the
 * tip text, and when ProcessHepler has a process with a window, it sends that window the user id
 * and project arguments as JSON in a copy-data message. Setting User also caches the head image
 * locally and points headimgurl at the cached file.
 */
using Newtonsoft.Json;
using Prism.Events;
using NortaRix.Lib.WPF.Helpers;
using PriviRel.Core.Constants;
using PriviRel.Core.Event;
using PriviRel.Core.Helper;
using PriviRel.Core.Identity;
using PriviRel.Core.Models;
using PriviRel.Core.Mvvm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using VZUtils;

namespace PriviRel.Core.ViewModels
{
    public class UserViewModel : ViewModelBase
    {
        private bool m_IsLogin;
        private UserInfo m_User;
        private UserFeature m_UserFeature;
        private bool m_USBDog;
        private FeatureVersionType m_FeatureVersionType;
        private string m_FeatureTip;
        private RelayCommand m_LogoutCommand;
        private RelayCommand m_CopyUid;

        [DllImport("User32.dll", EntryPoint = "SendMessage", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Order matters: the User setter casts wrappers[0] to UserFeatureWrapper, so that wrapper
        /// must stay first.
        /// </summary>
        List<FeatureWrapper> wrappers = new List<FeatureWrapper> {
            new UserFeatureWrapper(),
            new USBDogFeatureWrapper()
        };
        public UserViewModel(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            // The handler runs on a background thread, so in this case StartFeatrue and the
            // property changes it makes run off the UI thread.
            EventAggregator.GetEvent<USBChanged>().Subscribe(arg =>
            {
                StartFeatrue();
            }, ThreadOption.BackgroundThread);
        }

        public bool IsLogin { get => m_IsLogin; set => Set(ref m_IsLogin, value, nameof(IsLogin)); }

        public UserInfo User
        {
            get => m_User;
            set
            {
                // Runs only when the value actually changed. The uid is handed to the user wrapper
                // before StartFeatrue, so the recomputed feature uses the new account; clearing
                // User passes an empty uid.
                if (Set(ref m_User, value, nameof(User)))
                {
                    (wrappers[0] as UserFeatureWrapper).uid = value?.uid??"";
                    StartFeatrue();
                    UpdateHeadImage();
                }
            }
        }

        private async void UpdateHeadImage()
        {
            try
            {
                // 先试着更换头像
                var localHeadImg = await GetOrSaveHeadImage();
                // User is checked again because it may have been cleared or replaced while the
                // download was awaited.
                if (User != null && !string.IsNullOrEmpty(localHeadImg))
                {
                    User.headimgurl = localHeadImg;
                }
            }
            catch
            {
            }
        }

        public async Task<string> GetOrSaveHeadImage()
        {
            var headimgFile = "";
            if (User != null)
            {
                if (!string.IsNullOrEmpty(User.headimgurl))
                {
                    // The cache file takes the last segment of the URL, so .../a/b/head.jpg
                    // becomes head.jpg in the app-data folder, and two URLs that end in the same
                    // name share one file. The URL is read through the shared
                    // VMLocator.UserViewModel.
                    string appDataPath = Path.Combine(FilePaths.ThreeDAppDataFoldPath, Path.GetFileName(VMLocator.UserViewModel.User.headimgurl));
                    // After a first success, headimgurl holds the local path. Its file name is the
                    // same, so a later call finds the file and skips the download.
                    if (!FileUtil.IsFileExist(appDataPath))
                    {
                        using (Stream inputStream = HttpUtils.DoRequestStream(VMLocator.UserViewModel.User.headimgurl, null, "GET"))
                        {
                            using (FileStream fileStream = new FileStream(appDataPath, FileMode.Create, FileAccess.Write))
                            {
                                try
                                {
                                    await inputStream.CopyToAsync(fileStream);
                                }
                                catch
                                {
                                    // A partial image is not kept, so the next call downloads it again.
                                    fileStream.Close();
                                    FileUtil.DeleteFile(appDataPath);
                                    throw;
                                }
                                // Set only after the copy has completed.
                                headimgFile = appDataPath;
                            }
                        }
                    }
                    else
                    {
                        headimgFile = appDataPath;
                    }
                }
            }
            return headimgFile;
        }
        public UserFeature UserFeature
        {
            get => m_UserFeature;
            set
            {
                if (Set(ref m_UserFeature, value, nameof(UserFeature)))
                {
                    // versionType is cast straight to the enum; a null feature gives 0.
                    FeatureVersionType = (FeatureVersionType)(value?.versionType ?? 0);
                    var tip = FeatureVersionType.GetText();
                    if (FeatureVersionType == FeatureVersionType.Advanced)
                    {
                        // Only Advanced gets an expiry suffix, formatted as year-month-day, and
                        // only when an expiry time exists.
                        var d = value.VersionExpireTimeDT;
                        if (d != null)
                        {
                            tip += $"（{d.Value.ToString("yyyy-MM-dd")}到期）";
                        }
                    }
                    FeatureTip = tip;
                    // The feature change is forwarded only when a process is tracked and its
                    // window handle is found.
                    if (ProcessHepler.Current?.Process!=null)
                    {
                        var hd = ProcessHepler.GetUE4Hwnd();
                        if (hd != null)
                        {
                            var args = ArgsHelper.Create(ProcessHepler.Current.Index, ProcessHepler.Current.SelfHwnd, ProcessHepler.Current.Scene.IsFree(),
                                ProcessHepler.Current.Aspect);
                            string imageFile = args.imageFile;
                            // The anonymous object's property names become the JSON keys.
                            var json = JsonUtil.ToJson(new { UserId = User?.uid, ProjectVersion = args.appVersion, IsFreeVersion = args.isFree, 
                                ImageFile = imageFile, SavPath = args.savPath, AnotherName= args.anotherName,
                                ProjectExtra = args.levelName, ProjectName = args.ProjectVersion});
                            // Reserved carries 2, the type that the trace line below labels.
                            SendCopyDataStruct(new IntPtr(hd.Value), 2, json);
                            Trace.WriteLine($"WindowNativeMethods.SendCopyDataStruct hwnd:{hd},type:2,json:{json}");
                        }
                    }
                }
            }
        }

        [JsonProperty("USBDog")]
        public bool USBDog
        {
            get => m_USBDog;
            set => Set(ref m_USBDog, value, nameof(USBDog));
        }

        public struct COPYDATASTRUCT
        {
            public IntPtr Reserved;
            public int Length;
            public IntPtr pData;
        }

        public static void SendCopyDataStruct(IntPtr hwnd, int reserved, string content)
        {
            // Encoding.Default depends on the runtime and the system, so the receiver must decode
            // with the same encoding. No terminating zero is added; Length gives the byte count.
            byte[] buff = Encoding.Default.GetBytes(content);
            int len = buff.Length;

            // The message carries pointers, so the bytes and the struct are copied into unmanaged
            // memory.
            IntPtr p = Marshal.AllocHGlobal(len);
            Marshal.Copy(buff, 0, p, len);

            COPYDATASTRUCT cds;
            cds.Length = len;
            cds.Reserved = new IntPtr(reserved);
            cds.pData = p;
            IntPtr cbdStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
            // fDeleteOld is false because the freshly allocated block holds no earlier structure.
            Marshal.StructureToPtr(cds, cbdStructPtr, false);
            // SendMessage blocks until the target window has handled the message, so both buffers
            // can be freed after it.
            SendMessage(hwnd, 0x004A, IntPtr.Zero, cbdStructPtr);
            Marshal.FreeHGlobal(cbdStructPtr);
            Marshal.FreeHGlobal(p);
        }

        public FeatureVersionType FeatureVersionType
        {
            get => m_FeatureVersionType;
            set => Set(ref m_FeatureVersionType, value, nameof(FeatureVersionType));
        }

        [JsonProperty("FeatureTip")]
        public string FeatureTip { get => m_FeatureTip; set => Set(ref m_FeatureTip, value, nameof(FeatureTip)); }

        public RelayCommand LogoutCommand => m_LogoutCommand ?? (m_LogoutCommand = new RelayCommand(() =>
        {
            // Clearing User also starts StartFeatrue, which can still find a dongle feature and
            // may set FeatureVersionType again after the Free assignment below.
            User = null;
            IsLogin = false;
            FeatureVersionType = FeatureVersionType.Free;
            FileUtil.DeleteFile(FilePaths.ThreeDUserInfoConfigFilePath);
            this.EventAggregator.GetEvent<LogoutEvent>().Publish(0);//退出登录
        }));

        public RelayCommand CopyUid => m_CopyUid ?? (m_CopyUid = new RelayCommand(() =>
        {
            // UserFeature.uid is the dongle id that StartFeatrue stores; it is empty unless a
            // dongle feature with versionType 3 was found.
            if(string.IsNullOrEmpty(UserFeature?.uid))
            {
                return;
            }
            Clipboard.SetDataObject(UserFeature.uid);
            UIHelper.ShowToast($"已复制id：{UserFeature.uid}");
        }));

        public async void StartFeatrue()
        {
            var ufs = new List<UserFeature>();
            bool usb = false;
            string dogId = "";
            foreach (var wrapper in wrappers)
            {
                // Wrappers run one after another, and only those whose RunAsync returns true add a
                // feature.
                if (await wrapper.RunAsync())
                {
                    var f = wrapper.Feature;
                    // A dongle sets USBDog only when its versionType is 3; its uid becomes dogId.
                    if(f.versionType == 3 && wrapper.FeatureType == UserFeatureType.USBDog)
                    {
                        usb = true;
                        dogId = f.uid;
                    }
                    ufs.Add(f);
                }
            }
            // Stays 0 if no feature matches a listed level. For example, features of Free and
            // Advanced give Advanced, because Advanced is checked first.
            var type = 0;
            foreach (var fvt in new[] {FeatureVersionType.Advanced, 
                FeatureVersionType.Enterprise,
                FeatureVersionType.Trial, FeatureVersionType.Free })
            {
                var us = ufs.Where(u => u.versionType == (int)fvt);
                if (us != null && us.Count() > 0)
                {
                    type = us.First().versionType;
                    break;
                }
            }
            USBDog = usb;
            // The expiry comes from the first feature at the chosen level, or is null when there
            // is none.
            this.UserFeature = new UserFeature() { versionType = type, uid = dogId, versionExpireTime = ufs.FirstOrDefault(u => u.versionType == type)?.versionExpireTime };
        }
    }
}
