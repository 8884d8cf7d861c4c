using System;
using System.IO;
using System.Runtime.CompilerServices;
using Renranex.IO;
using Renranex.Lib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renranex.Tests
{
    /// <summary>
    /// Points the Downloads folder at a folder of the tests' own before anything touches
    /// AppPaths, then starts as the program does: the CRC hook, then the database.
    /// </summary>
    internal static class TestEnv
    {
        internal static string Root;

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "renranex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DOWNLOAD_DIR", Root);
            License.computeCrc = (string text) => { return Crc.Crc32.Get(text); };
            Db.init();
        }

        /// <summary>
        /// Saves the current settings with the given changes.
        /// </summary>
        internal static void SetConfig(int crawlDepth = 1, bool ftpAnonymous = true, string ftpUser = null, string ftpPassword = null)
        {
            var c = Config.get();
            Config.set(Config.create(c.Download, c.Reddit, crawlDepth, Config.getProxy(false, false, null, null, null, null), Config.getRandWait(0, 0),
                Config.getFtpSettings(ftpAnonymous, ftpUser, ftpPassword, c.FtpSettings.Mode), c.HomeUrl));
        }

        internal static string NewFolder(string name)
        {
            var folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
