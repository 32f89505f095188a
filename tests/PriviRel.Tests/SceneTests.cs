/*
 * Builds a SceneViewModel over 41 one-line pak files and drives its paging commands, delete
 * command, add event and edit dialog, then the launch-argument builder. xUnit creates the class
 * again for each test, so the constructor resets the import config and pak folder every time and
 * each test starts from the same 41 scenes. AssertPage ties what is shown to the full list: Scenes
 * must equal the matching 20-item slice of LocalScenes. The tests share folders and static state
 * such as VMLocator and ProcessHepler.Current.
 */
using System;
using System.IO;
using System.Linq;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Constants;
using PriviRel.Core.Event;
using PriviRel.Core.Helper;
using PriviRel.Core.Models;
using PriviRel.Core.ViewModels;
using PriviRel.Modules.SceneSystem.ViewModels;
using Xunit;

namespace PriviRel.Tests
{
    /// <summary>
    /// The scene gallery through SceneViewModel and EditSceneViewModel, on paks in the import folder.
    /// </summary>
    public class SceneTests
    {
        readonly EventAggregator events = new EventAggregator();
        readonly SceneViewModel vm;

        public SceneTests()
        {
            // Removing the saved scene list keeps scenes deleted or renamed by an earlier test
            // from carrying over.
            File.Delete(FilePaths.ThreeDInportConfigFilePath);
            foreach (var f in Directory.GetFiles(FilePaths.ThreeDImportPaksFoldPath))
            {
                File.Delete(f);
            }
            // 41 is two full pages of 20 plus one, so page 3 holds a single scene; the names run
            // s00 to s40.
            for (int i = 0; i < 41; i++)
            {
                File.WriteAllText(Path.Combine(FilePaths.ThreeDImportPaksFoldPath, $"s{i:00}.pak"), "pak");
            }
            // Every service but the event aggregator is null; the add test publishes its
            // SceneAddEvent on that aggregator.
            vm = new SceneViewModel(null, null, events, null);
            vm.OnNavigatedTo(new NavigationContext());
        }

        /// <summary>
        /// Pages are 1-based: for page 3, Skip(40).Take(20) leaves one scene, which must match
        /// count 1.
        /// </summary>
        void AssertPage(int num, int count)
        {
            Assert.Equal(num, vm.PageNum.Num);
            Assert.Equal(vm.LocalScenes.Skip((num - 1) * 20).Take(20), vm.Scenes);
            Assert.Equal(count, vm.Scenes.Count);
        }

        [Fact]
        public void PagesOfTwentyAndPagerStopsAtTheEnds()
        {
            Assert.Equal(41, vm.Total);
            // 41 scenes at 20 a page round up to three page buttons.
            Assert.Equal(new[] { 1, 2, 3 }, vm.PageNums.Select(p => p.Num));
            AssertPage(1, 20);
            vm.NextPageCommand.Execute();
            AssertPage(2, 20);
            vm.NextPageCommand.Execute();
            // The second Next from page 2 finds no page 4 and leaves the pager on page 3.
            vm.NextPageCommand.Execute();
            AssertPage(3, 1);
            vm.PrePageCommand.Execute();
            vm.PrePageCommand.Execute();
            // Two Prev calls reach page 1, and the third leaves it there.
            vm.PrePageCommand.Execute();
            AssertPage(1, 20);
            // coming back to the gallery starts again at page 1
            vm.NextPageCommand.Execute();
            // The Next call first moves to page 2, so this assertion shows the reset to page 1 on
            // navigation.
            vm.OnNavigatedTo(new NavigationContext());
            AssertPage(1, 20);
        }

        [Fact]
        public void DeleteAndAddChangeTheList()
        {
            // the paks have no png of their own and share the default image
            var shared = Path.Combine(FilePaths.ThreeDImportImgFoldPath, "__default.png");
            // The default image must exist for the check below that deleting one scene leaves an
            // image other scenes use.
            File.WriteAllText(shared, "png");
            var gone = vm.Scenes[0];
            // One delete has to reach the visible page, the total, the saved scene list and the
            // pak file on disk.
            vm.DeleteSceneCommand.Execute(gone);
            Assert.DoesNotContain(gone, vm.Scenes);
            Assert.Equal(40, vm.Total);
            Assert.DoesNotContain(ImportConfig.Read().ThreeDImportSceneList, s => s.Id == gone.Id);
            Assert.False(File.Exists(gone.PakFullPath));
            Assert.True(File.Exists(shared));

            File.WriteAllText(Path.Combine(FilePaths.ThreeDImportPaksFoldPath, "new.pak"), "pak");
            var added = Scene.CreateFromPakFile(Path.Combine(FilePaths.ThreeDImportPaksFoldPath, "new.pak"));
            added.UpdateOrAdd();
            // The scene is saved first and then announced; the view model learns of it only
            // through its SceneAddEvent subscription, and the total goes back to 41.
            events.GetEvent<SceneAddEvent>().Publish(added);
            Assert.Equal(41, vm.Total);
            Assert.Contains(vm.LocalScenes, s => s.Id == added.Id);
        }

        /// <summary>
        /// Opens the dialog as the gallery would, with the scene and its current name and image as
        /// the starting values.
        /// </summary>
        static EditSceneViewModel Edit(Scene scene)
        {
            var edit = new EditSceneViewModel(null, null, null, null);
            var ps = new DialogParameters();
            ps.Add("Scene", scene);
            ps.Add("SceneName", scene.AnotherName);
            ps.Add("ViewImage", scene.ImagePath);
            edit.OnDialogOpened(ps);
            return edit;
        }

        [Fact]
        public void EditSavesNameAndImageOnlyWhenChanged()
        {
            var scene = vm.Scenes[1];
            var png = Path.Combine(TestEnvironment.Root, "chosen.png");
            File.WriteAllText(png, "png");
            var edit = Edit(scene);
            edit.SceneName = "renamed";
            // The image lies outside the import folder; saving copies it in under a new name and
            // keeps its content.
            edit.ViewImage = png;
            edit.SaveCommand.Execute();

            var saved = ImportConfig.Read().ThreeDImportSceneList.Single(s => s.Id == scene.Id);
            Assert.Equal("renamed", saved.AnotherName);
            Assert.StartsWith("/Image/ImportImg/", saved.Image);
            Assert.NotEqual("/Image/ImportImg/chosen.png", saved.Image);
            Assert.Equal("png", File.ReadAllText(saved.ImagePath));

            File.Delete(FilePaths.ThreeDInportConfigFilePath);
            // With the config deleted, saving a dialog whose name and image equal the opened
            // values must write no file at all.
            Edit(saved).SaveCommand.Execute();
            Assert.False(File.Exists(FilePaths.ThreeDInportConfigFilePath));
        }

        [Fact]
        public void ArgsCarryTheSceneAndAspect()
        {
            // VMLocator is static and other test classes may already have set its aggregator, so
            // one is set only if none exists.
            VMLocator.EventAggregator ??= events;
            VMLocator.UserViewModel.IsLogin = false;
            var scene = new Scene { Project = "/Project/PriviRel.exe", SavPath = "my sav", AnotherName = "name 1", LevelName = "level1" };
            // ArgsHelper.Create reads the scene from ProcessHepler.Current, which is cleared right
            // after so no later test sees it; the 2 and 3 come out as -currentID and -display, and
            // values with spaces are quoted.
            ProcessHepler.Current = new ProcessHepler(scene, 2, false, 3, events);
            var args = ArgsHelper.Create(2, IntPtr.Zero, false, 3).ToFormatString();
            ProcessHepler.Current = null;
            Assert.Contains("-display=3 -savPath=\"my sav\" -anotherName=\"name 1\" -levelName=\"level1\" ", args);
            Assert.Contains("-currentID=2 ", args);
        }
    }
}
