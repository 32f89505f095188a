/*
 * Starts the Prism application. After the base startup it hooks the three process-wide
 * unhandled-exception events, so each exception is logged as fatal and shown as a toast. It then
 * makes sure the app data folder exists, limits outgoing HTTPS to TLS 1.2 and initialises
 * UIHelper. A named mutex allows one running instance: a second instance shuts down before the
 * assembly resolver and the periodic bug-report timer are set up. Prism's startup uses
 * RegisterTypes, ConfigureModuleCatalog and ConfigureRegionAdapterMappings to register the message
 * dialog, the five feature modules and a StackPanel region adapter, and resolves MainWindow from
 * the container as the shell.
 */
namespace PriviRel;

using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;

using NortaRix.Lib.WPF.Helpers;

using PriviRel.Core.Constants;
using PriviRel.Core.Helper;
using PriviRel.Core.Views;
using PriviRel.Modules.MaterialSystem;
using PriviRel.Modules.SceneSystem;
using PriviRel.Modules.UpgradeSystem;
using PriviRel.Views;

using VZUtils;

public partial class App : PrismApplication
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        //捕获线程异常
        DispatcherUnhandledException += App_DispatcherUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // Makes sure the app data folder exists before later code writes into it.
        FileUtil.CreateFolderIfNotExist(FilePaths.ThreeDAppDataFoldPath);

        ServicePointManager.Expect100Continue = true;
        // This is a plain assignment, not a bitwise OR, so TLS 1.2 is the only protocol enabled
        // for connections made through ServicePointManager.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        UIHelper.Initialize("芯象虚拟空间", 30, LogImpl.Instance);

        // The mutex name is a fixed string shared by every instance; isNewApp reports whether this
        // process is the first to create the mutex.
        UIHelper.BuildAppSingletonMutex("2C8CC4E8-5BEF-4114-BC39-55DAF8D77E54", out bool isNewApp);
        if (!isNewApp)
        {
            // Returning here skips the assembly resolver and the timer setup, so the duplicate
            // process does nothing more while shutdown completes.
            Current?.Shutdown();
            return;
        }

        // Registered after the mutex check, so only resolve requests raised after this point pass
        // through Resolver.
        AppDomain.CurrentDomain.AssemblyResolve += Resolver;
        ReportBugInterval();
    }

    /// <summary>
    /// Creates a DispatcherTimer that calls BugReporter.Report every interval (60 s by default) for
    /// the rest of the run. Only the first call starts it, and the timer is never stopped.
    /// </summary>
    private DispatcherTimer reportTimer;

    /// <summary>
    /// The seconds value only matters on the first call; the null check turns every later call into
    /// a no-op, whatever value is passed.
    /// </summary>
    private void ReportBugInterval(double seconds = 60.0)
    {
        if (reportTimer != null)
        {
            return;
        }
        reportTimer = new DispatcherTimer()
        {
            Interval = TimeSpan.FromSeconds(seconds)
        };

        reportTimer.Tick += (s, e) =>
        {
            BugReporter.Report();
        };

        reportTimer.Start();
    }

    /// <summary>
    /// Handles only assembly names that begin with BouncyCastle.Crypto or log4net, loading the file
    /// named by ReflectionUtil.GetDllNameFromAssemblyName from the application base directory.
    /// Returning null for a missing file leaves the runtime to raise its normal load failure.
    /// </summary>
    private Assembly Resolver(object sender, ResolveEventArgs args)
    {
        if (args.Name.StartsWith("BouncyCastle.Crypto"))
        {
            string dllPath = ReflectionUtil.GetDllNameFromAssemblyName(args.Name);
            string dllFullPath = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, dllPath);
            if (!System.IO.File.Exists(dllFullPath))
            {
                return null;
            }
            else
            {
                return Assembly.LoadFile(dllFullPath);
            }
        }
        else if (args.Name.StartsWith("log4net"))
        {
            string dllPath = ReflectionUtil.GetDllNameFromAssemblyName(args.Name);
            string dllFullPath = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, dllPath);
            if (!System.IO.File.Exists(dllFullPath))
            {
                return null;
            }
            else
            {
                return Assembly.LoadFile(dllFullPath);
            }
        }

        // An unmatched resolve request makes sure the reporting timer runs.
        ReportBugInterval();
        return null;
    }

    /// <summary>
    /// Runs for exceptions thrown on any thread. When IsTerminating is true the process ends after
    /// this handler anyway, so the prefix warns the user. An ExceptionObject that is not an
    /// Exception is appended through its ToString.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        StringBuilder msg = new StringBuilder();
        if (e.IsTerminating)
        {
            msg.Append("程序发生致命错误，将终止，请联系运营商！\n");
        }

        if (e.ExceptionObject is Exception ex)
        {
            msg.Append(ex.Message);
        }
        else
        {
            msg.Append(e.ExceptionObject);
        }

        LogImpl.Instance.LogFatal(msg.ToString(), "");
        UIHelper.ShowToast(msg.ToString(), "", 3);
    }

    /// <summary>
    /// SetObserved marks the faulted task's exception as handled, so it is not escalated after it
    /// has been logged and shown.
    /// </summary>
    private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        string msg = ExceptionUtil.Format(e.Exception);
        UIHelper.ShowToast(msg, "", 3);

        LogImpl.Instance.LogFatal(msg, "");
        e.SetObserved();
    }

    /// <summary>
    /// The null-conditional on e lets a null argument object still produce a formatted message,
    /// which is both logged and shown.
    /// </summary>
    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        //处理完后，我们需要将Handled设置为true，目的就是让应用程序继续运行下去，否则这个异常将会导致程序的结束
        e.Handled = true;

        string msg = ExceptionUtil.Format(e?.Exception);
        LogImpl.Instance.LogFatal(msg, "");
        UIHelper.ShowToast(msg, "", 3);
    }

    protected override Window CreateShell()
    {
        return this.Container.Resolve<PriviRel.Views.MainWindow>();
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterDialog<MsgDialogView>();
    }

    protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
    {
        moduleCatalog.AddModule<PriviRel.Modules.UserSystem.UserSystemModule>();
        moduleCatalog.AddModule<MaterialSystemModule>();
        moduleCatalog.AddModule<SceneSystemModule>();
        moduleCatalog.AddModule<PriviRel.Modules.ImportSceneSystem.ImportSceneSystemModule>();
        moduleCatalog.AddModule<UpgradeSystemModule>();
    }

    /// <summary>
    /// Calling the base first keeps Prism's default adapter mappings; the extra mapping lets
    /// StackPanel controls host regions through StackPanelRegionAdapter.
    /// </summary>
    protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
    {
        base.ConfigureRegionAdapterMappings(regionAdapterMappings);
        regionAdapterMappings.RegisterMapping<System.Windows.Controls.StackPanel, Region.StackPanelRegionAdapter>();
    }
}
