/*
 * Calls NortaRixAPIHelper's static methods against the local server and checks paging, sort order,
 * album contents, counters, the licence answer, the served config, and behaviour with nothing
 * listening. The assertions assume the server holds 22 materials split over albums "1" and "2",
 * and material 1013 in album "2". The last test points the app setting at a closed port and
 * restores it in a finally block, so a failing assertion there cannot redirect later tests.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using PriviRel.Core.API;
using PriviRel.Core.Models;
using Xunit;

namespace PriviRel.Tests
{
    /// <summary>
    /// Core's calls to the online services, against the server stand-in that tests/run starts.
    /// </summary>
    public class ServerApiTests
    {
        [Fact]
        public async Task MaterialListPagesInTheOrderAsked()
        {
            var first = await NortaRixAPIHelper.GetMaterialListAsync(1, "SORT");
            var second = await NortaRixAPIHelper.GetMaterialListAsync(2, "SORT");
            // With 20 rows a page, 22 rows give page 1 twenty items and page 2 the last two.
            Assert.Equal((1, 2, 22, 20), (first.PageNo, first.TotalPage, first.TotalRows, first.List.Count));
            Assert.Equal((2, 2), (second.PageNo, second.List.Count));
            var sorts = first.List.Concat(second.List).Select(m => m.Sort).ToList();
            // Descending and all 22 distinct across both pages shows no item repeats or is skipped
            // at the page boundary.
            Assert.Equal(sorts.OrderByDescending(s => s), sorts);
            Assert.Equal(22, sorts.Distinct().Count());

            // the data's ids follow the upload time
            var ids = (await NortaRixAPIHelper.GetMaterialListAsync(1, "CREATETIME")).List.Select(m => m.Id).ToList();
            Assert.Equal(ids.OrderByDescending(i => i), ids);
            // Ordering by creation time must give a different sequence from ordering by SORT,
            // which shows the order key reaches the server.
            Assert.NotEqual(first.List.Select(m => m.Id), ids);
        }

        [Fact]
        public async Task AlbumsListTheirOwnMaterials()
        {
            var albums = (await NortaRixAPIHelper.GetMaterialAlbumListAsync()).List;
            Assert.Equal(new[] { "1", "2" }, albums.Select(a => a.Id));
            var ids = new List<string>();
            foreach (var album in albums)
            {
                var items = (await NortaRixAPIHelper.GetMaterialItemListAsync(album.Id, 0, 1, 20, 2)).List;
                // Each album returns exactly as many items as its LibraryCount says, each list
                // ordered by Sort descending.
                Assert.Equal(album.LibraryCount, items.Count);
                Assert.Equal(items.Select(m => m.Sort).OrderByDescending(s => s), items.Select(m => m.Sort));
                ids.AddRange(items.Select(m => m.Id));
            }
            // The two albums together cover 22 distinct ids.
            Assert.Equal(22, ids.Distinct().Count());
        }

        [Fact]
        public async Task CountsShowInTheNextList()
        {
            var before = await Find("1013");
            NortaRixAPIHelper.MaterialItemDataInc("1013", true);
            // One call raises the download count and the other the use count; neither is awaited,
            // so the loop below polls for the change.
            NortaRixAPIHelper.MaterialItemDataInc("1013", false);
            var after = before;
            // Polls up to 50 times at 100 ms, about 5 s, until both counts differ from before.
            for (int i = 0; i < 50 && (after.DownloadCount == before.DownloadCount || after.UseCount == before.UseCount); i++)
            {
                await Task.Delay(100);
                after = await Find("1013");
            }
            Assert.Equal((before.DownloadCount + 1, before.UseCount + 1), (after.DownloadCount, after.UseCount));
        }

        private static async Task<Material> Find(string id)
        {
            return (await NortaRixAPIHelper.GetMaterialItemListAsync("2", 0)).List.Single(m => m.Id == id);
        }

        [Fact]
        public async Task LicenceIsRefusedAndConfigIsServed()
        {
            // The server refuses the licence, and the helper answers null instead of throwing.
            Assert.Null(await NortaRixAPIHelper.GetUserFeatureAsync("u1"));

            var config = await NortaRixAPIHelper.GetConfigAsync();
            Assert.Equal("true", (string)config["enable_advanced_letter"]);
        }

        [Fact]
        public async Task NothingListeningGivesEmptyLists()
        {
            // the base URL is read from the app settings at each call
            var file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var setting = file.AppSettings.Settings["NortaRixAPIUrl"];
            string saved = setting.Value;
            // Port 1 has nothing listening; each list call must come back with an empty list and
            // the config call with null, not an exception.
            setting.Value = "http://127.0.0.1:1/";
            file.Save();
            ConfigurationManager.RefreshSection("appSettings");
            try
            {
                Assert.Empty((await NortaRixAPIHelper.GetMaterialListAsync(1, "SORT")).List);
                Assert.Empty((await NortaRixAPIHelper.GetMaterialAlbumListAsync()).List);
                Assert.Empty((await NortaRixAPIHelper.GetMaterialItemListAsync("1", 0)).List);
                Assert.Null(await NortaRixAPIHelper.GetConfigAsync());
            }
            finally
            {
                // Restoring and refreshing the setting points later tests at the server again.
                setting.Value = saved;
                file.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
    }
}
