/*
 * View model behind DropWindow. It owns its own QuickDownload with clipboard monitoring off, so
 * only URLs put into DownloadUrl are downloaded. DownloadCommand runs the QuickDownload command
 * and shows a busy flag for five seconds. Close and restore run the actions given by the window.
 */
using Renranex.Lib;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Renranex.Windows
{
    public class DropWindowViewModel : NotifyBase
    {
        bool isDownloading;
        QuickDownload quickDownload;
        Action closeWindow;

        public DropWindowViewModel(Action onClose, Action onRestore)
        {
            this.closeWindow = onClose;
            this.isDownloading = false;
            this.DownloadCommand = new RelayCommand(OnDownloadCommand);
            this.CloseCommand = new RelayCommand(closeWindow);
            this.RestoreCommand = new RelayCommand(onRestore);
            this.quickDownload = new QuickDownload();
            this.quickDownload.StopClipboardMonitoring();
        }
        
        /// <summary>
        /// IsDownloading is a timed indicator only. It turns off after five seconds, whether or not
        /// the download has finished.
        /// </summary>
        async void OnDownloadCommand()
        {
            this.IsDownloading = true;
            ((ICommand)this.quickDownload.DownloadFromUrlCommand).Execute(null);

            await Task.Delay(5000); // just wait for 5 seconds
            this.IsDownloading = false;
        }

        public bool IsDownloading
        {
            get
            {
                return this.isDownloading;
            }
            set
            {
                this.RaiseAndSet(ref this.isDownloading, value);
            }
        }

        public RelayCommand DownloadCommand { get; private set; }

        /// <summary>
        /// Passes straight through to the owned QuickDownload, so setting this is the URL that
        /// DownloadFromUrlCommand uses.
        /// </summary>
        public string DownloadUrl
        {
            get { return quickDownload.DownloadUrl; }
            set
            {
                quickDownload.DownloadUrl = value;
            }
        }

        public RelayCommand CloseCommand { get; private set; }

        public RelayCommand RestoreCommand { get; private set; }
    }
}
