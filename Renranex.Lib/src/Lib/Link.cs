/*
 * Represents one node of a crawled link tree: a url with its display name, path, file flag,
 * content metadata and observable children, plus one download record made from the url at
 * construction. Most setters go through RaiseAndSet so bound views see changes; the child
 * collection has no setter and is changed in place, which ObservableCollection reports itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Renranex.Lib
{
    [Serializable]
    public class Link : ILink
    {
        internal string url;
        internal bool isFile;
        /// <summary>
        /// parent and isDownloaded have no properties here, so only code in this assembly can reach
        /// them.
        /// </summary>
        internal ILink parent;
        internal bool isCrawlInProgress;
        internal bool isDownloaded;
        internal long contentLength;
        internal ObservableCollection<ILink> children;
        internal string contentType;
        internal CancellationTokenSource cancelSource;
        internal string path;
        internal string name;
        /// <summary>
        /// Built once in the constructor from the url passed then; setting Url later does not
        /// replace it, so Download keeps the first url.
        /// </summary>
        internal IDownloadInfo download;

        /// <summary>
        /// A node with no children yet, and a download of its url.
        /// </summary>
        public Link(string url, string name, bool isFile, string contentType)
        {
            this.url = url;
            this.name = name;
            // Path starts equal to name, just as the Name setter keeps it.
            this.path = name;
            this.isFile = isFile;
            this.contentType = contentType;
            this.children = new ObservableCollection<ILink>();
            this.download = new DownloadInfo(url);
        }

        public override IDownloadInfo Download
        {
            get { return download; }
        }

        public override CancellationTokenSource CancelSource
        {
            get { return cancelSource; }
            set { RaiseAndSet(ref cancelSource, value, "CancelSource"); }
        }

        public override bool IsCrawlInProgress
        {
            get { return isCrawlInProgress; }
            set { RaiseAndSet(ref isCrawlInProgress, value, "IsCrawlInProgress"); }
        }

        public override string Name
        {
            get { return name; }
            set
            {
                RaiseAndSet(ref name, value, "Name");
                // Every Name change overwrites Path, discarding any Path set separately before.
                Path = name;
            }
        }

        public override string Path
        {
            get { return path; }
            set { RaiseAndSet(ref path, value, "Path"); }
        }

        public override string Url
        {
            get { return url; }
            set { RaiseAndSet(ref url, value, "Url"); }
        }

        public override bool IsFile
        {
            get { return isFile; }
            set { RaiseAndSet(ref isFile, value, "IsFile"); }
        }

        public override long ContentLength
        {
            get { return contentLength; }
            set { RaiseAndSet(ref contentLength, value, "ContentLength"); }
        }

        public override string ContentType
        {
            get { return contentType; }
            set { RaiseAndSet(ref contentType, value, "ContentType"); }
        }

        public override ObservableCollection<ILink> Children
        {
            get { return children; }
        }
    }
}
