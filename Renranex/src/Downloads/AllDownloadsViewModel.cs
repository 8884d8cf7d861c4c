/*
 * Keeps the observable list of downloads that the download views bind to, and reacts to hub
 * messages that add, stop, resume or clear downloads. Two kinds of download both pass through
 * OnNewDownload: new ones from the hub and those restored by Load. OnNewDownload drops duplicates,
 * saves the entry to the database and puts it at the top of the list. A one-minute dispatcher
 * timer starts or stops each download whose scheduled window has opened or closed.
 */
using System;
using Renranex.Lib;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Renranex.Msg;

namespace Renranex.Downloads
{
    internal class AllDownloadsViewModel : NotifyBase
    {
        private DispatcherTimer downloadScheduler;
        private string downloadUrl;
        private IDisposable newSub;
        private bool isDownloadListEmpty;

        public AllDownloadsViewModel()
        {
            // Set here because the list starts empty and CollectionChanged only fires on later
            // changes.
            this.IsDownloadListEmpty = true;
            this.AllDownloads = new ObservableCollection<FileDownload>();
            this.AllDownloads.CollectionChanged += (sender, arg) => this.IsDownloadListEmpty = !this.AllDownloads.Any<FileDownload>();
            // Only the INewDownload subscription is kept in newSub; the return values of the other
            // three subscriptions are not stored.
            this.newSub = Hub.listenOnDispatcher<INewDownload>(new Action<INewDownload>(this.OnNewDownload));
            Hub.listenOnDispatcher<CancelAllDownloadMsg>(new Action<CancelAllDownloadMsg>(this.OnCancelAllDownloads));
            Hub.listenOnDispatcher<ResumeAllDownloadMsg>(new Action<ResumeAllDownloadMsg>(this.OnResumeAllDownloads));
            Hub.listenOnDispatcher<ClearCompletedDownloadMsg>(new Action<ClearCompletedDownloadMsg>(this.OnClearListCommand));

                this.QuickDownload = new QuickDownload();
                this.QuickDownload.StopClipboardMonitoring();

            this.downloadScheduler = new DispatcherTimer() { IsEnabled = true };
            this.downloadScheduler.Interval = TimeSpan.FromMinutes(1.0);
            // On each tick, a download past its start time is resumed. A download is stopped for
            // being past its stop time only when the start check fails, so the start check wins
            // when both hold.
            this.downloadScheduler.Tick += (sender, arg) =>
            {
                foreach (FileDownload allDownload in this.AllDownloads)
                {
                    if (allDownload.IsOverDownloadStartTime)
                        ((ICommand)allDownload.ResumeDownloadCommand).Execute(null);
                    else if (allDownload.IsOverDownloadStopTime)
                        ((ICommand)allDownload.StopDownloadCommand).Execute(null);
                }
            };
        }

        public ObservableCollection<FileDownload> AllDownloads { get; private set; }

        public QuickDownload QuickDownload { get; private set; }
        public bool IsDownloadListEmpty
        {
            get
            {
                return this.isDownloadListEmpty;
            }
            set
            {
                this.RaiseAndSet<bool>(ref this.isDownloadListEmpty, value, nameof(IsDownloadListEmpty));
            }
        }

        public void Load()
        {
            DownloadInfo[] allDownloads = DownloadInfoModule.getDownloads();
            foreach (DownloadInfo downloadInfo in allDownloads)
            {
                // Each stored record is wrapped as an INewDownload with its file icon and no
                // cancellation, so restored and newly requested downloads share one path.
                IDownloadInfo info = downloadInfo;
                BitmapSource icon = FileContent.getIcon(Path.GetFileName(info.TargetFile));
                INewDownload file = HubMessages.createNewDownload(info, icon, CancellationToken.None);
                this.OnNewDownload(file);
            }
            // Passes only the bare file names, without directories, of every download just
            // restored.
            Download.cleanupExtraFiles(allDownloads.Select<DownloadInfo, string>(d => Path.GetFileName(d.TargetFile)).ToArray<string>());
        }

        private async void OnCancelAllDownloads(CancelAllDownloadMsg obj)
        {
            // Works on a snapshot so that downloads removed from the list during the awaits don't
            // break the loop. With a 500 ms wait before each item, ten downloads take about five
            // seconds.
            foreach (FileDownload download in this.AllDownloads.ToArray<FileDownload>())
            {
                await Task.Delay(500);

                // Status is read after the wait, so only downloads still running at that moment
                // are stopped.
                if (download.DownloadStatus == Renranex.IO.DownloadStatus.InProgress)
                    ((ICommand)download.StopDownloadCommand).Execute(null);
            }
        }

        private void OnClearListCommand(ClearCompletedDownloadMsg obj)
        {
            // ToList materializes the completed downloads first, because removing from
            // AllDownloads while the Where query enumerates it would throw. Each one is deleted
            // from the database before it leaves the list.
            foreach (FileDownload allDownload in this.AllDownloads.Where<FileDownload>(f => f.IsDownloaded).ToList<FileDownload>())
            {
                DownloadInfoModule.deleteFromDb(allDownload);
                this.AllDownloads.Remove(allDownload);
            }
        }

        private void OnNewDownload(INewDownload msg)
        {
            // Duplicates are matched on TargetFileForUser, or on TargetFile while the download has
            // no user file yet (a scheduled one); a second request for the same file is ignored
            // and not saved.
            var existingDownload = this.AllDownloads.FirstOrDefault( f=>msg.DownloadInfo.TargetFileForUser == null ? f.TargetFile == msg.DownloadInfo.TargetFile : f.TargetFileForUser == msg.DownloadInfo.TargetFileForUser);
            if (existingDownload != null)
                return;

            // Saved before insertion. Inserting at index 0 keeps the newest first, and the
            // callback lets the FileDownload remove itself from this list.
            DownloadInfoModule.saveToDb(msg.DownloadInfo);
            FileDownload download = new FileDownload(msg, d => this.AllDownloads.Remove(d));
            this.AllDownloads.Insert(0, download);
            // Full licenses stop here; the parallel-download check below runs only in Lite mode.
            if (!License.get().IsLite)
                return;

            // When three or more downloads are in progress, a one-shot timer stops this new
            // download 30 seconds later. The timer stops itself on its first tick.
            if (this.AllDownloads.Count<FileDownload>(d => d.DownloadStatus == Renranex.IO.DownloadStatus.InProgress) >= 3)
            {
                DispatcherTimer t = new DispatcherTimer() { IsEnabled = true, Interval = TimeSpan.FromSeconds(30.0) };
                t.Tick += (sender, arg) => {
                    t.Stop();
                    Log.warn("Only 2 parallel downloads are not allowed in LITE mode");
                    ((ICommand)download.StopDownloadCommand).Execute(null);
                };
            }
        }

        private async void OnResumeAllDownloads(ResumeAllDownloadMsg obj)
        {
            // Snapshot plus 500 ms spacing, as in cancel; only downloads in Interrupted or ManuallyStopped state
            // are resumed.
            foreach (FileDownload download in this.AllDownloads.ToArray<FileDownload>())
            {
                await Task.Delay(500);

                if (download.DownloadStatus == Renranex.IO.DownloadStatus.Interrupted || download.DownloadStatus == Renranex.IO.DownloadStatus.ManuallyStopped)
                    ((ICommand)download.ResumeDownloadCommand).Execute(null);
            }
        }
    }
}
