/*
 * Tracks the live state of one download and derives progress figures from it for a bound view.
 * Writers set DownloadedSize as bytes arrive; that setter recomputes the percentage and calls
 * Refresh, which recomputes speed from the stopwatch and raises change notices for every derived
 * figure, while RemainingTime is recomputed on each read. The stopwatch, the part list and the
 * schedule are created once in the constructor and handed to whoever reads them. Speed and
 * remaining time count only bytes past InitialSize, whereas the percentage counts all downloaded
 * bytes against ExpectedSize.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Renranex.Lib
{
    [Serializable]
    public class DownloadInfo : IDownloadInfo
    {
        internal string url;
        internal CancellationTokenSource cancelSource;
        internal bool inProgress;
        internal int percentCompleted;
        internal long expectedSize;
        internal Renranex.IO.DownloadStatus downStat;
        internal long downloadedSize;
        internal long initialSize;
        internal bool isDownloaded;
        internal string targetFileForUser;
        internal string targetFile;
        internal double downloadSpeedKbPerSec;
        internal bool isScheduled;
        internal IDownloadSchedule downloadSchedule;
        internal System.IO.FileStream targetStream;
        internal List<IDownloadInfo> targetFileParts;
        /// <summary>
        /// Created stopped, so elapsed time stays zero and speed stays 0 until some caller starts
        /// it.
        /// </summary>
        internal System.Diagnostics.Stopwatch stopWatch;

        /// <summary>
        /// A download of url that has not started, with no parts and an empty schedule.
        /// </summary>
        public DownloadInfo(string url)
        {
            this.url = url;
            this.downStat = Renranex.IO.DownloadStatus.NotStarted;
            this.stopWatch = new System.Diagnostics.Stopwatch();
            this.targetFileParts = new List<IDownloadInfo>();
            this.downloadSchedule = new DownloadSchedule();
        }

        /// <summary>
        /// Returns the whole-number share of expectedSize already downloaded, or 0 when nothing is
        /// downloaded or the size is unknown (zero or negative). Example: 512 of 2048 bytes gives
        /// 0.25, times 100, so 25. Convert.ToInt32 rounds to nearest with ties to even, and the
        /// result can pass 100 if more bytes arrive than expected.
        /// </summary>
        internal int computePercentCompletion(long downloadedSize, long expectedSize)
        {
            if (downloadedSize == 0L || expectedSize <= 0L)
                return 0;
            double percent = Convert.ToDouble(downloadedSize) / Convert.ToDouble(expectedSize);
            return Convert.ToInt32(percent * 100.0);
        }

        /// <summary>
        /// Gives kilobytes per second rounded to two decimals, with 1024 bytes per kilobyte.
        /// Example: 1,048,576 bytes over 4 seconds is 1024 KB / 4 = 256.0. Returns 0 before any
        /// time has elapsed, which also avoids dividing by zero.
        /// </summary>
        internal double computeDownloadSpeed(System.Diagnostics.Stopwatch sw, double downloadedSize)
        {
            if (sw.Elapsed.TotalSeconds == 0.0)
                return 0.0;

            double secs = sw.Elapsed.TotalSeconds;
            double kbs = downloadedSize / 1024.0;

            return Math.Round(kbs / secs, 2);
        }

        /// <summary>
        /// Divides the kilobytes still pending by the current speed. Example: 2048 KB expected and
        /// 1024 KB done at 256 KB/s gives 4 seconds. When speed is 0, including a rate that rounds
        /// below 0.005 KB/s, it returns one day instead of dividing by zero.
        /// </summary>
        internal TimeSpan computeRemainingTime(System.Diagnostics.Stopwatch sw, long downloadedSize, long expectedSize)
        {
            double expectedSizeInKb = Convert.ToDouble(expectedSize) / 1024.0;
            double downloadedSizeInKb = Convert.ToDouble(downloadedSize) / 1024.0;

            double downSpeed = computeDownloadSpeed(sw, Convert.ToDouble(downloadedSize));
            if (downSpeed == 0.0)
                return TimeSpan.FromDays(1.0);
            return TimeSpan.FromSeconds((expectedSizeInKb - downloadedSizeInKb) / downSpeed);
        }

        public override List<IDownloadInfo> TargetFileParts
        {
            get { return targetFileParts; }
        }

        public override bool IsScheduled
        {
            get { return isScheduled; }
            set { RaiseAndSet(ref isScheduled, value, "IsScheduled"); }
        }

        public override IDownloadSchedule DownloadSchedule
        {
            get { return downloadSchedule; }
            set { RaiseAndSet(ref downloadSchedule, value, "DownloadSchedule"); }
        }

        public override long InitialSize
        {
            get { return initialSize; }
            // Raises no change notice; set it before bytes are counted, since speed and remaining
            // time subtract it from DownloadedSize and ExpectedSize.
            set { initialSize = value; }
        }

        public override string TargetFile
        {
            get { return targetFile; }
            set { RaiseAndSet(ref targetFile, value, "TargetFile"); }
        }

        public override string TargetFileForUser
        {
            get { return targetFileForUser; }
            set { RaiseAndSet(ref targetFileForUser, value, "TargetFileForUser"); }
        }

        public override Renranex.IO.DownloadStatus DownloadStatus
        {
            get { return downStat; }
            set
            {
                // isDownloaded is derived here on every set, even when the status was unchanged,
                // and IsDownloaded is announced each time because it has no setter of its own.
                RaiseAndSet(ref downStat, value, "DownloadStatus");
                isDownloaded = downStat == Renranex.IO.DownloadStatus.Completed;
                OnPropertyChanged("IsDownloaded");
            }
        }

        public override bool IsDownloaded
        {
            get { return isDownloaded; }
        }

        public override System.Diagnostics.Stopwatch Stopwatch
        {
            get { return stopWatch; }
        }

        public override string Url
        {
            get { return url; }
        }

        public override double DownloadSpeedKbPerSec
        {
            get { return downloadSpeedKbPerSec; }
            // Any value set here is replaced on the next Refresh.
            set { downloadSpeedKbPerSec = value; }
        }

        public override bool IsSizeKnown
        {
            get { return expectedSize > 0L; }
        }

        /// <summary>
        /// Recomputed on every read. Only bytes past InitialSize count toward speed, so a resumed
        /// download is not credited with bytes it already had; the bytes it had are not pending.
        /// </summary>
        public override TimeSpan RemainingTime
        {
            get { return computeRemainingTime(stopWatch, DownloadedSize - InitialSize, expectedSize - InitialSize); }
        }

        public override string RemainingTimePretty
        {
            get { return Util.prettyTimespan(RemainingTime); }
        }

        public override string ExpectedSizePretty
        {
            get { return Util.prettySize(expectedSize); }
        }

        public override System.IO.FileStream TargetStream
        {
            get { return targetStream; }
            set { RaiseAndSet(ref targetStream, value, "TargetStream"); }
        }

        public override bool InProgress
        {
            get { return inProgress; }
            set { RaiseAndSet(ref inProgress, value, "InProgress"); }
        }

        public override CancellationTokenSource CancelSource
        {
            get { return cancelSource; }
            set { cancelSource = value; }
        }

        public override long DownloadedSize
        {
            get { return downloadedSize; }
            set
            {
                RaiseAndSet(ref downloadedSize, value, "DownloadedSize");
                // The percentage is recomputed only here, so it reflects the ExpectedSize in
                // effect at the last DownloadedSize write.
                percentCompleted = computePercentCompletion(downloadedSize, expectedSize);
                // Refresh runs even when the value was unchanged, so each write also recomputes
                // speed and re-raises DownloadedSize.
                Refresh();
            }
        }

        public override long ExpectedSize
        {
            get { return expectedSize; }
            set
            {
                RaiseAndSet(ref expectedSize, value, "ExpectedSize");
                OnPropertyChanged("IsSizeKnown");
                OnPropertyChanged("ExpectedSizePretty");
            }
        }

        public override int PercentCompleted
        {
            get { return percentCompleted; }
        }

        public override void Refresh()
        {
            downloadSpeedKbPerSec = computeDownloadSpeed(stopWatch, Convert.ToDouble(DownloadedSize - InitialSize));
            OnPropertyChanged("PercentCompleted");
            OnPropertyChanged("DownloadSpeedKbPerSec");
            OnPropertyChanged("RemainingTime");
            OnPropertyChanged("RemainingTimePretty");
            OnPropertyChanged("DownloadedSize");
        }
    }
}
