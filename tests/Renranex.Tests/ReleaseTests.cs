/*
 * Checks ReleaseCheck.isNewReleaseAvailable against a release.json served locally. The first item
 * of the result says whether the manifest's version is newer, and the second carries the parsed
 * manifest.
 */
using System.IO;
using System.Threading.Tasks;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    public class ReleaseTests
    {
        [Theory]
        [InlineData("99.1", true)]
        [InlineData("0.9", false)]
        public async Task ReleaseCheckComparesTheManifestWithThisVersion(string version, bool isNewer)
        {
            TestEnv.SetConfig();
            var site = TestEnv.NewFolder("release");
            File.WriteAllText(Path.Combine(site, "release.json"), "{\"version\":\"" + version + "\",\"files\":[]}");
            using var server = new WebServer(site);
            // manifestUrl is static, so this redirect also holds for any later call in the run.
            ReleaseCheck.manifestUrl = server.Url + "release.json";

            var release = await ReleaseCheck.isNewReleaseAvailable();

            Assert.Equal(isNewer, release.Item1);
            Assert.Equal(version, release.Item2.Version);
        }
    }
}
