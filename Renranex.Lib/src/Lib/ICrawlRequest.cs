/*
 * One crawl's inputs: parent URL, filters, the ILink collection to fill, cancellation, and a
 * found-file callback.
 */
using System;
using System.Threading;
using System.Collections.ObjectModel;

namespace Renranex.Lib;

public interface ICrawlRequest
{
    ObservableCollection<ILink> TargetCollection { get; }
    String ParentUrlRaw { get;}
    String[] Filters { get; }
    CancellationTokenSource TokenSource { get; }
    CancellationToken Token { get; }
    Action<string> OnFileFound { get; }
}
