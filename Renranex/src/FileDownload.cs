/*
 * Wraps one download's state object for the download list. Most properties read and write straight
 * through to the wrapped object, and commands let the user stop, resume, restart or delete the
 * download, or open its folder. The wrapped object's PropertyChanged events drive command
 * re-evaluation, stopping the plot, and up to three automatic retries. On resume, a fresh download
 * object from Anchor.toLink replaces the wrapped one, takes back the original file paths, gets the
 * event handler moved over, and is handed to PlotInfo. removeFromList is the list's callback for
 * taking this item off; DeleteFile calls it once and then clears it.
 */
using Renranex.Lib;
using Renranex.Plot;
using LiveCharts;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SearchOption = Microsoft.VisualBasic.FileIO.SearchOption;
using Renranex.IO;
using System.Web;

namespace Renranex
{
    /// <summary>
    /// A file being downloaded
    /// </summary>
    public class FileDownload : IDownloadInfo
    {
        /// <summary>
        /// The current download state that every read goes through. ResumeDownload replaces it with
        /// a new object, so code reaches the running download only through this field.
        /// </summary>
        IDownloadInfo downloadInfo;
        /// <summary>
        /// Automatic retries since the last manual resume. FileDownload_PropertyChanged allows at
        /// most three, and OnResumeDownloadCommand resets the count to zero.
        /// </summary>
        int retryCount;
        string fileNameDisplay;
        Action<FileDownload> removeFromList;
        /// <summary>
        /// One-shot delay: an interruption starts it, and its Tick stops it before resuming, so
        /// each start gives at most one ResumeDownload about a second later.
        /// </summary>
        DispatcherTimer resumeDownloadTimer;

        /// <summary>
        /// Constructor
        /// </summary>
        public FileDownload(INewDownload msg, Action<FileDownload> removeFromList)
        {
            retryCount = 0;
            this.resumeDownloadTimer = new DispatcherTimer();
            resumeDownloadTimer.IsEnabled = false;
            resumeDownloadTimer.Interval = TimeSpan.FromMilliseconds(1000);
            resumeDownloadTimer.Tick += async (sender, arg) =>
            {
                // Stopping first keeps the timer from ticking again every second while the awaited
                // resume is still running.
                resumeDownloadTimer.Stop();
                await this.ResumeDownload();
            };

            this.removeFromList = removeFromList;
            PlotInfo = new PlotInfo(msg.DownloadInfo);
            Icon = msg.Icon;

            // Only the file-name part of msg.ActualFile is kept. ResumeDownload later passes it to
            // toLink and getIcon.
            this.ActualFile = Path.GetFileName(msg.ActualFile);

            // Long names are shortened for display. The DownloadedSize setter later replaces this
            // text with the full name of TargetFileForUser.
            FileNameDisplay = TryTrim(this.ActualFile);
            this.downloadInfo = msg.DownloadInfo;

            // This subscription is what makes status changes refresh the commands and trigger
            // retries. ResumeDownload moves it to each new object.
            this.downloadInfo.PropertyChanged += FileDownload_PropertyChanged;

            this.OpenFolderCommand = new RelayCommand(()=> { OnOpenFolderCommand(); });

            // Stop is enabled only while the status is InProgress.
            StopDownloadCommand = new RelayCommand((arg) => { return CanStop(arg); },
                                                    arg => { OnStopDownloadCommand(arg); });

            this.ResumeDownloadCommand = new RelayCommand((arg) => { return CanResume(arg); },
                                                            async (arg) => { await OnResumeDownloadCommand(arg); });

            DeleteFileCommand = new RelayCommand((arg) => { return CanDelete(arg); },
                                                arg => { OnDeleteFileCommand(arg); });

            // Restart reuses CanDelete because it deletes the files before resuming, so it is
            // allowed in the same states as delete.
            RestartDownloadCommand = new RelayCommand((arg) => { return CanDelete(arg); },
                                                       arg => { OnRestartDownloadCommand(arg); });

            // Sets the starting enabled state of all four commands from the status the download
            // already has.
            RaiseCanExecute();

            // Items created in a stopped or finished state have their plot stopped at once. Of
            // these states, only Interrupted is also handled later, in
            // FileDownload_PropertyChanged.
            if (this.DownloadStatus == DownloadStatus.Interrupted ||
                this.DownloadStatus == DownloadStatus.ManuallyStopped ||
                this.DownloadStatus == DownloadStatus.Completed)
            {
                this.PlotInfo.Stop();
            }
        }

        public string ActualFile
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads come from the wrapped download, which after a resume holds the source
        /// ResumeDownload created. Assignments here change nothing.
        /// </summary>
        public override CancellationTokenSource CancelSource
        {
            get
            {
                return downloadInfo.CancelSource;
            }
            set
            {
                //not supposed to be used
            }
        }

        /// <summary>
        /// Compares times of day only, dropping the date and any fraction of a second. With a start
        /// of 22:00:00, a time of 23:15:10 gives true and 22:00:00 itself gives false, because the
        /// test is strictly greater. Unscheduled downloads give false.
        /// </summary>
        public bool IsOverDownloadStartTime
        {
            get
            {
                if(this.IsScheduled)
                {
                    var startTime = new TimeSpan(this.DownloadSchedule.StartTime.Hour, this.DownloadSchedule.StartTime.Minute, this.DownloadSchedule.StartTime.Second);

                    var ret = (new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second) > startTime);
                    return ret;

                }
                return false;
            }
        }

        /// <summary>
        /// Same time-of-day test against the end time. An end of 06:00:00 gives false from midnight
        /// through 06:00:00 and true after it, until midnight.
        /// </summary>
        public bool IsOverDownloadStopTime
        {
            get
            {
                if (this.IsScheduled)
                {
                    var endTime = new TimeSpan(this.DownloadSchedule.EndTime.Hour, this.DownloadSchedule.EndTime.Minute, this.DownloadSchedule.EndTime.Second);
                    var ret = (new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second) > endTime);
                    return ret;

                }
                return false;
            }
        }


        /// <summary>
        /// For the graph
        /// </summary>
        public ChartValues<double> ChartValues
        {
            get;
            private set;
        }

        /// <summary>
        /// DeleteFileCommand
        /// </summary>
        public RelayCommand DeleteFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// DownloadedSize
        /// </summary>
        public override long DownloadedSize
        {
            get
            {
                return this.downloadInfo.DownloadedSize;
            }
            set
            {
                this.downloadInfo.DownloadedSize = value;
                // Each value raised below is read from the wrapped download, so one size change
                // raises all of them for the bindings.
                OnPropertyChanged("DownloadedSize");
                OnPropertyChanged("PercentCompleted");
                OnPropertyChanged("DownloadSpeedKbPerSec");
                OnPropertyChanged("RemainingTime");
                OnPropertyChanged("RemainingTimePretty");
                OnPropertyChanged("IsDownloaded");
                // On every size update, this replaces the trimmed constructor text with the
                // untrimmed file name of the user-facing file.
                FileNameDisplay = Path.GetFileName(this.downloadInfo.TargetFileForUser);
            }
        }

        public override long InitialSize
        {
            get
            {
                return this.downloadInfo.InitialSize;
            }
            set
            {
                this.downloadInfo.InitialSize = value;
            }
        }

        public override double DownloadSpeedKbPerSec
        {
            get
            {
                return this.downloadInfo.DownloadSpeedKbPerSec;
            }
            set
            {
                this.downloadInfo.DownloadSpeedKbPerSec = value;
            }
        }

        public override DownloadStatus DownloadStatus
        {
            get
            {
                return this.downloadInfo.DownloadStatus;
            }
            set
            {
                this.downloadInfo.DownloadStatus = value;
            }
        }

        /// <summary>
        /// ExpectedSize
        /// </summary>
        public override long ExpectedSize
        {
            get
            {
                return this.downloadInfo.ExpectedSize;
            }
            set
            {
                this.downloadInfo.ExpectedSize = value;
                // Whether the size is known and the pretty size text both follow from the expected
                // size, so they are raised together.
                OnPropertyChanged("ExpectedSize");
                OnPropertyChanged("IsSizeKnown");
                OnPropertyChanged("ExpectedSizePretty");
            }
        }

        public override string ExpectedSizePretty
        {
            get
            {
                return this.downloadInfo.ExpectedSizePretty;
            }
        }

        /// <summary>
        /// FileName
        /// </summary>
        public string FileNameDisplay
        {
            get
            {
                return fileNameDisplay;
            }

            set
            {
                RaiseAndSet(ref fileNameDisplay, value, "FileNameDisplay");
            }
        }

        /// <summary>
        /// Icon
        /// </summary>
        public BitmapSource Icon
        {
            get;
            private set;
        }

        public override bool InProgress
        {
            get
            {
                return this.downloadInfo.InProgress;
            }
            set
            {
                this.downloadInfo.InProgress = value;
                OnPropertyChanged("InProgress");
            }
        }

        public override bool IsDownloaded
        {
            get
            {
                return this.downloadInfo.IsDownloaded;
            }
        }

        public override bool IsSizeKnown
        {
            get
            {
                return this.downloadInfo.IsSizeKnown;
            }
        }

        /// <summary>
        /// OpenFolderCommand
        /// </summary>
        public ICommand OpenFolderCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// PercentCompleted
        /// </summary>
        public override int PercentCompleted
        {
            get
            {
                return this.downloadInfo.PercentCompleted;
            }
        }

        /// <summary>
        /// PlotInfo
        /// </summary>
        public PlotInfo PlotInfo
        {
            get;
            private set;
        }

        public override TimeSpan RemainingTime
        {
            get
            {
                return this.downloadInfo.RemainingTime;
            }
        }

        public override string RemainingTimePretty
        {
            get
            {
                return this.downloadInfo.RemainingTimePretty;
            }
        }

        /// <summary>
        /// ResumeDownloadCommand
        /// </summary>
        public RelayCommand ResumeDownloadCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// RestartDownloadCommand
        /// </summary>
        public RelayCommand RestartDownloadCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// ShortDescription
        /// </summary>
        public string ShortDescription
        {
            get
            {
                // Rebuilt on each read. FileDownload_PropertyChanged raises this property on every
                // change of the wrapped download.
                string downloadedToPrint = Util.prettySize(this.downloadInfo.DownloadedSize);
                string sizePretty = this.downloadInfo.ExpectedSizePretty;
                int percent = this.downloadInfo.PercentCompleted;

                return string.Format("Downloaded {0}%, {1} of {2}", percent, downloadedToPrint, sizePretty);
            }
        }

        /// <summary>
        /// SpeedDescription
        /// </summary>
        public string SpeedDescription
        {
            get
            {
                if (this.IsScheduled && this.downloadInfo.DownloadStatus == DownloadStatus.NotStarted)
                {
                    return "File will be downloaded at " + DownloadSchedule.StartTime.ToShortTimeString();
                }
                else if(this.downloadInfo.DownloadStatus == DownloadStatus.Interrupted)
                {
                    // These branches are checked in order, so a scheduled download whose status is
                    // NotStarted shows its start time before any speed text.
                    return string.Format("Download interrupted, {0} KB/sec", this.downloadInfo.DownloadSpeedKbPerSec);
                }
                else if (this.DownloadStatus == DownloadStatus.ManuallyStopped)
                {
                    return string.Format("Download manually stopped, {0} KB/sec", this.downloadInfo.DownloadSpeedKbPerSec);
                }
                else if (this.downloadInfo.DownloadStatus == DownloadStatus.Completed)
                {
                    return string.Format("Download completed, {0} KB/sec", this.downloadInfo.DownloadSpeedKbPerSec);
                }
                else
                {
                    // Any other status, including InProgress and an unscheduled NotStarted, shows
                    // remaining time and speed.
                    return string.Format("{0} remaining, {1} KB/sec", this.downloadInfo.RemainingTimePretty, this.downloadInfo.DownloadSpeedKbPerSec);
                }
            }
        }

        /// <summary>
        /// StopDownloadCommand
        /// </summary>
        public RelayCommand StopDownloadCommand
        {
            get;
            private set;
        }

        public override Stopwatch Stopwatch
        {
            get
            {
                return this.downloadInfo.Stopwatch;
            }
        }

        public override string TargetFile
        {
            get
            {
                return this.downloadInfo.TargetFile;
            }
            set
            {
                this.downloadInfo.TargetFile = value;
            }
        }

        public override string TargetFileForUser
        {
            get
            {
                return this.downloadInfo.TargetFileForUser;
            }
            set
            {
                this.downloadInfo.TargetFileForUser = value;
            }
        }

        public override List<IDownloadInfo> TargetFileParts
        {
            get
            {
                return this.downloadInfo.TargetFileParts;
            }
        }

        public override FileStream TargetStream
        {
            get
            {
                return downloadInfo.TargetStream;
            }
            set
            {
                this.downloadInfo.TargetStream = value;
            }
        }

        public override string Url
        {
            get
            {
                return this.downloadInfo.Url;
            }
        }

        public override bool IsScheduled
        {
            get
            {
                return this.downloadInfo.IsScheduled;
            }
            set
            {
                this.downloadInfo.IsScheduled = value;
            }
        }

        public override IDownloadSchedule DownloadSchedule
        {
            get
            {
                return this.downloadInfo.DownloadSchedule;
            }
            set
            {
                this.downloadInfo.DownloadSchedule = value;
            }
        }

        public override void Refresh()
        {
            this.downloadInfo.Refresh();
        }


        bool CanDelete(object arg)
        {
            // Allowed only once the download is Completed, Interrupted or ManuallyStopped; never
            // while it is running or not yet started.
            return (this.downloadInfo.DownloadStatus == DownloadStatus.Completed ||
                    this.downloadInfo.DownloadStatus == DownloadStatus.Interrupted ||
                    this.downloadInfo.DownloadStatus == DownloadStatus.ManuallyStopped);
        }

        bool CanResume(object arg)
        {
            // Interrupted downloads can resume only when the URL begins with "http", which also
            // covers "https". A manually stopped download can resume whatever its scheme.
            bool ret = (this.Url.StartsWith("http") &&
                    this.downloadInfo.DownloadStatus == DownloadStatus.Interrupted)
                    ||
                    (this.downloadInfo.DownloadStatus == DownloadStatus.ManuallyStopped);

            return ret;
        }

        bool CanStop(object arg)
        {
            return this.downloadInfo.DownloadStatus == DownloadStatus.InProgress;
        }

        void FileDownload_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only status changes re-check the commands and may schedule a retry. The three
            // description notifications below go out for every property change.
            if (e.PropertyName == "DownloadStatus")
            {
                this.RaiseCanExecute();

                if (this.downloadInfo.DownloadStatus == DownloadStatus.Interrupted)
                {
                    this.PlotInfo.Stop();
                    if (retryCount < 3) //interrupted downloads can be automatically scheduled for later retry
                    {
                        // With a limit of three, the fourth interruption after a manual resume
                        // gets no automatic retry and waits for the user.
                        retryCount++;
                        resumeDownloadTimer.Start();
                    }
                }
            }

            // These are computed from several values of the wrapped download, so they are raised
            // for any of its changes.
            this.OnPropertyChanged("ShortDescription");
            this.OnPropertyChanged("SpeedDescription");
            this.OnPropertyChanged("PercentCompleted");
        }

        async void OnRestartDownloadCommand(object obj)
        {
            if(MessageBox.Show("Are you sure you want to start all over again with this download?", "Please confirm", MessageBoxButton.YesNo, MessageBoxImage.Hand)
                                    == MessageBoxResult.Yes)
            {
                // The files go, but the item stays on the list, as the resume runs on this instance.
                var removeFromList = this.removeFromList;
                // DeleteFile calls removeFromList and then sets it to null. A no-op is swapped in
                // so the item stays listed, and the saved delegate is put back afterwards so a
                // later delete can still remove the item.
                this.removeFromList = d => { };
                this.DeleteFile();
                this.removeFromList = removeFromList;
                // The resume runs on the same file paths that the delete has just emptied.
                await this.OnResumeDownloadCommand(obj);
            }
        }

        void OnDeleteFileCommand(object obj)
        {
            if (MessageBox.Show("Are you sure you want to delete this file?", "Please confirm", MessageBoxButton.YesNo, MessageBoxImage.Hand)
                        == MessageBoxResult.Yes)
            {
                // The database record is removed before the files; the item leaves the list inside
                // DeleteFile.
                DownloadInfoModule.deleteFromDb(this);
                this.DeleteFile();
            }
        }

        private void DeleteFile()
        {
            // A pending automatic resume must not bring the deleted files back.
            resumeDownloadTimer.Stop();
            // Part files go first, then the target file and the user-facing file. Each delete
            // checks that the file exists, so files that are already gone are skipped.
            foreach (var filePart in this.TargetFileParts)
            {
                if (File.Exists(filePart.TargetFile))
                {
                    File.Delete(filePart.TargetFile);
                }
            }

            if (File.Exists(this.TargetFile))
                FileSystem.DeleteFile(this.TargetFile);

            if (File.Exists(this.TargetFileForUser))
                FileSystem.DeleteFile(this.TargetFileForUser);

            // The list callback runs once; clearing it afterwards drops this item's hold on it.
            this.removeFromList(this);
            this.removeFromList = null;
        }

        void OnOpenFolderCommand()
        {
            // Opens the folder that holds the user-facing file, through the shell's open verb,
            // rather than the file itself.
            string targetFolder = Path.GetDirectoryName(this.TargetFileForUser);
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = targetFolder,
                UseShellExecute = true,
                Verb = "open"
            };

            Process.Start(startInfo);
        }

        private async Task OnResumeDownloadCommand(object arg)
        {
            // A pending automatic resume is replaced by this one.
            resumeDownloadTimer.Stop();
            // A manual resume starts the retry allowance over, so three more automatic retries
            // become possible.
            retryCount = 0;
            await this.ResumeDownload();
        }

        async Task ResumeDownload()
        {
            // Detaching from the old object first keeps its later events from reaching this item
            // once the object is replaced.
            this.downloadInfo.PropertyChanged -= FileDownload_PropertyChanged;

            string filePath = downloadInfo.TargetFile;
            string filePathForUser = downloadInfo.TargetFileForUser;

            var tokenSource = new CancellationTokenSource();
            // toLink receives the original URL and file name with a fresh token source. Both the
            // source and its token go to the new download.
            var link = Anchor.toLink(downloadInfo.Url, ActualFile, tokenSource, tokenSource.Token);
            this.downloadInfo = link.Download;
            // The new download gets new default paths from toLink, so the original paths are
            // copied back so that it continues the same files.
            this.downloadInfo.TargetFileForUser = filePathForUser;
            this.downloadInfo.TargetFile = filePath;
            this.downloadInfo.PropertyChanged += FileDownload_PropertyChanged;
            // From here on, the CancelSource property returns this new source.
            this.downloadInfo.CancelSource = tokenSource;
            // PlotInfo is given the new object before Start below, so the plot follows the
            // download that is about to run.
            this.PlotInfo.DownloadInfo = this.downloadInfo;

            var icon = FileContent.getIcon(ActualFile);

            PlotInfo.Start();

            // this.TargetFile now reads the restored path. A non-empty problem text is logged, and
            // nothing is rethrown.
            var downloadProblem = await ParallelDownload.resumeHttpDownload(this.TargetFile, link, icon, this.downloadInfo.CancelSource, this.downloadInfo.CancelSource.Token);

            if (!string.IsNullOrWhiteSpace(downloadProblem))
            {
                await Log.error(downloadProblem);
            }
        }

        void OnStopDownloadCommand(object arg)
        {
            // The plot stops before the stop request goes to ParallelDownload.
            this.PlotInfo.Stop();
            ParallelDownload.manualStop(this.downloadInfo);
        }

        void RaiseCanExecute()
        {
            Action a = () =>
            {
                DeleteFileCommand.RaiseCanExecuteChanged();
                ResumeDownloadCommand.RaiseCanExecuteChanged();
                StopDownloadCommand.RaiseCanExecuteChanged();
                RestartDownloadCommand.RaiseCanExecuteChanged();
            };
            // InvokeAsync queues the refresh on the application dispatcher, so callers on any
            // thread return at once and the UI thread updates the commands.
            Application.Current.Dispatcher.InvokeAsync(a);
        }

        string TryTrim(string actualFile)
        {
            // A 60-character name keeps its first 10 characters, then " ... ", then the 40
            // characters from index 20 on, giving 55 characters. Names of 50 characters or fewer
            // are returned unchanged.
            if (actualFile.Length > 50)
            {
                var first = 15;
                var firstPart = actualFile.Substring(0, first - 5);
                var secondPart = actualFile.Substring(first + 5);
                return firstPart + " ... " + secondPart;
            }
            else
            {
                return actualFile;
            }

        }
    }
}
