/*
 * Holds a schedule's start and end times as two settable values.
 */
using System;

namespace Renranex.Lib
{
    [Serializable]
    public class DownloadSchedule : IDownloadSchedule
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
