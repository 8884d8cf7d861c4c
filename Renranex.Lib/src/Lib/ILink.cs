/*
 * Abstract crawled-link node with NotifyBase notification: URL, name, content type and length,
 * file flag, path and crawl cancellation. Children nests links into a tree, and Download attaches
 * an IDownloadInfo.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Renranex.Lib;

[Serializable]
public abstract class ILink: NotifyBase
{
    public abstract String Name { get; set; }
    public abstract String Url { get; set; }
    public abstract Boolean IsFile { get; set; }
    public abstract Int64 ContentLength { get; set; }
    public abstract String ContentType { get; set; }
    public abstract ObservableCollection<ILink> Children{ get; }
    public abstract IDownloadInfo Download{ get; }
    public abstract Boolean IsCrawlInProgress { get; set; }
    public abstract CancellationTokenSource CancelSource { get; set; }
    public abstract String Path { get; set; }

}
