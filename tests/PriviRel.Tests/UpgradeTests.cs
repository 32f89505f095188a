/*
 * Exercises UpgradeViewModel.Helper against the local server: the version check, the forced and
 * gray flags parsed from JSON, checking a downloaded setup file, and saving and loading the
 * upgrade settings. The current version comes from Version.cfg in the working directory, which
 * Check rewrites before each call. UpdateSetting keeps a loaded copy in a private static field
 * "us"; the settings test clears it through reflection after each write so the next Load reads the
 * file again.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriviRel.Core.Helper;
using PriviRel.Modules.UpgradeSystem.ViewModels;
using Xunit;
using Helper = PriviRel.Modules.UpgradeSystem.ViewModels.UpgradeViewModel.Helper;

namespace PriviRel.Tests
{
    /// <summary>
    /// The upgrade check, the setup file check and the upgrade settings, against the server stand-in (its version 124.6.0.0).
    /// </summary>
    public class UpgradeTests
    {
        private static Task<SoftUpdateResult> Check(string current)
        {
            File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "Version.cfg"), current);
            // The result depends only on the version just written, so each call sees its own
            // version.
            return Helper.CheckAppVersionAsync();
        }

        // 124.6 counts as 24.6: newer than 12.7, not than 24.6; 124.6.0.0 gets nothing newer from the server
        [Theory]
        [InlineData("12.7.0.0", true)]
        [InlineData("24.6.0.0", false)]
        [InlineData("124.6.0.0", false)]
        public async Task CheckFindsOnlyANewerVersion(string current, bool newer)
        {
            // A newer server version returns its detail; otherwise the check throws
            // SoftNewestException instead of returning.
            if (newer)
            {
                var detail = (await Check(current)).detail;
                Assert.Equal("124.6.0.0", detail.version);
                Assert.EndsWith("/PriviRelSetup.exe", detail.renewAddress);
            }
            else
            {
                await Assert.ThrowsAsync<SoftNewestException>(() => Check(current));
            }
        }

        // isForce 1 is a forced update, stable 2 a gray release; a forced one is never gray
        [Theory]
        [InlineData("{isForce:0,stable:2}", false, true)]
        [InlineData("{isForce:1,stable:2}", true, false)]
        public void ForcedAndGrayUpdatesAreToldApart(string detail, bool forced, bool gray)
        {
            // Newtonsoft.Json accepts the unquoted property names in this JSON.
            var result = JsonConvert.DeserializeObject<SoftUpdateResult>("{upgradeStatus:1,detail:" + detail + "}");
            Assert.Equal((forced, gray), (result.IsConstraint(), result.IsGrayUpdate()));
        }

        [Fact]
        public async Task SetupFileMustBeWholeAndMatchTheMd5()
        {
            // An old version makes the server offer the setup, which supplies renewAddress for the
            // download.
            var result = await Check("12.7.0.0");
            var setting = new UpdateSetting { SetupPath = Path.Combine(TestEnvironment.Root, "setup.exe") };
            using (var client = new HttpClient())
            {
                File.WriteAllBytes(setting.SetupPath, await client.GetByteArrayAsync(result.detail.renewAddress));
            }
            // A .resumetask file beside the setup marks it as unfinished, so the check fails even
            // though the bytes are complete.
            File.WriteAllText(setting.SetupPath + ".resumetask", "{}");
            Assert.False(Helper.CheckLocalSetupFile(result, setting));
            File.Delete(setting.SetupPath + ".resumetask");
            Assert.True(Helper.CheckLocalSetupFile(result, setting));

            File.AppendAllText(setting.SetupPath, "x");
            // One extra byte changes the MD5, so the check fails and also deletes the setup file.
            Assert.False(Helper.CheckLocalSetupFile(result, setting));
            Assert.False(File.Exists(setting.SetupPath));
        }

        [Fact]
        public void SettingsSurviveSaveAndLoad()
        {
            // Load keeps what it read: drop that copy to read the file again
            var cache = typeof(UpdateSetting).GetField("us", BindingFlags.NonPublic | BindingFlags.Static);
            Helper.UpdateAutoCheck(false);
            Helper.UpdateOnlyCheckStablek(false);
            Helper.UpdateShowTime();
            var shown = UpdateSetting.Load().ShowTime;
            // Dropping the cache makes the comparison below read the three values back from the
            // saved file.
            cache.SetValue(null, null);
            Assert.Equal((false, false, shown), (Helper.IsAutoCheck(), Helper.IsStableCheck(), UpdateSetting.Load().ShowTime));
            // The show time was just set to now, so the update prompt counts as recently shown.
            Assert.True(Helper.DisableShowUpdate());

            // A show time 25 hours old lets the prompt show again; the flags not set in this
            // object come back true, the defaults.
            new UpdateSetting { ShowTime = DateTime.Now.AddHours(-25) }.Save();
            cache.SetValue(null, null);
            Assert.False(Helper.DisableShowUpdate());
            Assert.True(Helper.IsAutoCheck() && Helper.IsStableCheck());

            // a settings file that holds only null reads as the defaults
            File.WriteAllText(Path.Combine(PriviRel.Core.Constants.FilePaths.ThreeDAppDataFoldPath, "UpdateSetting.config"), "null");
            // Cleared again so Load reads the file holding null.
            cache.SetValue(null, null);
            Assert.True(Helper.IsAutoCheck() && Helper.IsStableCheck());
        }
    }
}
