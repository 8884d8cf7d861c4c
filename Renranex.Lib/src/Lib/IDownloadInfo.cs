/*
 * Abstract base for one download's state, joined with NotifyBase. It covers the target and
 * user-facing file names, an open FileStream, status and progress, expected, downloaded and
 * initial sizes, speed, remaining time, a Stopwatch, a cancellation source and an optional
 * schedule. TargetFileParts holds further instances of the same type, so one download can be split
 * into separately tracked parts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Renranex.IO;


namespace Renranex.Lib;

[Serializable]
public abstract class IDownloadInfo: NotifyBase
{
    public abstract String TargetFileForUser { get; set; }
    public abstract String TargetFile { get; set; }
    public abstract List<IDownloadInfo> TargetFileParts { get;}
    public abstract FileStream TargetStream { get; set; }
    /// <summary>
    /// This is the same enum that DbDownload persists as status.
    /// </summary>
    public abstract DownloadStatus DownloadStatus { get; set; }
    public abstract bool IsDownloaded { get; }
    public abstract bool InProgress { get; set; }
    public abstract Int32 PercentCompleted { get; }
    public abstract Int64 ExpectedSize { get; set; }
    public abstract Int64 DownloadedSize { get; set; }
    public abstract Int64 InitialSize { get; set; }
    public abstract bool IsSizeKnown { get; }
    public abstract String ExpectedSizePretty { get; }
    public abstract double DownloadSpeedKbPerSec { get; set; }
    public abstract void Refresh();
    public abstract CancellationTokenSource CancelSource { get; set; }
    public abstract TimeSpan RemainingTime { get; }
    public abstract String RemainingTimePretty { get; }
    public abstract Stopwatch Stopwatch { get; }
    public abstract String Url { get; }
    public abstract Boolean IsScheduled { get; set; }
    public abstract IDownloadSchedule DownloadSchedule { get; set; }
}
