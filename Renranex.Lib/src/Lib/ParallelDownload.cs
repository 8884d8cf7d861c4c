/*
 * Downloads a file to disk, either over FTP as one stream or over HTTP in up to four byte ranges
 * fetched in parallel, and supports stopping and resuming. tryParallelDownload sends the work to
 * download, which picks downloadFromFtp or downloadFromHttp. On the HTTP path, a HEAD request is
 * checked first. setupDownload then fixes a working file in a per-host AppData folder and a file
 * for the user. getFileParts creates child links and credits bytes already on disk, the parts are
 * fetched together, mergeFile concatenates them and moveToUserFolder hands over the result. All
 * progress and paths live in the shared link.Download info. onDownloadNotCompleted saves part 1 as
 * .incomplete, and resumeHttpDownload puts it back before a new run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Timers;
using RedditSharp.Things;
using System.IO;
using FSharp.Control.Reactive;
using Renranex.IO;
using System.Threading;
using System.Web;
using FluentFTP;

namespace Renranex.Lib
{
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Collections;

    public static partial class ParallelDownload
    {
        /// <summary>
        /// Shared lock object from the startup sync state; mergeFile holds it for its whole
        /// copy-and-delete step, so two merges never run at once.
        /// </summary>
        public static object writeLock {
            get
            {
                return Renranex.Startup.SyncState.SyncRoot;
            }
        }

        public static IRange createRange(long from, long toValue)
        {
            // Logs each range to the console as it is created, e.g. "6 - 9" for the last part of a
            // 10-byte file.
            Console.WriteLine("{0} - {1}", from , toValue);
            return new FileRange(from, toValue);
        }

        /// <summary>
        /// A file is fetched in this many ranged parts at once, or in one when it is smaller.
        /// </summary>
        internal const int partCount = 4;

        /// <summary>
        /// Inclusive byte ranges that cover size bytes, e.g. 10 bytes give 0-1, 2-3, 4-5 and 6-9.
        /// There is always at least one range; an empty file gives 0 to -1.
        /// </summary>
        public static IRange[] getParts(long size)
        {
            // Files under partCount bytes get one range so that chunk never becomes 0 with several
            // ranges; with 4 ranges a 3-byte file would give chunk 0, but here it gives the single
            // range 0-2.
            long count = size < partCount ? 1 : partCount;
            long chunk = size / count;
            var parts = new IRange[count];
            for (long i = 0; i < count; i++)
            {
                // The last range takes the remainder left by integer division: for 10 bytes chunk
                // is 2, so part 4 runs from 6 to 9 rather than 6 to 7.
                parts[i] = createRange(i * chunk, i == count - 1 ? size - 1 : (i + 1) * chunk - 1);
            }
            return parts;
        }

        /// <summary>
        /// The size of the file, or 0 when it does not exist.
        /// </summary>
        public static long getFileSize(string file)
        {
            return File.Exists(file) ? new FileInfo(file).Length : 0L;
        }

        /// <summary>
        /// Writes the parts one after another into targetFile, replacing it, and deletes them.
        /// </summary>
        public static void mergeFile(string targetFile, string[] parts)
        {
            lock (writeLock)
            {
                // FileMode.Create truncates any earlier result, so the target holds only the
                // parts' bytes, in array order.
                using (var target = new FileStream(targetFile, FileMode.Create, FileAccess.Write))
                {
                    // Missing part files are skipped, so a part that never produced a file leaves
                    // a gap in the output without an error.
                    foreach (var part in parts.Where(File.Exists))
                    {
                        using (var source = File.OpenRead(part))
                        {
                            source.CopyTo(target);
                        }
                    }
                }
                // Parts are deleted only after every existing source has been copied and the
                // target stream closed.
                foreach (var part in parts)
                {
                    File.Delete(part);
                }
            }
        }

        /// <summary>
        /// An ftp address is read through FtpCon; any other goes over HTTP in ranged parts.
        /// </summary>
        public static FSharpAsync<string> download(string targetFile, ILink link, BitmapSource icon, CancellationTokenSource tokenSource, CancellationToken token)
        {
            // The test is a plain prefix match on the URL text, so it decides by the scheme as
            // written.
            if (link.Url.StartsWith("ftp"))
                return downloadFromFtp(targetFile, link, icon, tokenSource, token);
            // The HTTP path already runs as a started Task; AwaitTask wraps it so both branches
            // return the same async type.
            return FSharpAsync.AwaitTask(downloadFromHttp(targetFile, link, icon, tokenSource, token));
        }

        /// <summary>
        /// Cancels the transfer and marks it stopped by hand; its bytes are kept for a resume.
        /// </summary>
        public static void manualStop(IDownloadInfo info)
        {
            // CancelSource may be null when no transfer was started; the status change and the
            // .incomplete rename still happen.
            if (info.CancelSource != null)
                info.CancelSource.Cancel();
            DownloadInfoModule.finish(info, DownloadStatus.ManuallyStopped);
            onDownloadNotCompleted(info);
        }

        /// <summary>
        /// Part file names sit beside targetFile and are numbered from 1: for C:\d\a.zip and four
        /// ranges they are a.zip_part1 to a.zip_part4 in C:\d. No ranges give an empty array.
        /// resumeHttpDownload relies on the _part1 form.
        /// </summary>
        public static string[] getTemporaryFileParts(string targetFile, IRange[] parts)
        {
            var fileNameWithExt = Path.GetFileName(targetFile);
            var dirName = Path.GetDirectoryName(targetFile);

            var partFiles = new string[parts.Length];
            for (int i = 1; i <= parts.Length; i++)
            {
                partFiles[i - 1] = Path.Combine(dirName, fileNameWithExt + "_" + "part" + i);
            }

            return partFiles;
        }

        /// <summary>
        /// Creates one child link per byte range and credits bytes already on disk. Returns the
        /// ranges, the part file names and only the child links that were created. A failed
        /// tryToLink is logged and left out, so the third array can be shorter than the other two.
        /// </summary>
        internal static Tuple<IRange[], string[], ILink[]> getFileParts(string targetFile, IHttpHead head, ILink link, CancellationTokenSource tokenSource, CancellationToken token)
        {
            // An unknown size gives no ranges, so all three returned arrays are empty and
            // downloadFromHttp switches to the single-stream path.
            var parts = head.FileSize == null ? new IRange[] { } : getParts((long)head.FileSize);
            var partFiles = getTemporaryFileParts(targetFile, parts);

            Tuple<string, IRange>[] pairs = ArrayModule.Zip<string, IRange>(partFiles, parts);
            var candidates = new Tuple<ILink, bool>[pairs.Length];
            for (int index = 0; index < pairs.Length; index++)
            {
                IRange range = pairs[index].Item2;
                string partFile = pairs[index].Item1;

                var pass = Anchor.tryToLink(link.Url, partFile, tokenSource, token);
                if (pass is Pass<ILink>.Fail)
                {
                    Pass<ILink>.Fail fail = (Pass<ILink>.Fail)pass;
                    Log.warn(fail.item);
                    candidates[index] = new Tuple<ILink, bool>(null, false);
                }
                else
                {
                    ILink partLink = ((Pass<ILink>.Success)pass).item;
                    partLink.Name = Path.GetFileName(partFile);
                    partLink.Download.TargetFile = partFile;
                    // A part file left from an earlier run counts as already fetched;
                    // downloadFromHttp resumes that part from range.From plus this size.
                    partLink.Download.DownloadedSize = ParallelDownload.getFileSize(partFile);
                    partLink.Download.ExpectedSize = range.To - range.From;
                    // The parent keeps every child's info, and its DownloadedSize grows by each
                    // child's bytes on disk, so progress starts from what earlier runs saved.
                    link.Download.TargetFileParts.Add(partLink.Download);
                    link.Download.DownloadedSize += partLink.Download.DownloadedSize;
                    candidates[index] = new Tuple<ILink, bool>(partLink, true);
                }
            }

            // Choose keeps the Some values; returning null is F#'s None, which drops the failed
            // candidates.
            ILink[] partLinks = ArrayModule.Choose<Tuple<ILink, bool>, ILink>(FSharpFunc<Tuple<ILink, bool>, FSharpOption<ILink>>.FromConverter(candidate =>
            {
                if (candidate.Item2)
                    return FSharpOption<ILink>.Some(candidate.Item1);

                return null;
            }), candidates);

            return new Tuple<IRange[], string[], ILink[]>(parts, partFiles, partLinks);
        }

        /// <summary>
        /// Fixes two paths: TargetFileForUser, in targetFile's folder and named from the
        /// URL-decoded site name, and TargetFile, the working file in a folder named after the URL
        /// host under AppData.path. When TargetFileForUser is already set, as on a resumed
        /// download, both stay as they are. Example: targetFile D:\dl\x, site name a%20b.zip and
        /// host h give a user target built from D:\dl\a b.zip and the working file
        /// AppData.path\h\x.
        /// </summary>
        internal static void setupDownload(string targetFile, IDownloadInfo info, string fileNameFromWebSite)
        {
            // GetFileName after decoding strips any folder part the site name carries, so the user
            // file stays in targetFile's folder.
            var fileName = Path.GetFileName(HttpUtility.UrlDecode(fileNameFromWebSite));
            if (string.IsNullOrWhiteSpace(info.TargetFileForUser))
            {
                var targetFolder = Path.GetDirectoryName(targetFile);
                info.TargetFileForUser = Download.getTargetFilename(Path.Combine(targetFolder, fileName));

                var hostName = new Uri(info.Url).Host;
                var folder = Path.Combine(AppData.path, hostName);
                // The per-host working folder is created on first use.
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                info.TargetFile = Path.Combine(folder,
                         Path.GetFileName(HttpUtility.UrlDecode(Path.GetFileName(targetFile))));
            }
        }

        internal static void moveToUserFolder(IDownloadInfo info)
        {
            // Only moves when the working file exists; otherwise nothing happens and no error is
            // raised.
            if (File.Exists(info.TargetFile))
            {
                Log.info("Moving " + info.TargetFile + " to " + info.TargetFileForUser);
                File.Move(info.TargetFile, info.TargetFileForUser);
            }
        }

        /// <summary>
        /// A valid head that gives no file name is wrapped so that it reads as invalid with an
        /// explanatory Error; heads that are already invalid pass through untouched.
        /// </summary>
        internal static IHttpHead validateHttpHeadIsForFile(IHttpHead origHead, string url)
        {
            if (origHead.IsValid)
            {
                if (!string.IsNullOrWhiteSpace(origHead.FileName))
                {
                    return origHead;
                }
                else
                {
                    Log.warn(url + " is not a downloadable file.  Try to open this on File Finder instead");
                    return new NonFileHttpHead(origHead, url);
                }
            }
            else
                return origHead;
        }

        /// <summary>
        /// Downloads over HTTP in ranged parts. The async sends a HEAD request and then does one of
        /// four things: returns an error, reports an unknown size, finishes at once from part files
        /// on disk, or fetches every missing range in parallel and merges them. Returns "" on
        /// success and error text otherwise.
        /// </summary>
        internal static Task<string> downloadFromHttp(string userTargetFile, ILink link, BitmapSource icon, CancellationTokenSource tokenSource, CancellationToken token)
        {
            FSharpAsync<string> asyncResult = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
            {
                Log.info("Downloading " + link.Url);
                // The HEAD request gives the size and file name before any body bytes are fetched;
                // token cancels it.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<IHttpHead, string>(FSharpAsync.AwaitTask<IHttpHead>(Renranex.Lib.Html.sendHttpHeadAsync(link.Url, token)), FSharpFunc<IHttpHead, FSharpAsync<string>>.FromConverter(origHead =>
                {
                    var head = validateHttpHeadIsForFile(origHead, link.Url);

                    if (head.IsValid)
                    {
                        setupDownload(userTargetFile, link.Download, head.FileName);
                        string targetFile = link.Download.TargetFile;
                        Tuple<IRange[], string[], ILink[]> tuple = getFileParts(targetFile, head, link, tokenSource, token);
                        IRange[] parts = tuple.Item1;
                        ILink[] partLinks = tuple.Item3;
                        string[] partFiles = tuple.Item2;

                        if (partLinks == null)
                            throw new ArgumentNullException("array");
                        // With no known size there are no ranges to fetch, so the plain
                        // single-stream download takes over, as for a server without ranges.
                        if (head.FileSize == null)
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return("the file size is unknown, so the server does not support resume");

                        // Sums the bytes the part files already hold, as set by getFileParts;
                        // checked makes an overflow throw instead of wrapping.
                        long downloadedSize = 0L;
                        int index = 0;
                        while (index < partLinks.Length)
                        {
                            checked { downloadedSize += partLinks[index].Download.DownloadedSize; }
                            checked { ++index; }
                        }
                        // When the part files already hold at least the full size, this goes
                        // straight to merge and move without a network transfer.
                        if (downloadedSize >= (long)head.FileSize)
                        {
                            IDownloadInfo info = link.Download;
                            DownloadInfoModule.stop(info);
                            mergeFile(targetFile, partFiles);
                            moveToUserFolder(info);
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return("");
                        }
                        // Progress timer: every 500 ms the parent's DownloadedSize is replaced by
                        // the sum over the part links, which each part download updates on its
                        // own.
                        System.Timers.Timer timer = new System.Timers.Timer();
                        timer.AutoReset = true;
                        timer.Interval = 500.0;
                        // Using disposes the timer when this async ends, including when it ends
                        // with an exception.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<System.Timers.Timer, string>(timer, FSharpFunc<System.Timers.Timer, FSharpAsync<string>>.FromConverter(progressTimer =>
                        {
                            progressTimer.Elapsed += (sender, arg) =>
                            {
                                if (partLinks == null)
                                    throw new ArgumentNullException("array");

                                long currentSize = 0L;
                                int partIndex = 0;
                                while (partIndex < partLinks.Length)
                                {
                                    checked { currentSize += partLinks[partIndex].Download.DownloadedSize; }
                                    checked { ++partIndex; }
                                }
                                // Each tick overwrites the figure getFileParts built up with a
                                // fresh total.
                                link.Download.DownloadedSize = currentSize;
                            };

                            progressTimer.Start();
                            Tuple<string, ILink, IRange>[] partJobs = ArrayModule.Zip3<string, ILink, IRange>(partFiles, partLinks, parts);
                            Download.publishDownload(link.Download, icon, token);
                            link.Download.ExpectedSize = (long)head.FileSize;

                            FSharpAsync<string>[] partDownloads = new FSharpAsync<string>[partJobs.Length];
                            for (int partIndex = 0; partIndex < partJobs.Length; partIndex++)
                            {
                                Tuple<string, ILink, IRange> partJob = partJobs[partIndex];
                                IRange range = partJob.Item3;
                                ILink partLink = partJob.Item2;
                                string partFile = partJob.Item1;
                                partDownloads[partIndex] = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar2 =>
                                {
                                    // Each part resumes where its file stopped: a range 2-3 with 1
                                    // byte on disk is requested from 3 to 3. The callback records
                                    // that starting size and starts the part's stopwatch.
                                    return Download.downloadFileSection<BitmapSource>(partFile, partLink, icon, new long?(range.From + partLink.Download.DownloadedSize), new long?(range.To), FSharpFunc<Unit, Unit>.FromConverter(unitVar3 =>
                                    {
                                        IDownloadInfo info = partLink.Download;
                                        info.InitialSize = info.DownloadedSize;
                                        info.Stopwatch.Start();
                                        return null;
                                    }), true, tokenSource, token);
                                }));
                            }

                            // Parallel starts all part asyncs together, and RunSynchronously
                            // blocks this thread until every one has returned its string; only
                            // then is the timer stopped.
                            string[] partResults = FSharpAsync.RunSynchronously<string[]>(FSharpAsync.Parallel<string>(partDownloads), null, null);
                            progressTimer.Stop();

                            // Part results are joined, so one non-empty message from any part
                            // makes the whole download fail; an empty string from every part means
                            // success.
                            string err = string.Join("\r\n", partResults).Trim();

                            FSharpAsync<Unit> finish;
                            // On success the parent is stopped, the parts are concatenated in
                            // range order into targetFile, and the result is moved to the user's
                            // file.
                            if (string.IsNullOrWhiteSpace(err))
                            {
                                IDownloadInfo info = link.Download;
                                DownloadInfoModule.stop(info);
                                mergeFile(targetFile, partFiles);
                                moveToUserFolder(info);
                                finish = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                            }
                            else
                            {
                                // On failure the part files stay on disk, so a later run can
                                // credit their bytes through getFileParts.
                                DownloadInfoModule.interrupt(link.Download);
                                finish = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                            }

                            // Combine runs the chosen finish step and then returns err, which is
                            // "" when every part succeeded.
                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Combine<string>(finish, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar4 =>
                            {
                                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<string>(err);
                            })));
                        }));
                    }

                    // An invalid head, including a page that is not a file, ends here with its
                    // Error text and nothing written.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<string>(head.Error);
                }));
            }));
            
            // StartAsTask starts the whole async at once, so download awaits a task that is
            // already running.
            return FSharpAsync.StartAsTask<string>(asyncResult, null, null);
        }

        /// <summary>
        /// Downloads over FTP as a single stream. The working and user paths are fixed, and the
        /// file is streamed through FtpCon's client into the first part file name. It is then
        /// merged and moved like an HTTP download. Any exception becomes its message as the result;
        /// success returns "".
        /// </summary>
        internal static FSharpAsync<string> downloadFromFtp(string targetFile, ILink link, BitmapSource icon, CancellationTokenSource tokenSource, CancellationToken token)
        {
            FSharpAsync<string> asyncResult = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(_ =>
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith<string>(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
                {
                    // setupDownload runs here and again below; each run changes the paths only
                    // while TargetFileForUser is blank.
                    setupDownload(targetFile, link.Download, Path.GetFileName(link.Download.TargetFile));

                    var uri = new Uri(link.Url);

                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<FtpClient, string>(FtpCon.create(link.Url), FSharpFunc<FtpClient, FSharpAsync<string>>.FromConverter(ftpClient =>
                    {
                        var path = HttpUtility.UrlDecode(uri.PathAndQuery);
                        var fileNameWithExt = Path.GetFileName(targetFile);
                        setupDownload(targetFile, link.Download, fileNameWithExt);

                        var size = link.Download.ExpectedSize;
                        // getParts is used only to name the temporary file: it always yields at
                        // least one range, so partFiles[0] is TargetFile plus _part1 whatever
                        // ExpectedSize holds.
                        string[] partFiles = getTemporaryFileParts(link.Download.TargetFile, getParts(size));
                        string temporaryTargetFile = partFiles[0];


                        Download.publishDownload(link.Download, icon, token);
                        // The remote path is the URL-decoded path and query of the link, read as
                        // one stream.
                        var input = ftpClient.OpenRead(path);

                        // This Using closes the FTP stream, and the outer Using closes the client,
                        // when this step ends.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<Stream, string>(input, FSharpFunc<Stream, FSharpAsync<string>>.FromConverter(newInput =>
                        {
                            Download.saveNewFile(temporaryTargetFile, link, uri, newInput, token );

                            IDownloadInfo info = link.Download;
                            var mergeTargetFile = link.Download.TargetFile;
                            DownloadInfoModule.stop(info);
                            // Merging one part copies _part1 into TargetFile and then deletes
                            // _part1.
                            mergeFile(mergeTargetFile, new string[] { partFiles[0] });
                            moveToUserFolder(info);

                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<string>("");
                        }));

                    }));
                })), FSharpFunc<Exception, FSharpAsync<string>>.FromConverter(ex => ExtraTopLevelOperators.DefaultAsyncBuilder.Return<string>(ex.Message)));
            }));
         
            return asyncResult;
        }

        /// <summary>
        /// Entry point for a new or resumed download. It marks the info in progress, records the
        /// starting size, starts the stopwatch and runs download. A result containing "server does
        /// not support resume", which downloadFromHttp gives when the size is unknown, falls back
        /// to Download.downloadFileAsync. Any other non-blank result is returned as the error, and
        /// a blank one becomes "".
        /// </summary>
        public static Task<string> tryParallelDownload(string targetFile, ILink link, BitmapSource icon, CancellationTokenSource tokenSource, CancellationToken token)
        {
            FSharpAsync<string> asyncResult = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
            {
                link.Download.InProgress = true;
                IDownloadInfo info = link.Download;
                // InitialSize keeps the bytes that were present before this run started.
                info.InitialSize = info.DownloadedSize;
                info.Stopwatch.Start();
                link.Download.DownloadStatus = Renranex.IO.DownloadStatus.InProgress;

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<string, string>(download(targetFile, link, icon, tokenSource, token), FSharpFunc<string, FSharpAsync<string>>.FromConverter(result =>
                {
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        if (result.Contains("server does not support resume"))
                            return FSharpAsync.AwaitTask<string>(Download.downloadFileAsync(targetFile, link, icon, tokenSource, token));

                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<string>(result);
                    }

                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<string>("");
                }));
            }));

            return FSharpAsync.StartAsTask<string>(asyncResult, null, null);
        }

        /// <summary>
        /// Keeps the bytes of a stopped download under TargetFile plus ".incomplete": the first
        /// part file when the info has parts, else the working file. Only part 1 is kept this way;
        /// other part files are not touched here.
        /// </summary>
        internal static void onDownloadNotCompleted(IDownloadInfo info)
        {
            string incomplete = info.TargetFile + ".incomplete";

            // An older .incomplete file is removed first, since File.Move fails when the
            // destination already exists.
            if (File.Exists(incomplete))
                File.Delete(incomplete);

            if (info.TargetFileParts.Count >= 1)
            {
                if (File.Exists(info.TargetFileParts[0].TargetFile))
                    File.Move(info.TargetFileParts[0].TargetFile, incomplete);
            }
            else
            {
                if (File.Exists(info.TargetFile))
                    File.Move(info.TargetFile, incomplete);
            }
        }

        /// <summary>
        /// Restores a saved .incomplete file as targetFile_part1, the name getTemporaryFileParts
        /// gives part 1, so getFileParts credits its size and the first range resumes after it.
        /// This lines up with what onDownloadNotCompleted saved only when targetFile is that info's
        /// TargetFile. It then runs tryParallelDownload.
        /// </summary>
        public static Task<string> resumeHttpDownload(string targetFile, ILink link, BitmapSource icon, CancellationTokenSource tokenSource, CancellationToken token)
        {
            FSharpAsync<string> asyncResult = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
            {
                string incomplete =  targetFile + ".incomplete";

                if (File.Exists(incomplete))
                {
                    Log.info("Resuming download : " + targetFile);
                    string partFile = targetFile + "_part1";
                    // A leftover part 1 is deleted so that the move cannot fail on an existing
                    // file.
                    if (File.Exists(partFile))
                        File.Delete(partFile);

                    File.Move(incomplete, partFile);
                }

                return FSharpAsync.AwaitTask<string>(ParallelDownload.tryParallelDownload(targetFile, link, icon, tokenSource, token));
            }));

            // The token is also passed to StartAsTask, so cancelling it cancels this outer async
            // too.
            return FSharpAsync.StartAsTask<string>(asyncResult
            , FSharpOption<TaskCreationOptions>.Some(TaskCreationOptions.None)
            , FSharpOption<CancellationToken>.Some(token));
        }

        /// <summary>
        /// Immutable inclusive byte range, reachable only through IRange because both members are
        /// explicit implementations.
        /// </summary>
        private sealed class FileRange : IRange
        {
            private readonly long from;
            private readonly long toValue;

            public FileRange(long from, long toValue)
            {
                this.from = from;
                this.toValue = toValue;
            }

            long IRange.From
            {
                get { return from; }
            }

            long IRange.To
            {
                get { return toValue; }
            }
        }

        /// <summary>
        /// Wraps a HEAD result that was valid but named no file. It reports IsValid false, an empty
        /// FileName and an Error naming the URL, while Response, range support and FileSize come
        /// from the wrapped head.
        /// </summary>
        private sealed class NonFileHttpHead : IHttpHead
        {
            private readonly IHttpHead origHead;
            private readonly string url;

            public NonFileHttpHead(IHttpHead origHead, string url)
            {
                this.origHead = origHead;
                this.url = url;
            }

            bool IHttpHead.IsValid
            {
                get { return false; }
            }

            System.Net.Http.HttpResponseMessage IHttpHead.Response
            {
                get { return origHead.Response; }
            }

            bool IHttpHead.CanSupportRangeDownload
            {
                get { return origHead.CanSupportRangeDownload; }
            }

            string IHttpHead.Error
            {
                get { return string.Format("The URL \"{0}\" does not point to file", url); }
            }

            long? IHttpHead.FileSize
            {
                get { return origHead.FileSize; }
            }

            string IHttpHead.FileName
            {
                get { return ""; }
            }
        }
    }
}
