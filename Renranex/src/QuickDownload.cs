/*
 * Drives a quick-download box. A one-second timer polls the clipboard, and when new text starting
 * with http or ftp appears, it puts the normalized URI into DownloadUrl. Setting DownloadUrl
 * re-checks DownloadFromUrlCommand, which is enabled only for text that parses as an absolute URI.
 * Running the command reads the download path, sends a HEAD request for the file name, builds a
 * link and starts a parallel download into that folder. IsAboutToStart marks the wait for the
 * server's reply.
 */
using Renranex.Lib;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Renranex
{
    /// <summary>
    /// Starts a download straight from a url, picking up links copied to the clipboard
    /// </summary>
    public class QuickDownload : NotifyBase
    {
        string downloadUrl;
        bool isAboutToStart;
        /// <summary>
        /// The last clipboard text seen, so each distinct copy is handled once even though the
        /// timer keeps ticking.
        /// </summary>
        string lastCopiedText;
        DispatcherTimer clipboardMon;

        /// <summary>
        /// Constructor
        /// </summary>
        public QuickDownload()
        {
            isAboutToStart = false;
            this.clipboardMon = new DispatcherTimer();
            // Polling begins as soon as the object exists and runs once a second until
            // StopClipboardMonitoring.
            clipboardMon.IsEnabled = true;
            clipboardMon.Interval = TimeSpan.FromMilliseconds(1000);
            clipboardMon.Tick += Throttle_Tick;

            DownloadFromUrlCommand = new RelayCommand((arg) => { return CanDownloadFromUrl(arg); },
                                                       async (arg) => { await OnDownloadFromUrlCommand(); });
        }

        /// <summary>
        /// DownloadFromUrlCommand
        /// </summary>
        public RelayCommand DownloadFromUrlCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// DownloadUrl
        /// </summary>
        public string DownloadUrl
        {
            get
            {
                return downloadUrl;
            }
            set
            {
                RaiseAndSet(ref downloadUrl, value, "DownloadUrl");
                // Raised after the value is stored, so CanDownloadFromUrl checks the new URL.
                DownloadFromUrlCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsAboutToStart
        {
            get
            {
                return isAboutToStart;
            }
            set
            {
                RaiseAndSet(ref isAboutToStart, value, "IsAboutToStart");
                // IsReadyToDownload is derived from this flag, so it is raised on every change.
                OnPropertyChanged("IsReadyToDownload");
            }
        }

        public bool IsReadyToDownload
        {
            get
            {
                return !IsAboutToStart;
            }
        }

        bool CanDownloadFromUrl(object arg)
        {
            try
            {
                // Null, empty and relative text all throw here, and the throw disables the
                // command.
                new Uri(DownloadUrl);
                return true;
            }
            catch
            {
                return false;
            }
        }

        async Task OnDownloadFromUrlCommand()
        {
            try
            {
                var downloadPath = Renranex.Lib.Config.getDownloadPath();

                if (downloadPath.IsValid)
                {
                    // The flag is set during the HEAD request and cleared before the transfer, so
                    // it covers only the wait for the server.
                    IsAboutToStart = true;

                    var tokenSource = new CancellationTokenSource();
                    var head = await Html.sendHttpHeadAsync(DownloadUrl, tokenSource.Token);
                    var icon = FileContent.getIcon(head.FileName);
                    // One token source serves both the link and the download, so cancelling it
                    // reaches both.
                    var link = Anchor.toLink(DownloadUrl, head.FileName, tokenSource, tokenSource.Token);

                    // When toLink gives no link, the command ends without a download or a log
                    // entry.
                    if (link != null)
                    {
                        // The file name comes from the HEAD reply, not from the URL.
                        string targetFile = Path.Combine(downloadPath.DownloadPath, head.FileName);
                        IsAboutToStart = false;

                        var downloadProblem = await ParallelDownload.tryParallelDownload(targetFile, link, icon, tokenSource, tokenSource.Token);

                        if (!string.IsNullOrWhiteSpace(downloadProblem))
                        {
                            await Log.error(downloadProblem);
                        }
                    }
                }
                else
                {
                    await Log.error("The download path is invalid! => " + downloadPath.DownloadPath);
                }
            }
            finally
            {
                // Runs on every exit, including an exception from the request, so the box does not
                // stay in the starting state.
                IsAboutToStart = false;
            }
        }

        public void StopClipboardMonitoring()
        {
            clipboardMon.Stop();
        }

        void Paste_CanExecuteChanged(object sender, EventArgs e)
        {
            clipboardMon.Stop();
            // Stop followed by Start restarts the one-second interval from this moment.
            clipboardMon.Start();
        }

        void Throttle_Tick(object sender, EventArgs e)
        {
            if (Clipboard.ContainsText())
            {
                // Clipboard access and Uri parsing can throw. The empty catch drops the failure,
                // and if GetText failed, the next tick tries again.
                try
                {
                    string copiedText = Clipboard.GetText();
                    if (copiedText == lastCopiedText)
                    {
                        return;
                    }

                    // Recorded before parsing, so text that fails to parse is not tried again
                    // until the clipboard changes.
                    lastCopiedText = copiedText;
                    string trimmed = lastCopiedText.Trim();

                    if (trimmed.StartsWith("http") || trimmed.StartsWith("ftp"))
                    {
                        // AbsoluteUri gives the normalized form, with characters such as spaces
                        // escaped.
                        DownloadUrl = new Uri(trimmed).AbsoluteUri;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
