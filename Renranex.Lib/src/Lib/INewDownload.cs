/*
 * A started download: a WPF BitmapSource icon, the actual file, start time, its IDownloadInfo, an
 * optional schedule and a cancellation token.
 */
using System;
using System.Threading;
using System.Windows.Media.Imaging;


namespace Renranex.Lib;

public interface INewDownload
{
    BitmapSource     Icon { get; }
    String           ActualFile { get; }
    DateTime         StartedOn { get; }
    IDownloadInfo    DownloadInfo { get; }
    bool             IsScheduled { get; }
    IDownloadSchedule DownloadSchedule { get; }
    CancellationToken CancelToken { get; }
}
