using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Renranex.IO;

namespace Renranex.Lib
{
    /// <summary>
    /// The module of DownloadInfo: the end of a transfer and the saved download list.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class DownloadInfoModule
    {
        /// <summary>
        /// The transfer has finished.
        /// </summary>
        public static void stop(IDownloadInfo info)
        {
            finish(info, DownloadStatus.Completed);
        }

        /// <summary>
        /// The transfer failed; a download stopped by hand stays stopped.
        /// </summary>
        public static void interrupt(IDownloadInfo info)
        {
            if (info.DownloadStatus != DownloadStatus.ManuallyStopped)
                finish(info, DownloadStatus.Interrupted);
        }

        /// <summary>
        /// Stops the clock and sets the status; a download on the saved list is saved again.
        /// </summary>
        internal static void finish(IDownloadInfo info, DownloadStatus status)
        {
            info.Stopwatch.Stop();
            info.InProgress = false;
            info.DownloadStatus = status;
            var targetFile = info.TargetFile;
            if (Db.savedDwnCollection != null && Db.savedDwnCollection.Exists(d => d.targetFile == targetFile))
                saveToDb(info);
        }

        public static void saveToDb(IDownloadInfo info)
        {
            var targetFile = info.TargetFile;
            var saved = Db.savedDwnCollection.FindOne(d => d.targetFile == targetFile);
            Db.saveDownload(new DbDownload
            {
                id = saved == null ? 0 : saved.id,
                url = info.Url,
                targetFile = info.TargetFile,
                targetFileForUser = info.TargetFileForUser,
                targetSize = info.ExpectedSize,
                status = info.DownloadStatus,
                downloadSpeedKbPerSec = info.DownloadSpeedKbPerSec,
                downloadedOn = DateTime.Now,
                isScheduled = info.IsScheduled,
                downloadStartTime = info.DownloadSchedule.StartTime,
                downloadStopTime = info.DownloadSchedule.EndTime
            });
        }

        public static void deleteFromDb(IDownloadInfo info)
        {
            Db.deleteDownload(info.Url);
        }

        /// <summary>
        /// The saved download list; a completed download counts all its bytes as downloaded.
        /// </summary>
        public static DownloadInfo[] getDownloads()
        {
            return Db.savedDwnCollection.FindAll().Select(row =>
            {
                var info = new DownloadInfo(row.url)
                {
                    TargetFile = row.targetFile,
                    TargetFileForUser = row.targetFileForUser,
                    ExpectedSize = row.targetSize,
                    DownloadStatus = row.status,
                    DownloadSpeedKbPerSec = row.downloadSpeedKbPerSec,
                    IsScheduled = row.isScheduled
                };
                info.DownloadSchedule.StartTime = row.downloadStartTime;
                info.DownloadSchedule.EndTime = row.downloadStopTime;
                if (row.status == DownloadStatus.Completed)
                    info.DownloadedSize = row.targetSize;
                return info;
            }).ToArray();
        }
    }
}
