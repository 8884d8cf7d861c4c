/*
 * Saves a full configuration through Config.set and reads it back with Config.get, then checks the
 * single stored database row and the WebProxy that Config.getServerProxy builds from the saved
 * proxy settings.
 */
using System.Linq;
using FluentFTP;
using Renranex.IO;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SettingsSavedWithSetComeBackFromGet()
        {
            var saved = Config.create(
                Config.getDownload(false, "/data/dl", 250, 7),
                Config.getReddit(true, true, 4, "redditor", "secret"),
                3,
                Config.getProxy(true, false, "http://proxy.local:3128", "puser", "ppass", "corp"),
                Config.getRandWait(10, 20),
                Config.getFtpSettings(false, "fuser", "fpass", FtpDataConnectionType.AutoActive),
                "http://home.local/");

            Config.set(saved);
            var read = Config.get();

            Assert.Equal(saved, read);
            // Single also asserts that exactly one settings row is stored, and the 7 passed last
            // to getDownload comes back as maxItemsPerDownload.
            var row = Db.savedCfgCollection.FindAll().Single();
            Assert.Equal(7, row.maxItemsPerDownload);
            Assert.Equal("http://home.local/", row.homeUrl);
            var proxy = (System.Net.WebProxy)Config.getServerProxy();
            Assert.Equal(new System.Uri("http://proxy.local:3128"), proxy.Address);
            Assert.Equal("corp", ((System.Net.NetworkCredential)proxy.Credentials).Domain);
            // TestEnv.SetConfig with no arguments replaces these settings before other tests read
            // Config.
            TestEnv.SetConfig();
        }
    }
}
