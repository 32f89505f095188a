using System;
using System.IO;
using System.Runtime.CompilerServices;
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
        }
    }
}
