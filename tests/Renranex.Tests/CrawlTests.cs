/*
 * Runs real crawls of a small generated folder tree, served over HTTP by WebServer or over FTP by
 * FtpServer. Each test first sets the configuration through TestEnv.SetConfig, such as crawl depth
 * or FTP credentials. It then checks three things: the links added to the target collection, the
 * names passed to the found callback, and the result's Error, which is the empty string on
 * success. The last tests check Anchor.isValidHref directly and run TheGreatLink.populate over a
 * list of two served sites.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renranex.IO;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    public class CrawlTests
    {
        /// <summary>
        /// site/ holds a.mp4, notes.txt and videos/ (b.mp4, c.txt, deeper/d.mp4).
        /// </summary>
        private static string Site()
        {
            var site = TestEnv.NewFolder("site");
            File.WriteAllText(Path.Combine(site, "a.mp4"), "a");
            File.WriteAllText(Path.Combine(site, "notes.txt"), "n");
            Directory.CreateDirectory(Path.Combine(site, "videos", "deeper"));
            File.WriteAllText(Path.Combine(site, "videos", "b.mp4"), "b");
            File.WriteAllText(Path.Combine(site, "videos", "c.txt"), "c");
            File.WriteAllText(Path.Combine(site, "videos", "deeper", "d.mp4"), "d");
            return site;
        }

        private static async Task<(ICrawlResult result, ObservableCollection<ILink> target, List<string> found)> Crawl(string url, string[] filters)
        {
            var target = new ObservableCollection<ILink>();
            var found = new List<string>();
            var req = Crawler.createCrawlRequest(target, url, new CancellationTokenSource(), filters, found.Add);
            var result = url.StartsWith("http") ? await Crawler.crawlAsync(req) : await Ftp.crawlAsync(req);
            return (result, target, found);
        }

        [Fact]
        public async Task HttpCrawlKeepsFoldersAndTheFilesThatPassTheFilter()
        {
            TestEnv.SetConfig(crawlDepth: 1);
            using var server = new WebServer(Site());

            // With depth 1 only the root listing is read, so videos appears as a folder with no
            // children. The mp4 filter drops notes.txt, and the folder is listed before the file.
            var (result, target, found) = await Crawl(server.Url, new[] { @".*\.mp4" });

            Assert.Equal("", result.Error);
            Assert.Equal(new[] { "videos", "a.mp4" }, target.Select(l => l.Name));
            Assert.Equal(new[] { false, true }, target.Select(l => l.IsFile));
            // A folder's Url keeps its trailing slash, so its children's addresses can be formed
            // from it, as target[1].Url shows in the next test.
            Assert.Equal(server.Url + "videos/", target[0].Url);
            Assert.Equal(new[] { "a.mp4" }, found);
            Assert.Empty(target[0].Children);
        }

        [Fact]
        public async Task SubfolderIsCrawledOnItsOwn()
        {
            TestEnv.SetConfig(crawlDepth: 1);
            using var server = new WebServer(Site());

            // Crawling the subfolder's own address lists its entries with it as the root: the
            // deeper folder first, then b.mp4 and c.txt, which pass the second filter.
            var (result, target, _) = await Crawl(server.Url + "videos/", new[] { @".*\.mp4", @".*\.txt" });

            Assert.Equal(new[] { "deeper", "b.mp4", "c.txt" }, target.Select(l => l.Name));
            Assert.Equal(server.Url + "videos/b.mp4", target[1].Url);
        }

        [Fact]
        public async Task CrawlDepthFillsTheChildrenOfFolders()
        {
            // Depth 2 fills the children of videos but not of deeper. found then holds names from
            // both levels, and because their order is not asserted they are sorted before
            // comparing.
            TestEnv.SetConfig(crawlDepth: 2);
            using var server = new WebServer(Site());

            var (_, target, found) = await Crawl(server.Url, new[] { @".*\.mp4" });

            var videos = target.Single(l => !l.IsFile);
            Assert.Equal(new[] { "deeper", "b.mp4" }, videos.Children.Select(l => l.Name));
            Assert.Empty(videos.Children[0].Children);
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, found.OrderBy(f => f));
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("crawler", "s3cret")]
        public async Task FtpCrawlListsTheFolder(string user, string password)
        {
            // A null user stands for an anonymous login; the second case logs in with the same
            // name and password the server requires.
            TestEnv.SetConfig(ftpAnonymous: user == null, ftpUser: user, ftpPassword: password);
            using var server = new FtpServer(Site(), user, password);

            var (result, target, found) = await Crawl(server.Url, new[] { @".*\.mp4" });

            Assert.Equal("", result.Error);
            // Names are sorted because this test does not rely on the order of the FTP listing.
            Assert.Equal(new[] { "a.mp4", "videos" }, target.Select(l => l.Name).OrderBy(n => n));
            Assert.Equal(new[] { "a.mp4" }, found);
            // Each generated file holds one character, so the expected size read from the listing
            // is 1.
            Assert.Equal(1, target.Single(l => l.IsFile).Download.ExpectedSize);
        }

        [Fact]
        public async Task FtpLoginWithWrongPasswordEndsWithAnError()
        {
            TestEnv.SetConfig(ftpAnonymous: false, ftpUser: "crawler", ftpPassword: "wrong");
            using var server = new FtpServer(Site(), "crawler", "s3cret");

            // A refused login gives a non-empty Error and adds no links, even with a filter that
            // matches everything.
            var (result, target, _) = await Crawl(server.Url, new[] { ".*" });

            Assert.NotEqual("", result.Error);
            Assert.Empty(target);
        }

        [Theory]
        [InlineData("http")]
        [InlineData("ftp")]
        public async Task AddressWhereNothingAnswersEndsWithAnErrorAndNoLinks(string scheme)
        {
            TestEnv.SetConfig();
            // No server is started on the port WebServer.FreePort returns, so the crawl must fail
            // to connect, for both schemes.
            var url = scheme + "://127.0.0.1:" + WebServer.FreePort() + "/";

            var (result, target, _) = await Crawl(url, new[] { ".*" });

            Assert.False(string.IsNullOrWhiteSpace(result.Error));
            Assert.Empty(result.Links);
            Assert.Empty(target);
        }

        [Fact]
        public async Task CancelledCrawlAddsNothing()
        {
            TestEnv.SetConfig();
            using var server = new WebServer(Site());
            var target = new ObservableCollection<ILink>();
            var cts = new CancellationTokenSource();
            var req = Crawler.createCrawlRequest(target, server.Url, cts, new[] { ".*" }, _ => { });
            // The token source is cancelled and disposed before crawlAsync is called, so the crawl
            // ends with an error that contains "cancel" and adds nothing.
            cts.Cancel();
            cts.Dispose();

            var result = await Crawler.crawlAsync(req);

            Assert.Contains("cancel", result.Error);
            Assert.Empty(target);
        }

        [Fact]
        public void HrefRules()
        {
            // The cases show several rules. Filter matching ignores case, since a.MP4 passes
            // .*\.mp4 and b.pdf passes .*\.PDF. Folder hrefs pass with or without a trailing slash
            // even though no filter matches them. ".." and an empty link text are refused. An
            // empty filter list refuses files.
            var filters = new[] { @".*\.mp4", @".*\.PDF" };
            Assert.True(Anchor.isValidHref("/movies/a.MP4", "a.MP4", filters));
            Assert.True(Anchor.isValidHref("/books/b.pdf", "b.pdf", filters));
            Assert.False(Anchor.isValidHref("/notes.txt", "notes.txt", filters));
            Assert.True(Anchor.isValidHref("/movies/", "movies", filters));
            Assert.True(Anchor.isValidHref("/pub/movies", "movies", filters));
            Assert.False(Anchor.isValidHref("/pub/..", "..", filters));
            Assert.False(Anchor.isValidHref("/a.mp4", "", filters));
            Assert.False(Anchor.isValidHref("/a.mp4", "a.mp4", new string[0]));
        }

        [Fact]
        public async Task PopulateCrawlsEachSiteOfTheList()
        {
            TestEnv.SetConfig();
            using var first = new WebServer(Site());
            using var second = new WebServer(Site());
            // Each line of the list is a name, a vertical bar and the site address. The file is
            // written under AppData.path, where populate reads it.
            File.WriteAllLines(Path.Combine(AppData.path, "TheGreatList.txt"), new[] { "first|" + first.Url, "second|" + second.Url });
            var results = Path.Combine(AppData.path, "TheGreatList.results.txt");
            // The results file is deleted first so the lines read afterwards come only from this
            // run.
            File.Delete(results);

            await TheGreatLink.populate();

            // Each site is saved as its address, then the json of its links, a line each.
            var lines = File.ReadAllLines(results);
            Assert.Equal(new[] { first.Url, second.Url }, new[] { lines[0], lines[2] });
            Assert.All(new[] { lines[1], lines[3] }, json => Assert.Contains(Newtonsoft.Json.Linq.JArray.Parse(json), l => (string)l["Name"] == "a.mp4"));
        }
    }
}
