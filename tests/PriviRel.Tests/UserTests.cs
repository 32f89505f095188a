/*
 * Tests the shared user view model in VMLocator together with the module's user, login and letter
 * view models, against the local server and files in the app-data folder. Setting User starts a
 * licence check on another thread, so each test records UserFeature before acting and Settle waits
 * until it changes. All tests here use one static UserViewModel, so each resets what it asserts
 * on, such as FeatureTip, before acting. The letter tests record dialog names through
 * DialogRecorder instead of opening windows.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Services.Dialogs;
using PriviRel.Core.Config;
using PriviRel.Core.Constants;
using PriviRel.Core.Event;
using PriviRel.Core.Helper;
using PriviRel.Core.Identity;
using PriviRel.Core.Models;
using PriviRel.Core.ViewModels;
using PriviRel.Modules.UserSystem.ViewModels;
using VZUtils;
using Xunit;
using SharedUserViewModel = PriviRel.Core.ViewModels.UserViewModel;
using ModuleUserViewModel = PriviRel.Modules.UserSystem.ViewModels.UserViewModel;

namespace PriviRel.Tests
{
    public class UserTests
    {
        /// <summary>
        /// Makes sure an aggregator exists before VMLocator.UserViewModel is read, keeping any
        /// aggregator already set.
        /// </summary>
        static SharedUserViewModel Shared
        {
            get
            {
                VMLocator.EventAggregator ??= new EventAggregator();
                return VMLocator.UserViewModel;
            }
        }

        // Waits for the licence check that setting User starts.
        static async Task Settle(UserFeature before)
        {
            // Polls up to 100 times at 100 ms, about 10 s, and stops as soon as UserFeature is no
            // longer the value read before.
            for (int i = 0; i < 100 && Shared.UserFeature == before; i++)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// The server refuses every online check, so the advanced result comes only from a cached
        /// feature whose uid matches and whose expiry is still ahead; an expired one (-1 day) or
        /// another user's falls back to free.
        /// </summary>
        [Theory]
        [InlineData(null, "u-refused", 1, FeatureVersionType.Free, "免费版")]
        [InlineData("u-valid", "u-valid", 1, FeatureVersionType.Advanced, "高级版（2030-01-01到期）")]
        [InlineData("u-expired", "u-expired", -1, FeatureVersionType.Free, "免费版")]
        [InlineData("u-other", "u-mine", 1, FeatureVersionType.Free, "免费版")]
        public async Task RefusedOnlineCheckFallsBackToValidCacheElseFree(string cachedUid, string uid, int days, FeatureVersionType type, string tip)
        {
            if (cachedUid != null)
            {
                // The cache holds a version type 3 entry with times in Unix seconds; expireTime is
                // now plus days.
                FeatureModel.SaveOrUpdate(UserFeatureType.User, new UserFeature
                {
                    uid = cachedUid,
                    versionType = 3,
                    currentTime = DateTime.Now.ToTimeStampSecond(),
                    expireTime = DateTime.Now.AddDays(days).ToTimeStampSecond(),
                    versionExpireTime = "2030-01-01"
                });
            }
            var vm = Shared;
            // Clearing the tip ensures the assertion sees the one set by this check, not one left
            // by an earlier case.
            vm.FeatureTip = null;
            var before = vm.UserFeature;
            vm.User = new UserInfo { uid = uid };
            await Settle(before);
            Assert.Equal(type, vm.FeatureVersionType);
            Assert.Equal(tip, vm.FeatureTip);
        }

        [Fact]
        public async Task SavedSessionIsRestoredAndLogoutEndsIt()
        {
            var vm = Shared;
            Assert.True(new UserInfo { uid = "u-saved", nickname = "n" }.Save());
            var before = vm.UserFeature;
            // Constructing the module view model reads the saved user info and logs the shared
            // view model in.
            var module = new ModuleUserViewModel(null, null, vm.EventAggregator, null);
            await Settle(before);
            Assert.True(vm.IsLogin);
            Assert.Equal("n", vm.User.nickname);

            int published = -1;
            // Logout must publish LogoutEvent with 0; -1 shows it was never received.
            vm.EventAggregator.GetEvent<LogoutEvent>().Subscribe(i => published = i);
            before = vm.UserFeature;
            module.LogoutCommand.Execute();
            await Settle(before);
            Assert.False(vm.IsLogin);
            Assert.Null(vm.User);
            // Logout also removes the saved user info, so the next start is logged out.
            Assert.False(File.Exists(FilePaths.ThreeDUserInfoConfigFilePath));
            Assert.Equal(0, published);

            // A user whose uid is only a space is saved but not restored as a login.
            Assert.True(new UserInfo { uid = " " }.Save());
            new ModuleUserViewModel(null, null, vm.EventAggregator, null);
            Assert.False(vm.IsLogin);
            Assert.Null(vm.User);
        }

        /// <summary>
        /// Records the name of the last dialog asked for and opens nothing.
        /// </summary>
        class DialogRecorder : IDialogService
        {
            public string Shown;
            public void Show(string name) => Shown = name;
            public void ShowDialog(string name, IDialogParameters parameters = null, Action<IDialogResult> callback = null) => Shown = name;
        }

        // The server stand-in's config enables the letter: it opens once the config has loaded, the
        // config is kept for a start without the network, and a letter already seen stays closed.
        [Fact]
        public async Task LetterOpensOnceTheRemoteConfigLoadsUntilSeen()
        {
            var dialogs = new DialogRecorder();
            var module = new ModuleUserViewModel(null, dialogs, null, null);
            // A fresh LetterConfig counts as not seen.
            Assert.True(new LetterConfig().Save());
            module.LoadedCommand.Execute();
            // The remote config loads on another thread, so the test waits up to 10 s for the
            // dialog request.
            await TestEnvironment.Until(() => dialogs.Shown != null);
            Assert.Equal("AdvancedLetterView", dialogs.Shown);
            // The loaded remote config is written to a file so a later start without the network
            // still has it.
            Assert.Contains("\"enable_advanced_letter\": \"true\"", File.ReadAllText(FilePaths.RemoteConfigFilePath));

            dialogs.Shown = null;
            Assert.True(new LetterConfig { DisableAdvancedLetter = true }.Save());
            module.LoadedCommand.Execute();
            // With the letter marked seen, nothing may open within 1.5 s, enough time for the
            // config to load.
            await Task.Delay(1500);
            Assert.Null(dialogs.Shown);
        }

        [Fact]
        public void LetterLoadedIsStoredAsSeen()
        {
            Assert.True(new LetterConfig().Save());
            // Loading the letter view once stores it as seen in LetterConfig.
            new AdvancedLetterViewModel(null, null, null, null).LoadedCommand.Execute();
            Assert.True(LetterConfig.Load().DisableAdvancedLetter);
        }
    }
}
