/*
 * Code-behind for the main window, which also receives the Windows messages sent to its handle.
 * Once the handle exists, WndProc turns device-change messages into USBChanged events. It turns
 * WM_COPYDATA messages into actions chosen by the struct's Reserved value: opening the login
 * dialog, showing the upgrade view, storing a pending Aspect, or updating the import-scene config
 * for the current process's scene. OnProcessExit consumes the stored Aspect once, running the
 * scene carried by ProcessExitEvent with it and then clearing it.
 */
namespace PriviRel.Views;

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using Prism.Events;
using Prism.Services.Dialogs;

using NortaRix.Lib.WPF.Helpers;

using PriviRel.Core.Event;
using PriviRel.Core.Helper;

using VZUtils;

/// <summary>
/// MainWindow.xaml 的交互逻辑
/// </summary>
public partial class MainWindow
{
    public IEventAggregator EventAggregator { get; private set; }

    public IDialogService DialogService { get; private set; }

    /// <summary>
    /// Pending value set by a type 4 copy-data message; null means no scene runs when the next
    /// ProcessExitEvent arrives.
    /// </summary>
    public int? Aspect { get; private set; }

    public MainWindow(IEventAggregator eventAggregator, IDialogService dialogService)
    {
        this.EventAggregator = eventAggregator;
        this.DialogService = dialogService;
        this.InitializeComponent();
        // ThreadOption.UIThread delivers OnProcessExit on the dispatcher thread.
        this.EventAggregator.GetEvent<ProcessExitEvent>().Subscribe(this.OnProcessExit, ThreadOption.UIThread);
    }

    /// <summary>
    /// 进程退出后运行指定场景
    /// </summary>
    /// <param name="scene"></param>
    private void OnProcessExit(PriviRel.Core.Models.Scene scene)
    {
        Trace.WriteLine("process exit");
        // Checked before dispatching, so an exit with no pending Aspect is ignored. For example, a
        // type 4 message carrying "2" sets Aspect to 2; the next exit event runs the scene with 2
        // and clears Aspect, so a second exit does nothing until another message arrives.
        if (null == this.Aspect)
        {
            return;
        }

        UIHelper.InvokeOnUI(new Action(() =>
        {
            int aspect = this.Aspect.Value;
            System.Diagnostics.Trace.WriteLine($"process invoke {aspect}");
            this.Aspect = null;
            scene.Run(this.EventAggregator, aspect);
        }));
    }

    /// <summary>
    /// The window handle first exists here, so USB notification registration and the message hook
    /// cannot be done in the constructor.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
        UsbNotification.RegisterUsbDeviceNotification(source.Handle);
        source.AddHook(WndProc);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        switch (msg)
        {
            // WM_DEVICECHANGE: only DBT_DEVICEARRIVAL (0x8000), DBT_DEVICEREMOVECOMPLETE (0x8004)
            // and DBT_DEVNODES_CHANGED (0x7) publish USBChanged, with a null payload; other device
            // events are ignored.
            case 0x219:
                int eventType = (int)wParam;
                if (eventType != 0x8004 && eventType != 0x8000 && eventType != 0x7)
                {
                    break;
                }
                this.EventAggregator.GetEvent<USBChanged>().Publish(null);
                break;
            case 0x4A:
                {
                    // The sender puts the message kind in Reserved; kinds other than 0, 1, 4 and 5
                    // are read and then ignored.
                    PriviRel.Core.ViewModels.UserViewModel.COPYDATASTRUCT CopyDataStruct = Marshal.PtrToStructure<PriviRel.Core.ViewModels.UserViewModel.COPYDATASTRUCT>(lParam);
                    if (CopyDataStruct.Reserved.ToInt64() == 0)
                    {
                        // Type 0: the close event is published before the LoginView dialog is
                        // shown.
                        EventAggregator.GetEvent<CloseLoginWindowEvent>().Publish(0);
                        this.DialogService.Show("LoginView");
                    }
                    else if (CopyDataStruct.Reserved.ToInt64() == 1)
                    {
                        EventAggregator.GetEvent<ShowUserUpgradeViewEvent>().Publish(0);
                    }
                    else if (CopyDataStruct.Reserved.ToInt64() == 4)
                    {
                        System.Diagnostics.Trace.WriteLine("Recv msg type 4");
                        // Length is the byte count of UTF-8 text, as in message 5. Text that does
                        // not parse as an int clears Aspect, so no scene runs on exit.
                        string aspect = Marshal.PtrToStringUTF8(CopyDataStruct.pData, CopyDataStruct.Length);
                        System.Diagnostics.Trace.WriteLine("Recv msg type 4 data:" + aspect);
                        
                        if (int.TryParse(aspect, out var res))
                        {
                            Aspect = res;
                        }
                        else
                        {
                            Aspect = default;
                        }
                    }
                    else if (CopyDataStruct.Reserved.ToInt64() == 5)
                    {
                        // Type 5: pData is read as a NUL-terminated UTF-16 string, its UTF-16
                        // bytes are taken back out, and the first Length of those bytes are
                        // decoded as UTF-8 text.
                        var str = Marshal.PtrToStringUni(CopyDataStruct.pData);
                        byte[] bytes = Encoding.Unicode.GetBytes(str);
                        string text = Encoding.UTF8.GetString(bytes, 0, CopyDataStruct.Length);
                        // Nothing happens when there is no current process scene or when the text
                        // is empty.
                        var scene = ProcessHepler.Current?.Scene;
                        if (null != scene)
                        {
                            if (!string.IsNullOrEmpty(text))
                            {
                                System.Collections.Generic.Dictionary<string, string> dic = null;
                                try
                                {
                                    dic = text.ToObject<System.Collections.Generic.Dictionary<string, string>>();
                                }
                                catch
                                {
                                    try
                                    {
                                        // Example: "{"action":"1"}xyz" is cut after its last '}'
                                        // to "{"action":"1"}" and parsed again. A second failure
                                        // shows a toast and returns from WndProc.
                                        text = text.Remove(text.LastIndexOf('}') + 1); //清除多余的后缀
                                        dic = text.ToObject<System.Collections.Generic.Dictionary<string, string>>();
                                    }
                                    catch
                                    {
                                        UIHelper.ShowToast("保存失败，序列化出错：" + text);
                                        return IntPtr.Zero;
                                    }
                                }
                                // A missing action matches neither branch below; a missing
                                // anotherName gives an added scene a null AnotherName.
                                dic.TryGetValue("action", out string action);

                                dic.TryGetValue("anotherName", out string anotherName);

                                // Without a non-empty savPath the config is neither read nor
                                // saved.
                                if (dic.TryGetValue("savPath", out string savPath) && !string.IsNullOrEmpty(savPath))
                                {
                                    var impConfig = PriviRel.Core.Models.ImportConfig.Read();
                                    if (action == "0")
                                    {
                                        // Action 0 moves a saved entry to a new path. The entry
                                        // must match the current scene on both Id and its old
                                        // SavPath; then the live scene and the entry both take the
                                        // new path.
                                        var savedScene = impConfig.ThreeDImportSceneList.Find(i => i.Id == scene.Id && i.SavPath == scene.SavPath);
                                        if (null != savedScene)
                                        {
                                            scene.SavPath = savPath;
                                            savedScene.SavPath = savPath;
                                        }
                                    }
                                    else if (action == "1")
                                    {
                                        // Action 1 adds a copy of the current scene under the new
                                        // save path and name. Its Id and UUId are fresh GUIDs with
                                        // the dashes removed, 32 characters each.
                                        impConfig.ThreeDImportSceneList.Add(new PriviRel.Core.Models.Scene()
                                        {
                                            Id = Guid.NewGuid().ToString().Replace("-", ""),
                                            Project = "/Project/PriviRel.exe",
                                            Image = scene.Image,
                                            PakPath = scene.PakPath,
                                            AnotherName = anotherName,
                                            Remarks = scene.Remarks,
                                            SavPath = savPath,
                                            LevelName = scene.LevelName,
                                            Status = scene.Status,
                                            UUId = Guid.NewGuid().ToString().Replace("-", ""),
                                        });
                                    }
                                    // Saved for any action once savPath is present, even when
                                    // nothing in the config changed.
                                    impConfig.Save();
                                }
                            }
                        }
                    }
                }
                break;
            default: break;
        }

        // handled is never set, so every message still goes on to the window's default processing.
        return default;
    }
}
