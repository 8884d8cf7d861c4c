/*
 * Checks the favourites store, and the settings a freshly built store gets, through Db on the
 * database that TestEnv opens.
 */
using System.Linq;
using Renranex.IO;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    public class FavoritesAndDefaultsTests
    {
        [Fact]
        public void FavouritesAreAddedListedAndRemoved()
        {
            Db.saveFave("http://fave.local/movies/");
            // Saving the same URL twice still lists it once, as the count below checks.
            Db.saveFave("http://fave.local/movies/");
            Db.saveFave("ftp://fave.local/pub/");

            var listed = Db.getFaves().Select(f => f.url).ToArray();
            // The URL is passed with spaces around it and is still removed.
            Db.deleteFavorite(" http://fave.local/movies/ ");

            Assert.Equal(1, listed.Count(u => u == "http://fave.local/movies/"));
            Assert.Contains("ftp://fave.local/pub/", listed);
            Assert.DoesNotContain(Db.getFaves(), f => f.url == "http://fave.local/movies/");
        }

        [Fact]
        public void NewSettingsHaveABatchSizeAndAHomePage()
        {
            // Clearing the saved settings and the building flag makes Db.init create a new
            // settings record with its defaults.
            Db.savedCfgCollection.DeleteAll();
            Db.buildingCfgCollection = false;

            Db.init();
            var config = Config.get();

            Assert.Equal(5, config.Download.MaxItemsPerDownload);
            Assert.Equal("https://www.google.com/", config.HomeUrl);
            Assert.Equal(AppData.path, Config.getDownloadPath().DownloadPath);
            Assert.True(Config.getDownloadPath().IsValid);
        }
    }
}
