using System;

namespace Renranex.Lib;

/// <summary>
/// Schedules work for <see cref="IDownloadInfo"/>
/// </summary>
public interface IDownloadSchedule
{
    /// <summary>
    /// The time window in which a scheduled download runs.
    /// </summary>
    DateTime StartTime { get; set; }
    DateTime EndTime { get; set; }
}
