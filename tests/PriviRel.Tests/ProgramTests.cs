/*
 * Checks start-up and background services of the program: the version read from Version.cfg and
 * where it is passed on, log lines landing in the file for their level, removal of old log files
 * and upload of crash folders. Log and staging files may still be held open by the running logger
 * or sensors code, so they are read with shared access. Tests that change shared state,
 * Version.cfg, MaterialVersion and the default web proxy, restore it in finally blocks.
 */
using Prism.Events;
using PriviRel.Core;
using PriviRel.Core.API;
using PriviRel.Core.Constants;
using PriviRel.Core.Helper;
using PriviRel.Core.ViewModels;
using PriviRel.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace PriviRel.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Allowing ReadWrite and Delete sharing lets a file that a logger or the sensors code
        /// still holds open be read without an IOException.
        /// </summary>
        static string ReadShared(string path)
        {
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            return reader.ReadToEnd();
        }

        [Theory]
        [InlineData("2.3.4.5")]
        [InlineData("not a version")]
        [InlineData(null)]
        public void VersionComesFromVersionCfgAndStartIsSentToTheSdk(string text)
        {
            string cfg = Path.Combine(AppContext.BaseDirectory, "Version.cfg");
            var material = NortaRixAPIHelper.MaterialVersion;
            // Null is the case with no Version.cfg at all.
            if (text != null)
            {
                File.WriteAllText(cfg, text);
            }
            try
            {
                var vm = new MainWindowViewModel(VMLocator.EventAggregator ?? new EventAggregator());
                Version.TryParse(text, out var parsed);
                // An unparsable file falls back just as a missing one does, to the version of the
                // program's assembly.
                var expected = parsed ?? typeof(MainWindowViewModel).Assembly.GetName().Version;
                // The view model shows the raw text, or null when there is no file.
                Assert.Equal(text, vm.Version);
                Assert.Equal(expected, Root.Instance.Version);
                Assert.Equal(expected, HttpUtils.Version);
                // MaterialVersion takes only a parsed version, otherwise it keeps its earlier
                // value.
                Assert.Equal(parsed ?? material, NortaRixAPIHelper.MaterialVersion);
                string staged = ReadShared(Path.Combine(FilePaths.ThreeDAppDataFoldPath, "StagingFile"));
                // The staging file in app data always begins with StartSensors, whatever the
                // version.
                Assert.StartsWith("StartSensors", staged);
                // The version number line and the start event appear only when a Version.cfg
                // exists; Regex.Escape keeps the dots in the version literal.
                Assert.Equal(text != null, Regex.IsMatch(staged, $@"privirel_version_number {Regex.Escape(text ?? "")} [\s\S]*TrackSensorsEvent \d+ privirel_start_program "));
            }
            finally
            {
                // Removing the file and restoring MaterialVersion stops one case from leaking into
                // the next; File.Delete does not throw on a missing file.
                File.Delete(cfg);
                NortaRixAPIHelper.MaterialVersion = material;
            }
        }

        [Fact]
        public void LogImplWritesEachLevelIntoItsConfiguredFile()
        {
            LogImpl.Instance.LogInfo("info-line");
            // LogFatal is expected in the error file and nowhere else.
            LogImpl.Instance.LogFatal("error-line");
            // Trace output is expected in the debug file.
            Trace.WriteLine("debug-line");
            // Gathers every file for a level, e.g. x_info_y.txt, from any subfolder of app data,
            // since the log files are found by pattern.
            string Read(string kind) => string.Concat(Directory.GetFiles(FilePaths.ThreeDAppDataFoldPath, $"*_{kind}_*.txt", SearchOption.AllDirectories).Select(ReadShared));
            Assert.Contains("info-line", Read("info"));
            Assert.DoesNotContain("error-line", Read("info"));
            Assert.Contains("error-line", Read("error"));
            Assert.DoesNotContain("info-line", Read("error"));
            Assert.Contains("debug-line", Read("debug"));
            Assert.DoesNotContain("info-line", Read("debug"));
        }

        [Fact]
        public void AppenderRemovesOnlyTxtLogsOlderThanOutDateDays()
        {
            string dir = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "oldlogs")).FullName;
            // Ages of 8, 6 and 8 days around an OutDateDays of 7: only files older than seven days
            // should go.
            foreach (var (name, days) in new[] { ("old.txt", 8), ("recent.txt", 6), ("old.log", 8) })
            {
                File.WriteAllText(Path.Combine(dir, name), "");
                File.SetLastWriteTime(Path.Combine(dir, name), DateTime.Now.AddDays(-days));
            }
            var appender = new NortaRixRollingFileAppender { File = Path.Combine(dir, "current.txt"), OutDateDays = 7 };
            // The old files are removed by ActivateOptions, and Close then lets go of current.txt
            // before the folder is listed.
            appender.ActivateOptions();
            appender.Close();
            // old.txt is gone, recent.txt is too young, and old.log stays despite its age because
            // only .txt files are removed; current.txt is the appender's own file.
            Assert.Equal(new[] { "current.txt", "old.log", "recent.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
        }

        // A crash folder with a runtime-xml goes to the report service (the server stand-in, reached
        // as the proxy) and is removed once it answers isok; a folder without one stays.
        [Fact]
        public void CrashFoldersWithRuntimeXmlAreUploadedAndRemoved()
        {
            var crashes = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PriviRel", "Saved", "Crashes");
            var sent = Directory.CreateDirectory(Path.Combine(crashes, "sent")).FullName;
            var kept = Directory.CreateDirectory(Path.Combine(crashes, "kept")).FullName;
            // The runtime-xml carries a command line with the uid and project version.
            File.WriteAllText(Path.Combine(sent, "CrashContext.runtime-xml"), "<Context><CommandLine>-uid=42 -ProjectVersion=24.9.2.0</CommandLine></Context>");
            File.WriteAllText(Path.Combine(kept, "crash.log"), "no runtime-xml");
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(TestEnvironment.ServerUrl);
            try
            {
                BugReporter.Report();
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
            // The folder with a runtime-xml is removed after its upload; the one without stays.
            Assert.False(Directory.Exists(sent));
            Assert.True(Directory.Exists(kept));
        }
    }
}
