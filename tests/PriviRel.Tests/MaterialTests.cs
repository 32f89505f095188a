using Newtonsoft.Json;
using Prism.Events;
using PriviRel.Core.API;
using PriviRel.Core.Constants;
using PriviRel.Core.Downloader;
using PriviRel.Core.Event;
using PriviRel.Core.Helper;
using PriviRel.Core.Models;
using PriviRel.Core.ViewModels;
using PriviRel.Modules.MaterialSystem.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PriviRel.Tests
{
    /// <summary>
    /// The material library through MaterialViewModel, against the server stand-in.
    /// </summary>
    public class MaterialTests : IDisposable
    {
        /// <summary>
        /// Passed to every view model built here, so SceneAddEvent reaches the list below.
        /// </summary>
        readonly EventAggregator events = new EventAggregator();
        /// <summary>
        /// Each scene published through SceneAddEvent, in order; the import tests expect exactly
        /// one, the failed download none.
        /// </summary>
        readonly List<Scene> added = new List<Scene>();

        public MaterialTests()
        {
            // Fills the locator only when it is empty, so an aggregator set earlier stays in
            // place; the view models here get events directly.
            VMLocator.EventAggregator ??= events;
            // downloads start only for a signed-in user
            VMLocator.UserViewModel.IsLogin = true;
            events.GetEvent<SceneAddEvent>().Subscribe(added.Add);
        }

        public void Dispose() => VMLocator.UserViewModel.IsLogin = false;

        /// <summary>
        /// Fetches a fresh copy from the server each time; Single throws unless the id appears
        /// exactly once in the listing.
        /// </summary>
        static async Task<Material> Fetch(string id) => (await NortaRixAPIHelper.GetMaterialItemListAsync("1", 0)).List.Single(m => m.Id == id);

        // the view model follows only the materials on its page
        async Task<(MaterialViewModel, Material)> Show(string id)
        {
            var vm = new MaterialViewModel(null, null, events, null);
            var m = await Fetch(id);
            vm.Materials.Add(m);
            return (vm, m);
        }

        [Fact]
        public async Task DownloadUnpacksAndImports()
        {
            // Material 1005 is a complete archive on the server.
            var (vm, m) = await Show("1005");
            vm.StartDownloadCommand.Execute(m);
            // the user turns to another page while it downloads
            vm.Materials.Clear();
            // The test waits for the final import state, not just for the bytes to arrive.
            await TestEnvironment.Until(() => m.DownLoadState == FileDownloadStatus.DownloadComplated);

            var pak = Path.Combine(FilePaths.ThreeDImportPaksFoldPath, m.PakName);
            // The server's pak for 1005 starts with this text, so the file was really unpacked
            // from the archive.
            Assert.StartsWith("pak 1005", File.ReadAllText(pak));
            Assert.True(File.Exists(Path.Combine(FilePaths.ThreeDImportImgFoldPath, m.PngName)));
            // The .info file beside the pak holds a Scene in JSON; its UUId must match both the
            // config entry and the published scene.
            var info = JsonConvert.DeserializeObject<Scene>(File.ReadAllText(pak + ".info"));
            var scene = Assert.Single(ImportConfig.Read().ThreeDImportSceneList, s => s.Id == m.Id);
            // The imported scene takes the material title as AnotherName and points to the
            // unpacked png.
            Assert.Equal((m.Title, "/Image/ImportImg/" + m.PngName, info.UUId), (scene.AnotherName, scene.Image, scene.UUId));
            Assert.Equal(scene.UUId, Assert.Single(added).UUId);
            // The downloaded archive and the extraction folder are both removed once the import is
            // done.
            Assert.False(File.Exists(m.ZIPath) || Directory.Exists(m.GetDecompressionPath()));
            // A fresh copy from the server now works out its state as Imported.
            Assert.Equal(FileDownloadStatus.Imported, (await Fetch("1005")).UpdateStatus());
        }

        [Fact]
        public async Task PausedDownloadGoesOnFromTheBytesOnDisk()
        {
            var (vm, m) = await Show("1006");
            List<long> resumed = null;
            // Before the resume this handler pauses at the first progress at or past half the
            // file; after it, it only records each progress value.
            m.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Material.DownloadCompleted)) return;
                if (resumed != null) resumed.Add(m.DownloadCompleted);
                else if (m.DownloadCompleted >= m.FileSize / 2) vm.PauseDownloadCommand.Execute(m);
            };
            vm.StartDownloadCommand.Execute(m);
            await TestEnvironment.Until(() => !m.IsDownloading());
            // Waits a further 500 ms before the file length is read.
            await Task.Delay(500);
            long onDisk = new FileInfo(m.ZIPath).Length;
            // The pause landed in the middle: at least half of the file is on disk, but not all of
            // it.
            Assert.InRange(onDisk, m.FileSize / 2, m.FileSize - 1);

            // a later run shows the partial download with its saved percent
            var later = await Fetch("1006");
            Assert.Equal(FileDownloadStatus.Downloading, later.UpdateStatus());
            // Percent is truncated, e.g. 600 bytes of 1000 gives 60 and DownloadCompleted 600.
            Assert.Equal(((int)(onDisk / (double)m.FileSize * 100), onDisk), (later.ProgressValue, later.DownloadCompleted));

            resumed = new List<long>();
            vm.StartDownloadCommand.Execute(m);
            await TestEnvironment.Until(() => m.DownLoadState == FileDownloadStatus.DownloadComplated);
            // Every progress value after the resume is above the bytes on disk, so the download
            // went on from there instead of starting at zero.
            Assert.True(resumed.Min() > onDisk);
            Assert.StartsWith("pak 1006", File.ReadAllText(Path.Combine(FilePaths.ThreeDImportPaksFoldPath, m.PakName)));
        }

        [Fact]
        public async Task DownloadOfNoArchiveEndsInError()
        {
            var vm = new MaterialViewModel(null, null, events, null);
            // Resource points to a png, not an archive, so the download succeeds but unpacking
            // cannot.
            var m = new Material { Id = "t-bad", Title = "bad", FileName = "bad.zip", Resource = TestEnvironment.ServerUrl + "files/img/bad.png" };
            vm.Materials.Add(m);
            vm.StartDownloadCommand.Execute(m);
            await TestEnvironment.Until(() => m.DownLoadState == FileDownloadStatus.Error);
            // A failed download leaves no pak, no config entry and no published scene.
            Assert.False(File.Exists(Path.Combine(FilePaths.ThreeDImportPaksFoldPath, "bad.pak")));
            Assert.DoesNotContain(ImportConfig.Read().ThreeDImportSceneList, s => s.Id == m.Id);
            Assert.Empty(added);
        }

        [Fact]
        public async Task ViewModelShowsAlbumsAndPages()
        {
            // Pages 1 and 2 are fetched directly so their ids can be compared with what the view
            // model shows.
            var pages = new[] { await NortaRixAPIHelper.GetMaterialListAsync(1, "SORT"), await NortaRixAPIHelper.GetMaterialListAsync(2, "SORT") };
            var albums = await NortaRixAPIHelper.GetMaterialAlbumListAsync();
            // Plants the id of a material that is not free on page 1; the check below only passes
            // if the view model rebuilds the list from what the server says.
            Scene.FreeTrialIDList.Add(pages[0].List.First(m => m.FreeTrial != 1).Id);
            var vm = new MaterialViewModel(null, null, events, null);
            // the view selects the first sort field
            vm.SelectedSortField = vm.MaterialSortFields[0];
            vm.OnNavigatedTo(null);
            await TestEnvironment.Until(() => vm.PageNums.Count == 2);
            // The album list starts with a "-1" entry, followed by the server's albums in their
            // order.
            Assert.Equal(new[] { "-1" }.Concat(albums.List.Select(a => a.Id)), vm.Albums.Select(a => a.Id));
            Assert.Equal(pages[0].List.Select(m => m.Id), vm.Materials.Select(m => m.Id));

            vm.NextPageCommand.Execute();
            await TestEnvironment.Until(() => vm.Materials.Select(m => m.Id).SequenceEqual(pages[1].List.Select(m => m.Id)));
            var all = pages[0].List.Concat(pages[1].List).ToList();
            Assert.Contains(all, m => m.FreeTrial == 1);
            // After both pages each shown id is in FreeTrialIDList exactly when its FreeTrial is
            // 1, so the planted id must have been dropped.
            Assert.All(all, m => Assert.Equal(m.FreeTrial == 1, Scene.FreeTrialIDList.Contains(m.Id)));

            // an album picked on page 2 opens at its own page 1
            var own = await NortaRixAPIHelper.GetMaterialItemListAsync(vm.Albums[1].Id, 0, 1, 20, 2);
            vm.SelectedAlbum = vm.Albums[1];
            // Selecting an album while on page 2 resets the page number to 1 and shows that
            // album's own first page.
            await TestEnvironment.Until(() => vm.PageNum.Num == 1 && vm.Materials.Select(m => m.Id).SequenceEqual(own.List.Select(m => m.Id)));
        }
    }
}
