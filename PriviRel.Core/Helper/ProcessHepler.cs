/*
 * Launches a scene's executable as a child process and blocks the calling thread until it exits.
 * While it runs, the launcher is held in the static Current. StartProcess takes the main window
 * out of the taskbar and passes its handle and the scene data through ArgsHelper. After the exit
 * it restores the window, publishes SceneRefreshEvent on exit code 0, and then publishes
 * ProcessExitEvent. GetUE4Hwnd uses Current to find a running process whose name starts with
 * "nortarix" and whose parent is the launched process, and records that process's window handle.
 */
using Prism.Events;
using MitaLin.Core.Helper;
using NortaRix.Lib.WPF.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using VZUtils;
using static VZUtils.WindowsApi;
using PriviRel.Core.Constants;
using PriviRel.Core.Event;
using PriviRel.Core.Models;
using PriviRel.Core.ViewModels;

namespace PriviRel.Core.Helper
{
    public class ProcessHepler
    {
        public IEventAggregator eventAggregator;
        /// <summary>
        /// This is set only while a child process is running. ArgsHelper.Create and GetUE4Hwnd both
        /// read it.
        /// </summary>
        public static ProcessHepler Current { get; set; }

        /// <summary>
        /// 当前正在使用的场景
        /// </summary>
        public Scene Scene { get; private set; }
        /// <summary>
        /// 进程实例
        /// </summary>
        public Process Process { get; private set; }
        /// <summary>
        /// 渲染窗口句柄
        /// </summary>
        public IntPtr Hwnd { get; private set; }
        /// <summary>
        /// 自己的句柄
        /// </summary>
        public IntPtr SelfHwnd { get; private set; }
        /// <summary>
        /// 进程ID
        /// </summary>
        public int Index { get; private set; }
        /// <summary>
        /// ue程序路径
        /// </summary>
        public string EXEPath { get; private set; }

        public bool IsFree { get; private set; }

        public int Aspect { get; private set; }
        public ProcessHepler(Scene scene, int index, bool isFree, int aspect, IEventAggregator eventAggregator)
        {
            IsFree = isFree;
            // The first character of Project is removed so the path joins as relative.
            // Path.Combine returns a rooted second argument unchanged, so "/Scenes/A.exe" would
            // otherwise ignore ThreeDFoldPath.
            EXEPath = Path.Combine(FilePaths.ThreeDFoldPath, scene.Project.Remove(0, 1));
            Scene = scene;
            Index = index;
            Aspect = aspect;
            this.eventAggregator = eventAggregator;
        }

        /// <summary>
        /// 启动一个场景
        /// </summary>
        public void StartProcess()
        {
            var hWnd = IntPtr.Zero;
            Window win = null;
            // The WPF window and its handle belong to the UI thread, so they are read there.
            UIHelper.InvokeOnUI(() =>
            {
                win = Application.Current.MainWindow;
                win.ShowInTaskbar = false;
                hWnd = new System.Windows.Interop.WindowInteropHelper(win).Handle;
                SelfHwnd = hWnd;
            });
            try
            {

                using (var prc = new Process())
                {
                    // Current must be set before ArgsHelper.Create, which reads Current.Scene.
                    Current = this;
                    Process = prc;
                    prc.StartInfo.FileName = EXEPath;
                    prc.StartInfo.UseShellExecute = false;
                    prc.StartInfo.CreateNoWindow = true;
                    prc.StartInfo.RedirectStandardError = false;
                    prc.EnableRaisingEvents = true;
                    // The main window's handle goes to the child as -parentHwnd.
                    prc.StartInfo.Arguments = ArgsHelper.Create(Index, hWnd, IsFree, Aspect).ToFormatString();
                    prc.Start();


                    SensorsHelper.Instance?.PriviRelSubmitRoom(null, true, Scene.LevelName);

                    ShowWindow(hWnd, (int)SW.SW_SHOW);

                    // This blocks until the scene process ends.
                    prc.WaitForExit();

                    // Clearing Current first makes GetUE4Hwnd return null once the scene is gone.
                    Current = null;

                    ShowWindow(hWnd, (int)SW.SW_NORAMAL);

                    UIHelper.InvokeOnUI(() =>
                    {
                        win.ShowInTaskbar = true;

                    });


                    // Only exit code 0 triggers a scene refresh, while ProcessExitEvent is
                    // published after every normal exit.
                    if (prc.ExitCode == 0)
                    {
                        eventAggregator.GetEvent<SceneRefreshEvent>().Publish("");
                    }

                    Process = null;

                    eventAggregator.GetEvent<ProcessExitEvent>().Publish(Scene);
                }
            }
            catch (Exception ex)
            {
                // On failure, the error is logged, no scene counts as running, and the window is
                // restored the same way as after a normal exit.
                LogImpl.Instance.LogFatal(ex, "StartProcess");
                Current = null;
                ShowWindow(hWnd, (int)SW.SW_NORAMAL);

                UIHelper.InvokeOnUI(() =>
                {
                    win.ShowInTaskbar = true;

                });
            }
            finally
            {
                // Setting Topmost on and then off brings the window to the front without leaving
                // it topmost. This runs on both success and failure.
                UIHelper.InvokeOnUI(() => { win.Topmost = true; win.Topmost = false; });

            }

        }

        /// <summary>
        /// 获取场景的本身窗口句柄
        /// </summary>
        /// <returns></returns>
        public static long? GetUE4Hwnd()
        {
            // A local copy keeps the check and its later uses on the same object even if Current
            // is cleared meanwhile.
            var current = Current;
            if (current?.Process != null)
            {
                int parentId = current.Process.Id;
                foreach (var p in Process.GetProcesses())
                {
                    // The name must start with the prefix, compared case-insensitively.
                    if (p.ProcessName.IndexOf("nortarix", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Only direct children of the launched process match.
                        if (ParentProcessUtilities.GetParentProcess(p.Id)?.Id == parentId)
                        {
                            // MainWindowHandle is zero when the match has no main window yet, so
                            // the caller gets 0, not null.
                            current.Hwnd = p.MainWindowHandle;
                            return p.MainWindowHandle.ToInt64();
                        }
                    }
                }
            }
           
            return null;
        }


    }
}
