/*
 * Runs the download engine's steps against a local HTTP server and a pyftpdlib FTP server, each
 * serving files from a temporary folder. DownloadInParts chains the HTTP steps in a fixed order:
 * HEAD check, setupDownload, getFileParts, then every ranged part at once, then stop, mergeFile
 * and moveToUserFolder. The resume test puts part files in the working folder before calling it.
 * The other tests each check one piece on its own: refused ranges, a whole-body save, the saved
 * download list, cleanup of stray parts, name clashes, manual stop, remaining time and how a file
 * is split into parts.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Renranex.IO;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    /// <summary>
    /// The engine's entry points take a WPF BitmapSource, which does not load here, so these run
    /// the members beneath them as ParallelDownload.downloadFromHttp and downloadFromFtp join them.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// The Random is seeded with the size, so two files of equal size get the same content. The
        /// bytes are returned so that a test can compare the received file with them byte for byte.
        /// </summary>
        private static byte[] NewFile(string folder, string name, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(folder, name), bytes);
            return bytes;
        }

        /// <summary>
        /// downloadFileSection takes an F# function from unit to unit, and this one does nothing.
        /// Returning null is how C# gives back F#'s unit value.
        /// </summary>
        private static FSharpFunc<Unit, Unit> Nothing()
        {
            return FSharpFunc<Unit, Unit>.FromConverter(_ => null);
        }

        /// <summary>
        /// HEAD, the working file, the ranged parts fetched at once (each from where its file
        /// ends), then merge and move, as downloadFromHttp does.
        /// </summary>
        private static async Task<(ILink link, string[] errors)> DownloadInParts(string url, string userFolder)
        {
            var cts = new CancellationTokenSource();
            var link = Anchor.toLink(url, Path.GetFileName(url), cts, cts.Token);
            // The HEAD answer must describe a file; if it does not, the assertion shows
            // head.Error. head.FileName then names both the working file and the file in the
            // user's folder.
            var head = ParallelDownload.validateHttpHeadIsForFile(await Html.sendHttpHeadAsync(url, cts.Token), url);
            Assert.True(head.IsValid, head.Error);
            // setupDownload fills link.Download, including the TargetFile read on the next line,
            // so it has to run before getFileParts. As the resume test shows, TargetFile lands
            // under AppData.path in a folder named for the host, while TargetFileForUser keeps the
            // path given here.
            ParallelDownload.setupDownload(Path.Combine(userFolder, head.FileName), link.Download, head.FileName);
            var targetFile = link.Download.TargetFile;
            // getFileParts returns three arrays that match index for index: the byte ranges, the
            // part file paths and one link per part.
            var (parts, partFiles, partLinks) = ParallelDownload.getFileParts(targetFile, head, link, cts, cts.Token);
            // Each part starts at its range start plus its link's DownloadedSize, so a part file
            // that already holds bytes is continued from where it ends. All parts run at once, and
            // each yields an error string, which is empty when the part succeeds.
            var errors = await Task.WhenAll(parts.Select((range, i) => FSharpAsync.StartAsTask(
                Download.downloadFileSection<object>(partFiles[i], partLinks[i], null, range.From + partLinks[i].Download.DownloadedSize, range.To, Nothing(), true, cts, cts.Token), null, null)));
            // Merging and moving happen only when every part reported an empty error; otherwise
            // the errors are returned with nothing merged.
            if (errors.All(string.IsNullOrEmpty))
            {
                // stop runs before the merge; the saved-list test shows that stop leaves the
                // download Completed, the status the first test asserts after the move.
                DownloadInfoModule.stop(link.Download);
                // The part files are joined in array order, so part 1's bytes come first. After
                // this run no _part1 file is left, as the first test checks.
                ParallelDownload.mergeFile(targetFile, partFiles);
                ParallelDownload.moveToUserFolder(link.Download);
            }
            return (link, errors);
        }

        [Fact]
        public async Task FileOfSeveralPartsArrivesByteForByte()
        {
            TestEnv.SetConfig();
            var site = TestEnv.NewFolder("files");
            // 100_003 bytes split into four parts of 25_000, and the last part takes the three
            // extra bytes, running from 75_000 to 100_002. The byte-for-byte match shows that the
            // four ranges meet with no gap and no overlap.
            var bytes = NewFile(site, "movie.bin", 100_003);
            var userFolder = TestEnv.NewFolder("user");
            using var server = new WebServer(site);

            var (link, errors) = await DownloadInParts(server.Url + "movie.bin", userFolder);

            Assert.All(errors, e => Assert.Equal("", e));
            Assert.Equal(4, link.Download.TargetFileParts.Count);
            Assert.Equal(Path.Combine(userFolder, "movie.bin"), link.Download.TargetFileForUser);
            Assert.Equal(bytes, File.ReadAllBytes(link.Download.TargetFileForUser));
            Assert.False(File.Exists(link.Download.TargetFile + "_part1"));
            Assert.Equal(DownloadStatus.Completed, link.Download.DownloadStatus);
        }

        [Fact]
        public async Task PartCutShortResumesToTheSameBytesAndAWholePartIsNotFetchedAgain()
        {
            TestEnv.SetConfig();
            var site = TestEnv.NewFolder("files");
            var bytes = NewFile(site, "cut.bin", 40_000);
            var userFolder = TestEnv.NewFolder("user");
            using var server = new WebServer(site);
            // The part files go where setupDownload will look for this URL: AppData.path, then the
            // host, then the file name.
            var working = Path.Combine(AppData.path, "127.0.0.1", "cut.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(working));
            // The 40_000 bytes split into four parts of 10_000 each. Part 1 holds only its first
            // 4_000 bytes, so it continues from 4_000 to 9_999.
            File.WriteAllBytes(working + "_part1", bytes.Take(4_000).ToArray());
            // Part 2 already holds its whole range, 10_000 to 19_999. Its start offset becomes
            // 20_000, past its end, and the merged file still matching shows that nothing was
            // added to it.
            File.WriteAllBytes(working + "_part2", bytes.Skip(10_000).Take(10_000).ToArray());

            var (link, errors) = await DownloadInParts(server.Url + "cut.bin", userFolder);

            Assert.All(errors, e => Assert.Equal("", e));
            Assert.Equal(bytes, File.ReadAllBytes(link.Download.TargetFileForUser));
        }

        [Fact]
        public async Task ServerWithoutRangesGivesTheResumeError()
        {
            TestEnv.SetConfig();
            var site = TestEnv.NewFolder("files");
            NewFile(site, "whole.bin", 10_000);
            // With ranges off, the server sends no Accept-Ranges header and ignores Range,
            // answering 200 with the full body.
            using var server = new WebServer(site, ranges: false);
            var cts = new CancellationTokenSource();
            var head = await Html.sendHttpHeadAsync(server.Url + "whole.bin", cts.Token);
            var link = Anchor.toLink(server.Url + "whole.bin", "whole.bin", cts, cts.Token);
            var partFile = Path.Combine(TestEnv.NewFolder("parts"), "whole.bin_part2");

            // This asks for the bytes 5_000 to 9_999 only. The error comes back as text, and no
            // part file is created.
            var error = await FSharpAsync.StartAsTask(Download.downloadFileSection<object>(partFile, link, null, 5_000L, 9_999L, Nothing(), true, cts, cts.Token), null, null);

            Assert.False(head.CanSupportRangeDownload);
            Assert.Equal("server does not support resume", error);
            Assert.False(File.Exists(partFile));
        }

        [Fact]
        public async Task BodyArrivesWhenTheTokenCannotBeCancelled()
        {
            var site = TestEnv.NewFolder("files");
            var bytes = NewFile(site, "big.bin", 4_000_000);
            using var server = new WebServer(site);
            // CancellationToken.None can never be cancelled, so this checks that saving works when
            // the token cannot signal.
            var link = Anchor.toLink(server.Url + "big.bin", "big.bin", new CancellationTokenSource(), CancellationToken.None);
            var target = Path.Combine(TestEnv.NewFolder("whole"), "big.bin");
            using var client = new System.Net.Http.HttpClient();
            // ResponseHeadersRead returns once the headers are in, so saveNewFile reads the
            // 4_000_000-byte body as it streams.
            using var resp = await client.GetAsync(link.Url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead);

            Download.saveNewFile(target, link, new Uri(link.Url), await resp.Content.ReadAsStreamAsync(), CancellationToken.None);

            Assert.Equal(bytes, File.ReadAllBytes(target));
        }

        [Fact]
        public async Task FtpFileArrives()
        {
            TestEnv.SetConfig();
            var site = TestEnv.NewFolder("ftpfiles");
            var bytes = NewFile(site, "song.mp3", 30_000);
            var userFolder = TestEnv.NewFolder("user");
            using var server = new FtpServer(site);
            var cts = new CancellationTokenSource();
            var listing = new ObservableCollection<ILink>();
            // The crawl lists the server's root into listing, keeping every name because the
            // pattern is ".*". The callback does nothing.
            await Ftp.crawlAsync(Crawler.createCrawlRequest(listing, server.Url, cts, new[] { ".*" }, _ => { }));
            var link = listing.Single(l => l.Name == "song.mp3");
            var uri = new Uri(link.Url);

            ParallelDownload.setupDownload(Path.Combine(userFolder, "song.mp3"), link.Download, "song.mp3");
            // Only the first part's file name is used: the whole file is streamed into it and then
            // merged alone.
            var part = ParallelDownload.getTemporaryFileParts(link.Download.TargetFile, ParallelDownload.getParts(link.Download.ExpectedSize))[0];
            using (var client = FtpCon.create(link.Url))
            using (var input = client.OpenRead(HttpUtility.UrlDecode(uri.PathAndQuery)))
            {
                Download.saveNewFile(part, link, uri, input, cts.Token);
            }
            DownloadInfoModule.stop(link.Download);
            ParallelDownload.mergeFile(link.Download.TargetFile, new[] { part });
            ParallelDownload.moveToUserFolder(link.Download);

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(userFolder, "song.mp3")));
        }

        [Fact]
        public void SavedDownloadListRoundTrip()
        {
            var info = new DownloadInfo("http://files.local/list.iso")
            {
                TargetFile = Path.Combine(AppData.path, "files.local", "list.iso"),
                TargetFileForUser = "/home/user/list.iso",
                ExpectedSize = 4096,
                DownloadStatus = DownloadStatus.InProgress,
                IsScheduled = true
            };
            info.DownloadSchedule.StartTime = new DateTime(2026, 1, 2, 3, 4, 5);

            // The read-back after stop shows the stored status as Completed and DownloadedSize as
            // 4096, the ExpectedSize.
            DownloadInfoModule.saveToDb(info);
            DownloadInfoModule.stop(info);
            var saved = DownloadInfoModule.getDownloads().Single(d => d.Url == info.Url);

            Assert.Equal(info.TargetFile, saved.TargetFile);
            Assert.Equal("/home/user/list.iso", saved.TargetFileForUser);
            Assert.Equal(DownloadStatus.Completed, saved.DownloadStatus);
            Assert.Equal(4096, saved.DownloadedSize);
            Assert.True(saved.IsScheduled);
            Assert.Equal(info.DownloadSchedule.StartTime, saved.DownloadSchedule.StartTime);

            // Deleting by the read-back record removes the stored row, as the next assertion
            // checks.
            DownloadInfoModule.deleteFromDb(saved);
            Assert.DoesNotContain(DownloadInfoModule.getDownloads(), d => d.Url == info.Url);
        }

        [Fact]
        public void CleanupRemovesPartsThatNoSavedDownloadOwns()
        {
            // Both part files sit in a host-style folder under AppData.path, where working files
            // go. Only the part whose base name, keep.bin, is in the list survives.
            var folder = Path.Combine(AppData.path, "cleanup.local");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "keep.bin_part1"), "k");
            File.WriteAllText(Path.Combine(folder, "orphan.bin_part2"), "o");

            Download.cleanupExtraFiles(new[] { "keep.bin" });

            Assert.True(File.Exists(Path.Combine(folder, "keep.bin_part1")));
            Assert.False(File.Exists(Path.Combine(folder, "orphan.bin_part2")));
        }

        [Fact]
        public void CanDownloadRefusesAFileThatExists()
        {
            var folder = TestEnv.NewFolder("exists");
            var existing = Path.Combine(folder, "there.zip");
            File.WriteAllText(existing, "x");

            var refused = Download.canDownload(existing, null);
            var allowed = Download.canDownload(Path.Combine(folder, "new.zip"), null);

            Assert.False(refused.CanDownload);
            Assert.Equal(existing + " already exists", refused.Error);
            Assert.True(allowed.CanDownload);
            // On a clash, "_(1)" is put before the extension, so there.zip becomes there_(1).zip.
            Assert.Equal(Path.Combine(folder, "there_(1).zip"), Download.getTargetFilename(existing));
        }

        [Fact]
        public void ManualStopCancelsAndKeepsTheBytesForAResume()
        {
            var folder = TestEnv.NewFolder("stopped");
            var info = new DownloadInfo("http://files.local/stop.bin") { TargetFile = Path.Combine(folder, "stop.bin"), CancelSource = new CancellationTokenSource() };
            var part = new DownloadInfo(info.Url) { TargetFile = info.TargetFile + "_part1" };
            info.TargetFileParts.Add(part);
            File.WriteAllText(part.TargetFile, "half");

            ParallelDownload.manualStop(info);
            // After manualStop and interrupt, the one part file's text is found at TargetFile +
            // ".incomplete", so the bytes are kept for a resume.
            DownloadInfoModule.interrupt(info);

            Assert.True(info.CancelSource.IsCancellationRequested);
            Assert.Equal(DownloadStatus.ManuallyStopped, info.DownloadStatus);
            Assert.Equal("half", File.ReadAllText(info.TargetFile + ".incomplete"));
        }

        [Fact]
        public void ResumedDownloadCountsTheBytesItHadAsDone()
        {
            // InitialSize is what was there before this run. If RemainingTime counted all
            // 6_000_000 bytes as this run's, the ratio would be 2/6, about 0.33, and fall outside
            // the range.
            var info = new DownloadInfo("http://files.local/resumed.bin") { ExpectedSize = 8_000_000, InitialSize = 4_000_000, DownloadedSize = 6_000_000 };
            info.Stopwatch.Start();
            Thread.Sleep(200);
            info.Stopwatch.Stop();

            // 2 MB came in this run and 2 MB are left, so what is left takes as long again.
            Assert.InRange(info.RemainingTime.TotalSeconds / info.Stopwatch.Elapsed.TotalSeconds, 0.9, 1.1);
        }

        [Fact]
        public void PartsCoverTheFileWithoutGapsOrOverlap()
        {
            // 10 bytes over four parts gives 2 bytes each, and the last part runs to byte 9 to
            // take the remainder.
            Assert.Equal(new[] { (0L, 1L), (2L, 3L), (4L, 5L), (6L, 9L) }, ParallelDownload.getParts(10).Select(r => (r.From, r.To)));
            // A file smaller than four bytes gets one part covering all of it.
            Assert.Equal(new[] { (0L, 2L) }, ParallelDownload.getParts(3).Select(r => (r.From, r.To)));
            // An empty file still yields exactly one part.
            Assert.Single(ParallelDownload.getParts(0));
        }
    }
}
