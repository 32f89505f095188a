using PriviRel.Core.Constants;
using PriviRel.Core.Helper;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriviRel.Tests
{
    /// <summary>
    /// FilePaths reads the working directory and ApplicationData once: both point into a fresh
    /// temporary folder before any test touches the program's code.
    /// </summary>
    public static class TestEnvironment
    {
        public static string Root { get; private set; }

        /// <summary>The server stand-in that tests/run starts.</summary>
        public const string ServerUrl = "http://127.0.0.1:5199/";

        /// <summary>Waits up to 10 s for work the program finishes on another thread.</summary>
        public static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 200; i++)
            {
                try { if (done()) return; } catch { }
                await Task.Delay(50);
            }
            Assert.Fail("timed out");
        }

        [ModuleInitializer]
        public static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "privirel-tests-" + Guid.NewGuid().ToString("N"));
            string home = Path.Combine(Root, "home");
            string work = Path.Combine(Root, "work");
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Directory.CreateDirectory(work);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            Environment.CurrentDirectory = work;
            foreach (var dir in new[] { "3DExe/Project/PriviRel/Content/Paks", "3DExe/Project/PriviRel/Content/ImportPaks", "3DExe/Image/ImportImg" })
            {
                Directory.CreateDirectory(Path.Combine(work, dir));
            }
            // as the program has them once started: App.OnStartup makes the app-data folder, and
            // MainWindowViewModel sets the version that every request sends
            Directory.CreateDirectory(FilePaths.ThreeDAppDataFoldPath);
            HttpUtils.Version = new Version(24, 5, 1, 0);
        }
    }
}
