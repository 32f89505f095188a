/*
 * Backs the main window. The constructor publishes the event aggregator through VMLocator, settles
 * the application version from Version.cfg or from the assembly, and starts the sensors analytics
 * helper. The lazily created commands take the window as their parameter and let it be dragged,
 * minimised, maximised or restored; the close command shuts down the whole application.
 */
namespace PriviRel.ViewModels;

using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using PriviRel.Core;
using PriviRel.Core.Helper;
using PriviRel.Core.Mvvm;
using PriviRel.Core.ViewModels;
using PriviRel.Core.Views;

using NortaRix.Lib.WPF.Helpers;

using MitaLin.Core.Helper;

using VZUtils;

public class MainWindowViewModel : ViewModelBase
{
    private string _title = "芯象虚拟空间";

    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    private string m_Version;
    public string Version
    {
        get { return m_Version; }
        set
        {
            this.Set(ref m_Version, value);
        }
    }

    public MainWindowViewModel(IEventAggregator eventAggregator)
    {
        VMLocator.EventAggregator = eventAggregator;

        // 读取版本文件
        string verPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Version.cfg");
        System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        if (FileUtil.IsFileExist(verPath))
        {
            // The file's raw text becomes Version even when it fails to parse, so the displayed
            // string and Root.Instance.Version can differ.
            Version = verPath.ReadTextFromFile();
            try
            {
                // This is a chained assignment: NortaRixAPIHelper.MaterialVersion receives the
                // parsed value first, and Root.Instance.Version receives the same value. If the
                // text is, say, "abc", the parse throws, MaterialVersion is left untouched, and
                // the catch falls back to the assembly version for both Root and HttpUtils.
                Root.Instance.Version = PriviRel.Core.API.NortaRixAPIHelper.MaterialVersion = System.Version.Parse(Version);
                PriviRel.Core.Helper.HttpUtils.Version = Root.Instance.Version;
            }
            catch
            {
                Root.Instance.Version = version;
                PriviRel.Core.Helper.HttpUtils.Version = version;
            }
        }
        else
        {
            Root.Instance.Version = version;
            PriviRel.Core.Helper.HttpUtils.Version = version;
        }
        // 记录用户操作
        SensorLog();
    }

    /// <summary>
    ///  记录用户操作
    /// </summary>
    private void SensorLog()
    {
        // Replaces the shared SensorsHelper instance every time a view model is built. The start
        // event is sent only when Version.cfg supplied text, because Version stays null otherwise.
        // An exception from Start or from the report propagates out of the constructor.
        SensorsHelper.Instance = new SensorsHelper();
        try
        {
            SensorsHelper.Instance.Start();
            if (!string.IsNullOrEmpty(Version))
            {
                SensorsHelper.Instance.PriviRelStartProgram(Version, true, "无");
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    private DelegateCommand<object> dragCommand;
    public DelegateCommand<object> DragCommand
    {
        get
        {
            // The ??= operator builds the command once and returns the same instance on later
            // reads. DragMove throws when the left mouse button is not down; that exception is
            // swallowed, so a stray invocation does nothing.
            return dragCommand ??= new DelegateCommand<object>((par) =>
            {
                if (par is Window w)
                {
                    try
                    {
                        w.DragMove();
                    }
                    catch
                    {

                    }
                }
            });
        }
    }

    private DelegateCommand<object> maxWinCommand;
    public DelegateCommand<object> MaxWinCommand
    {
        get
        {
            return maxWinCommand ??= new DelegateCommand<object>((par) =>
            {
                this.OnMax(par);
            });
        }
    }

    private DelegateCommand<object> minWinCommand;
    public DelegateCommand<object> MinWinCommand
    {
        get
        {
            return minWinCommand ??= new DelegateCommand<object>((par) =>
            {
                this.OnMin(par);
            });
        }
    }

    private DelegateCommand<object> closeWinCommand;
    public DelegateCommand<object> CloseWinCommand
    {
        get
        {
            return closeWinCommand ??= new DelegateCommand<object>((par) =>
            {
                this.OnClose(par);
            });
        }
    }

    protected virtual void OnDrag(object sender, MouseEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            if (e != null && e.LeftButton == MouseButtonState.Pressed)
            {
                Window window = Window.GetWindow(element);
                window?.DragMove();
            }
        }
    }

    protected virtual void OnMin(object sender)
    {
        if (sender is Window window)
        {
            window.WindowState = WindowState.Minimized;
        }
    }

    /// <summary>
    /// sender is ignored, so this ends the whole application rather than closing one window.
    /// </summary>
    protected virtual void OnClose(object sender)
    {
        System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Toggles between Maximized and Normal, so a Minimized window becomes Maximized. A parameter
    /// that is not a Window does nothing.
    /// </summary>
    protected virtual void OnMax(object sender)
    {
        Window window = sender as Window;

        if (window != null)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;
            }
            else
            {
                window.WindowState = WindowState.Maximized;
            }
        }
    }

}
