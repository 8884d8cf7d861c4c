/*
 * Reads a list of sites from TheGreatList.txt under AppData.path and crawls them one at a time.
 * Each crawl's link collection is appended as JSON to a results file. populate starts the whole
 * run as a task, and LinkListLoader takes the second pipe-separated field of each line as a URL.
 * UrlSpider wraps each URL in a SpiderSession guarded by SpiderErrorHandler. A session builds a
 * crawl request, getResults picks the HTTP or FTP crawler by the URL's prefix, and
 * ResultsJsonSaver writes the collection once the crawl finishes; a failure for one URL is
 * appended to spiderError.txt and the loop goes on to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using Microsoft.FSharp.Control;
using Renranex.IO;

namespace Renranex.Lib
{
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class TheGreatLink
  {
        /// <summary>
        /// Runs the outer async at once on the calling thread. Its only work is to call the chosen
        /// crawlAsync, so the crawl task is started here and the returned async only awaits that
        /// task.
        /// </summary>
        internal static FSharpAsync<ICrawlResult> getResults(string url, ICrawlRequest req)
        {
                var delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpAsync<ICrawlResult>>(new CrawlByUrlPrefix(url, req));
                return FSharpAsync.RunSynchronously<FSharpAsync<ICrawlResult>>(delayed, null, null);
        }

        /// <summary>
        /// StartAsTask begins the run right away, but the list file is only read inside the delayed
        /// LinkListLoader. A missing or unreadable file therefore surfaces as a faulted task rather
        /// than an exception from this call.
        /// </summary>
        public static System.Threading.Tasks.Task<Unit> populate()
        {
                var delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new LinkListLoader());
                return FSharpAsync.StartAsTask<Unit>(delayed, null, null);
        }

        private sealed class CrawlByUrlPrefix : FSharpFunc<Unit, FSharpAsync<FSharpAsync<ICrawlResult>>>
        {
                private readonly string url;
                private readonly ICrawlRequest req;

                internal CrawlByUrlPrefix(string url, ICrawlRequest req)
                {
                        this.url = url;
                        this.req = req;
                }

                public override FSharpAsync<FSharpAsync<ICrawlResult>> Invoke(Unit unitVar)
                {
                        return url.StartsWith("http")
                                ? ExtraTopLevelOperators.DefaultAsyncBuilder.Return<FSharpAsync<ICrawlResult>>(FSharpAsync.AwaitTask<ICrawlResult>(Crawler.crawlAsync(req)))
                                : ExtraTopLevelOperators.DefaultAsyncBuilder.Return<FSharpAsync<ICrawlResult>>(FSharpAsync.AwaitTask<ICrawlResult>(Ftp.crawlAsync(req)));
                }
        }

        private sealed class SecondPartSelector : FSharpFunc<string[], string>
        {
                /// <summary>
                /// Only lines holding a '|' reach this, so the index is there. For "a|b|c" this
                /// yields "b".
                /// </summary>
                public override string Invoke(string[] ar) => ar[1];
        }

        private sealed class PipeSplitter : FSharpFunc<string, string[]>
        {
                public override string[] Invoke(string c) => c.Split("|".ToCharArray());
        }

        private sealed class ContentFileWriter : FSharpFunc<StreamWriter, FSharpAsync<Unit>>
        {
                private readonly string url;
                private readonly string json;

                internal ContentFileWriter(string url, string json)
                {
                        this.url = url;
                        this.json = json;
                }

                public override FSharpAsync<Unit> Invoke(StreamWriter writer)
                {
                        // The url and the json each take a line of their own.
                        writer.WriteLine(url);
                        writer.WriteLine(json);
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
        }

        private sealed class ResultsJsonSaver : FSharpFunc<ICrawlResult, FSharpAsync<Unit>>
        {
                private readonly string url;
                private readonly ObservableCollection<ILink> source;

                internal ResultsJsonSaver(string url, ObservableCollection<ILink> source)
                {
                        this.url = url;
                        this.source = source;
                }

                /// <summary>
                /// The crawl result itself is not read. What gets saved is the link collection
                /// given to the crawl request, serialized after the crawl has finished.
                /// </summary>
                public override FSharpAsync<Unit> Invoke(ICrawlResult result)
                {
                        string json = JsonConvert.SerializeObject(source);
                        // Every site is appended to one results file beside the list.
                        string resultsFile = Path.Combine(AppData.path, "TheGreatList.results.txt");
                        // AppendText opens the file as soon as this runs, and Using disposes the
                        // writer after ContentFileWriter completes. Each site so adds two lines:
                        // its URL, then its JSON.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<StreamWriter, Unit>(File.AppendText(resultsFile), new ContentFileWriter(url, json));
                }
        }

        /// <summary>
        /// Crawls one URL. Each session gets its own collection and cancellation source, so nothing
        /// carries over between sites.
        /// </summary>
        private sealed class SpiderSession : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
                private readonly string url;

                internal SpiderSession(string url)
                {
                        this.url = url;
                }

                public override FSharpAsync<Unit> Invoke(Unit unitVar)
                {
                        Console.WriteLine("Spider " + url);
                        var cts = new System.Threading.CancellationTokenSource();
                        var source = new ObservableCollection<ILink>();
                        // This same collection is handed to ResultsJsonSaver below, so the saved
                        // JSON is whatever it holds once the crawl completes.
                        var req = Crawler.createCrawlRequest(source, url, cts, new string[] { ".*" }, e =>
                        {
                        });
                        // Bind passes the finished crawl result to ResultsJsonSaver, so the JSON
                        // is written only after the crawl task completes.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<ICrawlResult, Unit>(TheGreatLink.getResults(url, req), new ResultsJsonSaver(url, source));
                }
        }

        private sealed class ErrorLineWriter : FSharpFunc<StreamWriter, FSharpAsync<Unit>>
        {
                private readonly string url;
                private readonly Exception error;

                internal ErrorLineWriter(string url, Exception error)
                {
                        this.url = url;
                        this.error = error;
                }

                public override FSharpAsync<Unit> Invoke(StreamWriter writer)
                {
                        // Each entry takes a line of its own.
                        writer.WriteLine(url + " : " + error.Message);
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
        }

        private sealed class SpiderErrorHandler : FSharpFunc<Exception, FSharpAsync<Unit>>
        {
                private readonly string url;

                internal SpiderErrorHandler(string url)
                {
                        this.url = url;
                }

                public override FSharpAsync<Unit> Invoke(Exception error)
                {
                        // The error file path is relative, so it lands in the process's current
                        // directory, unlike the list and results files under AppData.path.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<StreamWriter, Unit>(File.AppendText("spiderError.txt"), new ErrorLineWriter(url, error));
                }
        }

        private sealed class UrlSpider : FSharpFunc<string, FSharpAsync<Unit>>
        {
                public override FSharpAsync<Unit> Invoke(string url)
                {
                        // The Delay puts the whole session inside the try, including starting the
                        // crawl and saving its results. A failure for one URL is logged and the
                        // loop carries on with the next.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.TryWith<Unit>(
                                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SpiderSession(url)),
                                new SpiderErrorHandler(url));
                }
        }

        private sealed class LinkListLoader : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
                public override FSharpAsync<Unit> Invoke(Unit unitVar)
                {
                        string[] lines = File.ReadAllLines(Path.Combine(AppData.path, "TheGreatList.txt"));
                        // Map is lazy, so each line is split only when the loop reaches it. Lines
                        // without a '|', such as blank ones, are passed over.
                        IEnumerable<string> urls = SeqModule.Map<string[], string>(new SecondPartSelector(), SeqModule.Map<string, string[]>(new PipeSplitter(), SeqModule.Filter<string>(FSharpFunc<string, bool>.FromConverter(line => line.Contains("|")), lines)));
                        // For awaits each UrlSpider async before taking the next URL, so sites are
                        // crawled strictly in list order and never in parallel.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.For<string>(urls, new UrlSpider());
                }
        }
  }
}
