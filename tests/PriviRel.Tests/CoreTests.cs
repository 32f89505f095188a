/*
 * Tests the core library's imported-scene records, encrypted user info, feature expiry checks and
 * server-result parsing, working against the real import folders, import config and user-info
 * file. All tests share these folders and the config, so each one uses fresh GUID-based names and
 * only looks at its own entries. Assertions mostly read the results back from disk through
 * ImportConfig.Read or the files themselves, not from the objects in memory.
 */
using PriviRel.Core.API;
using PriviRel.Core.Constants;
using PriviRel.Core.Identity;
using PriviRel.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PriviRel.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// A "t" followed by 32 hex digits, so names never clash between tests or runs that share
        /// one import config.
        /// </summary>
        static string NewName() => "t" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Builds the image and pak paths from the pak name in the same layout the import list
        /// uses, and stores the scene before returning it. Scenes on the same pak are told apart by
        /// savPath.
        /// </summary>
        static Scene Add(string pak, string savPath = "")
        {
            var s = new Scene { Id = NewName(), LevelName = pak, SavPath = savPath, Image = "/Image/ImportImg/" + pak + ".png", PakPath = "/Project/PriviRel/Content/ImportPaks/" + pak + ".pak" };
            s.UpdateOrAdd();
            return s;
        }

        [Fact]
        public void ImportedPakIsListedOnceWithItsImage()
        {
            string bare = NewName(), withPng = NewName();
            File.WriteAllText(Path.Combine(FilePaths.ThreeDImportPaksFoldPath, bare + ".pak"), "");
            File.WriteAllText(Path.Combine(FilePaths.ThreeDImportPaksFoldPath, withPng + ".pak"), "");
            File.WriteAllText(Path.Combine(FilePaths.ThreeDImportImgFoldPath, withPng + ".png"), "");
            // The first call lists the new paks once, so Assert.Single below fails if a repeat
            // call adds a second entry for a pak already listed.
            Scene.GetImportList();
            var list = Scene.GetImportList();
            // A pak with no png of the same name in the image folder gets the shared __default.png
            // image.
            Assert.Equal("/Image/ImportImg/__default.png", Assert.Single(list, s => s.LevelName == bare).Image);
            Assert.Equal($"/Image/ImportImg/{withPng}.png", Assert.Single(list, s => s.LevelName == withPng).Image);
        }

        [Fact]
        public void DeleteRemovesFilesWithTheLastEntryOfAPak()
        {
            var pak = NewName();
            var a = Add(pak);
            // Two entries share one pak, which is what lets the test see when the files go.
            var b = Add(pak, "copy");
            var files = new[] { a.PakFullPath, a.PakFullPath + ".info", a.ImagePath };
            foreach (var f in files) File.WriteAllText(f, "");

            Assert.True(a.Delete());
            Assert.DoesNotContain(ImportConfig.Read().ThreeDImportSceneList, s => s.Id == a.Id);
            // Deleting an entry while another still uses the pak removes only the config entry and
            // leaves the pak, its .info and its image.
            Assert.All(files, f => Assert.True(File.Exists(f)));
            // The entry is already gone, so a second Delete reports false.
            Assert.False(a.Delete());

            Assert.True(b.Delete());
            // Deleting the last entry of the pak removes all three files.
            Assert.All(files, f => Assert.False(File.Exists(f)));
        }

        [Fact]
        public void UpdateOrAddReplacesInPlaceOrAppends()
        {
            var a = Add(NewName());
            Add(NewName());
            // The position is recorded before the update, to check below that UpdateOrAdd keeps
            // it.
            int index = ImportConfig.Read().ThreeDImportSceneList.FindIndex(s => s.Id == a.Id);
            a.AnotherName = "renamed";
            a.UpdateOrAdd();
            var list = ImportConfig.Read().ThreeDImportSceneList;
            Assert.Equal("renamed", list[index].AnotherName);
            Assert.Single(list, s => s.Id == a.Id);

            var c = Add(NewName());
            // An id not yet in the list is appended at its end.
            Assert.Equal(c.Id, ImportConfig.Read().ThreeDImportSceneList.Last().Id);
        }

        [Fact]
        public void UserInfoIsSavedEncryptedAndDamageGivesEmpty()
        {
            Assert.True(new UserInfo { uid = "u-42", nickname = "Ann", Id = 7, sex = 2, IsNortaRixBind = true }.Save());
            var bytes = File.ReadAllBytes(FilePaths.ThreeDUserInfoConfigFilePath);
            var text = System.Text.Encoding.UTF8.GetString(bytes);
            // Neither the uid value nor the field name occurs in the saved bytes, so the file is
            // neither plain text nor plain JSON.
            Assert.DoesNotContain("u-42", text);
            Assert.DoesNotContain("nickname", text);

            var u = UserInfo.Load();
            Assert.Equal(("u-42", "Ann", 7L, 2, true), (u.uid, u.nickname, u.Id, u.sex, u.IsNortaRixBind));

            // Cutting the last three bytes damages the file; Load must then give an empty
            // UserInfo, not null and not an exception.
            File.WriteAllBytes(FilePaths.ThreeDUserInfoConfigFilePath, bytes[..^3]);
            u = UserInfo.Load();
            Assert.NotNull(u);
            Assert.Null(u.uid);
        }

        [Fact]
        public void UserFeatureValidChecksIdAndExpiry()
        {
            // Sets the expiry that many days from now in Unix seconds, e.g. -1 gives yesterday.
            UserFeature Feature(int days) => new UserFeature { uid = "u1", expireTime = DateTimeOffset.Now.AddDays(days).ToUnixTimeSeconds() };
            Assert.True(Feature(1).Valid("u1", false));
            Assert.False(Feature(1).Valid("u2", false));
            Assert.False(Feature(-1).Valid("u1", false));
            // With no expireTime set the feature counts as expired.
            Assert.False(new UserFeature { uid = "u1" }.Valid("u1", false));
            // With the second argument true, an expired feature throws instead of returning false.
            Assert.Equal("ID已过期", Assert.Throws<Exception>(() => Feature(-1).Valid("u1", true)).Message);
        }

        [Fact]
        public void JavaResultAndVersionCode()
        {
            // Code "0" counts as success, so data comes back as Result.
            var ok = NortaRixAPIHelper.DeserializeJavaResult<string>("{\"code\":\"0\",\"data\":\"x\"}", out string code);
            Assert.Equal(("0", "x"), (code, ok.Result));
            var refused = NortaRixAPIHelper.DeserializeJavaResult<string>("{\"code\":\"7\",\"msg\":\"no\",\"data\":\"x\"}", out code);
            // Any other code still comes out through the out parameter, but Result stays null.
            Assert.Equal(("7", null), (code, refused.Result));

            NortaRixAPIHelper.MaterialVersion = null;
            var p = new Dictionary<string, string>();
            NortaRixAPIHelper.AddVersionCode(p);
            // With no MaterialVersion nothing is added.
            Assert.Empty(p);
            NortaRixAPIHelper.MaterialVersion = new Version(24, 3, 15, 10);
            NortaRixAPIHelper.AddVersionCode(p);
            Assert.Equal("2024-03-15", p["versionCode"]);
            p["versionCode"] = "given";
            NortaRixAPIHelper.AddVersionCode(p);
            // A versionCode already present is left as it is.
            Assert.Equal("given", p["versionCode"]);
        }
    }
}
