using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Renranex.Startup;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Renranex.Lib
{
    /// <summary>
    ///   Web crawler code, the twin of Ftp: it reads a folder listing page and adds a link for each
    ///   entry below it.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Crawler
    {
        private static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> f)
        {
            return FSharpFunc<T, TResult>.FromConverter(f);
        }

        public static ICrawlRequest createCrawlRequest(ObservableCollection<ILink> target, string url, CancellationTokenSource tokenSource, string[] filters, Action<string> onFileFound)
        {
            return new CrawlRequest(target, url, filters, tokenSource, tokenSource.Token, onFileFound);
        }

        /// <summary>
        /// Like Ftp.crawlAsync, a failure does not fault the Task: it comes back as an empty result
        /// carrying the message.
        /// </summary>
        public static Task<ICrawlResult> crawlAsync(ICrawlRequest req)
        {
            var result = DefaultAsyncBuilder.Delay(Fun((Unit unit) => DefaultAsyncBuilder.TryWith(
                crawlPage(req, req.ParentUrlRaw, req.TargetCollection, 1),
                Fun((Exception ex) => DefaultAsyncBuilder.Return(CrawlResult.create(new ILink[] { }, ex.Message))))));
            return FSharpAsync.StartAsTask(result, null, null);
        }

        /// <summary>
        /// Waits the configured random time, reads the page and adds its entries to target. Folders
        /// are crawled into their children while depth is below the configured crawl depth;
        /// deeper folders are crawled when they are opened.
        /// </summary>
        internal static FSharpAsync<ICrawlResult> crawlPage(ICrawlRequest req, string url, ObservableCollection<ILink> target, int depth)
        {
            return DefaultAsyncBuilder.Delay(Fun((Unit unit) =>
            {
                req.Token.ThrowIfCancellationRequested();
                var config = Config.current;
                var wait = CrawlContext.RandomSource.Next(config.RandomWait.MinMsec, config.RandomWait.MaxMsec);
                return DefaultAsyncBuilder.Bind(FSharpAsync.Sleep(wait), Fun((Unit slept) =>
                    DefaultAsyncBuilder.Bind(Html.sendGet(url, HttpCompletionOption.ResponseContentRead, null, null), Fun((Pass<HttpResponseMessage> resp) =>
                    {
                        req.Token.ThrowIfCancellationRequested();
                        if (resp is Pass<HttpResponseMessage>.Fail fail)
                            return DefaultAsyncBuilder.Return(CrawlResult.create(new ILink[] { }, fail.item));
                        var page = ((Pass<HttpResponseMessage>.Success)resp).item;
                        return DefaultAsyncBuilder.Bind(Html.getResp(page, Fun((Stream s) => s)), Fun((Stream content) =>
                        {
                            var validLinks = addLinks(req, page.RequestMessage.RequestUri, content, target);
                            page.Dispose();
                            var folders = depth < config.CrawlDepth ? validLinks.Where(l => !l.IsFile).ToArray() : new ILink[] { };
                            return DefaultAsyncBuilder.Combine(
                                DefaultAsyncBuilder.For(folders, Fun((ILink folder) =>
                                    DefaultAsyncBuilder.Bind(crawlPage(req, folder.Url, folder.Children, depth + 1), Fun((ICrawlResult r) => DefaultAsyncBuilder.Zero())))),
                                DefaultAsyncBuilder.Delay(Fun((Unit u) => DefaultAsyncBuilder.Return(CrawlResult.create(validLinks.ToArray(), "")))));
                        }));
                    }))));
            }));
        }

        /// <summary>
        /// Takes the anchors that lead below the page: the parent folder, other sites, sort links
        /// (a query) and in-page links (a fragment) are left out. An href ending in '/' is a folder.
        /// </summary>
        internal static List<ILink> addLinks(ICrawlRequest req, Uri page, Stream content, ObservableCollection<ILink> target)
        {
            var doc = new HtmlDocument();
            using (content)
            {
                doc.Load(content);
            }
            var validLinks = new List<ILink>();
            var anchors = doc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlNode>();
            foreach (var anchor in anchors)
            {
                var href = HtmlEntity.DeEntitize(anchor.GetAttributeValue("href", ""));
                if (!Uri.TryCreate(page, href, out var uri) || uri.Query != "" || uri.Fragment != "")
                    continue;
                if (!uri.AbsoluteUri.StartsWith(page.AbsoluteUri) || uri.AbsoluteUri == page.AbsoluteUri || HostIgnoreList.shouldIgnore(uri))
                    continue;
                var isFile = !uri.AbsolutePath.EndsWith("/");
                var name = Uri.UnescapeDataString(uri.Segments.Last().TrimEnd('/'));
                if (!Anchor.isValidHref(uri.LocalPath, name, req.Filters))
                    continue;
                ILink link = new Link(uri.AbsoluteUri, name, isFile, isFile ? "http/file" : "http/folder");
                link.CancelSource = req.TokenSource;
                FSharpFunc<string, Unit> onFileFound = isFile ? new Ftp.FileFoundHandler(req) : new Ftp.NoOpFileHandler();
                CrawlResult.tryAddLink(validLinks, target, Pass<ILink>.NewSuccess(link), onFileFound);
            }
            return validLinks;
        }

        /// <summary>
        /// The token is taken when the request is made, so it can still be read once the view has
        /// cancelled and disposed its source.
        /// </summary>
        [Serializable]
        private sealed record CrawlRequest(ObservableCollection<ILink> TargetCollection, string ParentUrlRaw, string[] Filters, CancellationTokenSource TokenSource, CancellationToken Token, Action<string> OnFileFound) : ICrawlRequest;
    }
}
