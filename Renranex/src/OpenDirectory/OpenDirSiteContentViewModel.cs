using Renranex.Finder;
using Renranex.Lib;
using Renranex.Msg;
using Renranex.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Renranex.OpenDirectory
{
    public class OpenDirSiteContentViewModel : Renranex.Lib.NotifyBase
    {
        private CancellationTokenSource crawlToken;
        private bool isShowingInstruction;
        private bool isCrawlingUrl;
        private string searchText;
        private int selectedInfoTab;
        private OpenDirLink selectedTreeContent;
        private bool showAdditionalInfo;
        private string url;
        private DateTime? downloadStartTime;
        private DateTime? downloadStopTime;
        private bool isDownloadScheduled;

        public OpenDirSiteContentViewModel()
        {
            // initially don't cancel all future downloads
            IsCancelAllDownload = false;
            // shows initially how to use renranex
            IsShowingInstruction = true;
            // currently selected tab of additional info tab
            SelectedInfoTab = 0;
            // show/hide additional info view, containing config, log and search options
            ShowAdditionalInfo = false;
            SearchFilters = new ObservableCollection<SearchFilterResult>();
            // add all search filters
            SearchFilters.Add(new SearchFilterResult(new VideoSearch(), null));
            SearchFilters.Add(new SearchFilterResult(new MusicSearch(), null));
            SearchFilters.Add(new SearchFilterResult(new BookSearch(), null));
            SearchFilters.Add(new SearchFilterResult(new ImageSearch(), null));
            SearchFilters.Add(new SearchFilterResult(new SoftwareSearch(), null));
            var customFilter = new SearchFilterResult(new CustomSearch(), CustomSearchCheckedChanged)
            {
                IsCustom = true,
                IsSelected = false,
                IsEnabled = true
            };
            SearchFilters.Add(customFilter);

            // create all commands
            OpenUrlCommand = new RelayCommand(this.CanSpiderNewSite, this.OnOpenUrlCommand);
            DownloadFolderCommand = new RelayCommand(this.CanDownloadFolder,
                async x => await this.OnDownloadFolderCommand());
            CancelCrawlCommand = new RelayCommand(this.HasValidUri, this.OnCancelCrawlCommand);
            RefreshCrawlCommand = new RelayCommand(this.HasValidUri, this.OnRefreshCrawlCommand);
            SearchCommand = new RelayCommand(this.OnSearchCommand);
            DownloadFileCommand = new RelayCommand(this.CanDownloadFile,
                async x => await this.OnDownloadSelectedFilesCommand());
            DownloadAllCommand = new RelayCommand(this.HasValidUri,
                async x => await this.OnDownloadAllCommand());
            ConfigCommand = new RelayCommand(this.OnConfigCommand);
            AddAsFavoriteCommand = new RelayCommand(this.CanAddAsFavorite, this.OnAddAsFavoriteCommand);
            // create the download root folder
            var root = new OpenDirLink(new Renranex.Lib.Link(String.Empty, String.Empty, false, String.Empty),
                null, null);
            DownloadLinks = new OpenDirCollection(root, new ObservableCollection<ILink>(),
                this.GetSelectedFilters, this.OnFileFound);
            // The instructions stay visible only while nothing has been found.
            DownloadLinks.CollectionChanged += (sender, e) =>
           {
                // the instruction how to use renranex is shown until at least one item is found
                this.IsShowingInstruction = (sender as OpenDirCollection).Count == 0;
           };

            // cancel all future downloads
            Hub.listenOnDispatcher<Renranex.Msg.CancelAllDownloadMsg>((msg) =>
           {
               // The flag is read before each folder and batch, so downloads already started still
               // finish.
               IsCancelAllDownload = true;
           });

            // anytime a download item is selected, get notified
            Hub.listenOnDispatcher<Renranex.Msg.TreeContentSelectionMsg>((msg) =>
            {
                // Selection messages arrive on the dispatcher, so the download button state
                // updates on the UI thread.
                DownloadFileCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Enabled search filtering, when custom search has been checked
        /// </summary>
        private void CustomSearchCheckedChanged(bool isChecked)
        {
            // While the custom search is checked, the fixed type filters are disabled, so
            // GetSelectedFilters drops them.
            foreach (var f in this.SearchFilters.Where(f => f.IsFixed))
            {
                f.IsEnabled = !isChecked;
            }
        }

        /// <summary>
        /// Command to cancel currently crawled page or download
        /// </summary>
        public RelayCommand CancelCrawlCommand { get; private set; }

        /// <summary>
        /// Command which is executed, when the additional info should be shown/hidden
        /// or when the crawl progress is shown
        /// </summary>
        public RelayCommand ConfigCommand { get; private set; }

        /// <summary>
        /// Command to download all found items
        /// </summary>
        public RelayCommand DownloadAllCommand { get; private set; }

        /// <summary>
        /// Command to Download selected files
        /// </summary>
        public RelayCommand DownloadFileCommand { get; private set; }

        /// <summary>
        /// Command to download an entire folder
        /// </summary>
        public RelayCommand DownloadFolderCommand { get; private set; }

        /// <summary>
        /// Gets or sets the list of files downloaded
        /// </summary>
        public OpenDirCollection DownloadLinks { get; private set; }

        public DateTime? DownloadStartTime
        {
            get
            {
                return downloadStartTime;
            }
            set
            {
                RaiseAndSet(ref downloadStartTime, value);
                // This validates on every change, so a correction can overwrite the other time the
                // user has just set.
                this.ValidateStopStartTimes();
            }
        }

        public DateTime? DownloadStopTime
        {
            get
            {
                return downloadStopTime;
            }
            set
            {
                RaiseAndSet(ref downloadStopTime, value);
                this.ValidateStopStartTimes();
            }
        }

        /// <summary>
        /// Ensures, the download time range is valid
        /// </summary>
        private bool ValidateStopStartTimes()
        {
            // Only the time of day is compared; the dates are ignored. When the stop time is not
            // after the start time, the stop becomes start plus 4 hours, or 23:59:59 when that
            // passes midnight. For example, start 10:00 and stop 09:00 give a stop of 14:00. The
            // field is written directly, so the setter's check does not run again, and the change
            // is notified. When no schedule is set, this always returns true.
            if (this.IsDownloadScheduled)
            {
                if (this.downloadStopTime.HasValue && this.downloadStartTime.HasValue)
                {
                    var stop = this.downloadStopTime.Value;
                    var start = this.downloadStartTime.Value;
                    var stopTime = new TimeSpan(stop.Hour, stop.Minute, stop.Second);
                    var startTime = new TimeSpan(start.Hour, start.Minute, start.Second);
                    if (stopTime <= startTime)
                    {
                        // The stop stays on the start's day, as only the time of day is compared.
                        this.downloadStopTime = start.AddHours(4).Date == start.Date ? start.AddHours(4) : start.Date.AddDays(1).AddSeconds(-1);
                        this.OnPropertyChanged(nameof(DownloadStopTime));
                        Log.error("The download end time must be greater than the start time");
                        return false;
                    }
                }

                if (this.downloadStartTime.HasValue && this.downloadStopTime.HasValue)
                {
                    var start = this.downloadStartTime.Value;
                    var stop = this.downloadStopTime.Value;
                    var stopTime = new TimeSpan(stop.Hour, stop.Minute, stop.Second);
                    var startTime = new TimeSpan(start.Hour, start.Minute, start.Second);
                    if (stopTime <= startTime)
                    {
                        // The stop stays on the start's day, as only the time of day is compared.
                        this.downloadStopTime = start.AddHours(4).Date == start.Date ? start.AddHours(4) : start.Date.AddDays(1).AddSeconds(-1);
                        this.OnPropertyChanged(nameof(DownloadStopTime));
                        Log.error("The download end time must be greater than the start time");
                        return false;
                    }
                }
            }
            return true;
        }

        public bool IsDownloadScheduled
        {
            get
            {
                return isDownloadScheduled;
            }
            set
            {
                RaiseAndSet(ref isDownloadScheduled, value);
            }
        }

        /// <summary>
        /// Gets whether the usage instruction is displayed
        /// </summary>
        public bool IsShowingInstruction
        {
            get
            {
                return isShowingInstruction;
            }
            set
            {
                RaiseAndSet(ref isShowingInstruction, value);
            }
        }

        /// <summary>
        /// Gets or sets whether currently crawling through the website is in progress
        /// </summary>
        public bool IsCrawlingUrl
        {
            get
            {
                return isCrawlingUrl;
            }
            set
            {
                // The setter has side effects: true starts a new crawl without awaiting it, and
                // false cancels. This is how the toggle button and the refresh command drive
                // crawling.
                RaiseAndSet(ref isCrawlingUrl, value);
                if (IsCrawlingUrl)
                {
                    // when the crawl button is hit, show the crawl progress
                    this.ShowAdditionalInfo = true;
                    this.SelectedInfoTab = 0;
                    // The returned task is not awaited, so the setter returns while the crawl
                    // runs. The crawl's finally block sets this property back to false, unless a
                    // newer crawl has replaced it by then.
                    this.OnCrawlUrlCommand();
                }
                else // otherwise cancel the current crawl progress
                {
                    this.OnCancelCrawlCommand(null);
                }
            }
        }

        /// <summary>
        /// Restarts the Crawl process
        /// </summary>
        public RelayCommand RefreshCrawlCommand { get; private set; }

        /// <summary>
        /// Command to search within the loaded content
        /// </summary>
        public RelayCommand SearchCommand { get; private set; }

        /// <summary>
        /// Gets all available search filters
        /// </summary>
        public ObservableCollection<SearchFilterResult> SearchFilters { get; private set; }

        /// <summary>
        /// Gets or sets the search text
        /// </summary>
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                RaiseAndSet(ref searchText, value);
            }
        }

        /// <summary>
        /// Gets or sets the currently selected info tab
        /// </summary>
        public int SelectedInfoTab
        {
            get
            {
                return selectedInfoTab;
            }
            set
            {
                RaiseAndSet(ref selectedInfoTab, value);
            }
        }

        /// <summary>
        /// Gets or sets the currently selected single folder
        /// </summary>
        public OpenDirLink SelectedTreeContent
        {
            get
            {
                return selectedTreeContent;
            }
            set
            {
                // No change notification is raised here; only the folder command is refreshed.
                this.selectedTreeContent = value;
                this.DownloadFolderCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets whether the additional info should be displayed
        /// </summary>
        public bool ShowAdditionalInfo
        {
            get
            {
                return showAdditionalInfo;
            }
            set
            {
                RaiseAndSet(ref showAdditionalInfo, value);
            }
        }

        /// <summary>
        /// Gets or sets the currently set url
        /// </summary>
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                var uri = value;
                // check if uri has a valid scheme and remove potential http params
                if (value != null)
                {
                    uri = value.TrimStart();
                    if (uri.StartsWith("http"))
                    {
                        var index = uri.IndexOf('?');
                        if (index > 0)
                        {
                            uri = uri.Substring(0, index);
                        }
                    }
                }
                // The command states are refreshed after the value is stored, because their checks
                // read Url.
                RaiseAndSet(ref url, uri);
                // anytime the url changes, we can add it as favorite for example
                AddAsFavoriteCommand.RaiseCanExecuteChanged();
                // or refresh the search results
                RefreshCrawlCommand.RaiseCanExecuteChanged();
                // or download everything found at the given url
                DownloadAllCommand.RaiseCanExecuteChanged();
                CancelCrawlCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Adds the url to the favorites
        /// </summary>
        public RelayCommand AddAsFavoriteCommand { get; private set; }

        /// <summary>
        /// Gets whether or not downloading everything found should be cancelled
        /// </summary>
        public bool IsCancelAllDownload { get; private set; }

        /// <summary>
        /// Command, which is executed when a new url should be spidered
        /// </summary>
        public RelayCommand OpenUrlCommand { get; private set; }

        /// <summary>
        /// Determines whether a new spidering process is allowed to be started
        /// </summary>
        private bool CanSpiderNewSite(object arg)
        {
            return true;
        }

        /// <summary>
        /// Determines whether a single file is allowed to be downloaded
        /// </summary>
        private bool CanDownloadFile(object arg)
        {
            return this.DownloadLinks.GetSelectedLinks().Any();
        }

        /// <summary>
        /// Determines whether the current url is allowed to be added as favorite
        /// </summary>
        private bool CanAddAsFavorite(object arg)
        {
            return this.HasValidUri(arg);
        }

        /// <summary>
        /// Determines whether or not an entire folder is allowed to be downloaded
        /// </summary>
        private bool CanDownloadFolder(object arg)
        {
            return this.SelectedTreeContent != null && !this.SelectedTreeContent.IsFile;
        }

        /// <summary>
        /// Determines whether or not the current url is valid
        /// </summary>
        private bool HasValidUri(object arg)
        {
            // Only these three exact lowercase scheme prefixes count as valid.
            return !String.IsNullOrWhiteSpace(this.Url) &&
                (this.Url.StartsWith("http://") ||
                this.Url.StartsWith("https://") ||
                this.Url.StartsWith("ftp://"));
        }

        /// <summary>
        /// Downloads a single file
        /// </summary>
        private async Task DownloadFile(string targetFolder, OpenDirLink item)
        {
            // The item name comes from the remote listing, so the combined path is checked against
            // the folder before anything is written.
            var target = Path.Combine(targetFolder, item.Name);
            if (!IsInsideFolder(targetFolder, target))
            {
                await Log.error("The target file is outside of the download folder => " + item.Name);
                return;
            }
            // The containment check runs on the combined path, before it is passed to
            // getTargetFilename.
            target = Download.getTargetFilename(target);
            var cancelToken = new CancellationTokenSource();
            item.Download.CancelSource = cancelToken;
            item.Download.IsScheduled = this.IsDownloadScheduled;
            // A missing start or stop time becomes DateTime.MaxValue in the schedule.
            item.Download.DownloadSchedule.StartTime = this.DownloadStartTime.HasValue
                ? this.DownloadStartTime.Value : DateTime.MaxValue;
            item.Download.DownloadSchedule.EndTime = this.DownloadStopTime.HasValue
                ? this.DownloadStopTime.Value : DateTime.MaxValue;
            item.Download.TargetFile = target;
            try
            {
                // The item is unchecked before the download starts, so it no longer counts as
                // selected.
                item.IsChecked = false;
                // check if the download should be scheduled
                if (this.IsDownloadScheduled)
                {
                    var icon = FileContent.getIcon(Path.GetFileName(target));
                    // A scheduled download is handed off through the hub together with its token.
                    // The finally block still runs on this return, so CancelSource is cleared and
                    // InProgress is reset here too.
                    Hub.send<INewDownload>(HubMessages.createNewDownload(item.Download, icon, cancelToken.Token));
                    return;
                }
                // otherwise download the item in parallel
                var error = await ParallelDownload.tryParallelDownload(target, item, item.Icon, cancelToken, cancelToken.Token);
                if (!String.IsNullOrWhiteSpace(error))
                {
                    await Log.error(error);
                }
            }
            catch (System.Exception e)
            {
                cancelToken.Cancel();
                DownloadInfoModule.stop(item.Download);
                await Log.error(e.Message);
            }
            finally
            {
                // This runs on every path, including the scheduled hand-off and failures.
                item.Download.CancelSource = null;
                item.Download.InProgress = false;
            }
        }

        /// <summary>
        /// Downloads an entire folder
        /// </summary>
        private async Task DownloadFolder(string parentFolder, OpenDirLink folderLink)
        {
            // The cancel-all flag is checked on every recursive call, so cancelling stops the walk
            // at the next folder.
            if (this.IsCancelAllDownload)
            {
                return;
            }
            // Expanding lists a folder not crawled yet; its listing is awaited before its children
            // are read.
            folderLink.IsExpanded = true;
            await folderLink.LoadingChildren;
            var targetFolder = Path.Combine(parentFolder, folderLink.Name);
            // Folder names also come from the remote listing and get the same containment check as
            // file names.
            if (!IsInsideFolder(parentFolder, targetFolder))
            {
                await Log.error("The target folder is outside of the download folder => " + folderLink.Name);
                return;
            }

            // Children are split into batches of MaxItemsPerDownload. For example, 25 children
            // with a limit of 10 give batches of 10, 10 and 5.
            var chunked = this.SplitInto(folderLink.Children.ToList(), Renranex.Lib.Config.get().Download.MaxItemsPerDownload);
            // Directory creation is serialized on this instance.
            lock (this)
            {
                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }
            }
            foreach (var items in chunked)
            {
                // Within each batch, files are downloaded in parallel first. Subfolders are then
                // walked one after another, depth-first.
                var files = items.Cast<OpenDirLink>().Where(f => f.IsFile);
                var folders = items.Cast<OpenDirLink>().Where(f => !f.IsFile);
                await this.DownloadTheseLinks(targetFolder, files.ToList());
                foreach (var subFolder in folders)
                {
                    await this.DownloadFolder(targetFolder, subFolder);
                }
            }
        }

        /// <summary>
        /// Determines whether the given path lies below the given base folder
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // A trailing separator is added so that a base of "C:\dl" does not accept "C:\dl2\x";
            // an empty base resolves against the current directory. GetFullPath collapses ".."
            // segments, so a name such as "..\x" resolves outside and the check returns false. The
            // comparison ignores case.
            var basePath = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads the target file and parent folders of the target file
        /// if they do not exist
        /// </summary>
        private async Task DownloadTheseLinks(string targetFolder,
            List<OpenDirLink> selectedForDownload)
        {
            if (this.IsCancelAllDownload)
            {
                return;
            }
            // The target folder is created here as well, because this method is also called
            // directly with the download root.
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }
            // download files in parallel and block until the last task has finished
            await Task.WhenAll(selectedForDownload.Select(async item => await this.DownloadFile(targetFolder, item)));
        }

        /// <summary>
        /// Determines the selected filters
        /// </summary>
        private string[] GetSelectedFilters()
        {
            // Each fixed extension becomes a regex; "mp4" becomes ".*\.mp4".
            var fixedFilters = this.SearchFilters
                .Where(f => f.IsEnabled && f.IsFixed && f.IsSelected)
                .SelectMany(f => f.SearchFilter.Extensions)
                // add a * wildcard to the extension
                .Select(ext => @".*\." + ext);


            var customFilters = this.SearchFilters
                .Where(f => f.IsEnabled && f.IsCustom && f.IsSelected)
                .SelectMany(f => f.SearchFilter.Extensions)
                .Select(ext =>
                {
                    // ensure the extension is trimmed
                    ext = ext.Trim();
                    // if a wildcard is added, prefix it with a dot to form a valid regex
                    if (ext.StartsWith("*"))
                    {
                        return '.' + ext;
                    }
                    return ext;
                });

            // The fixed patterns come first, followed by the custom ones.
            return fixedFilters.Concat(customFilters).ToArray();
        }

        /// <summary>
        /// Cancels any currently running crawl process or current download
        /// </summary>
        private void OnCancelCrawlCommand(object arg)
        {
            // Folders may share one cancellation source, so only distinct sources that are not yet
            // cancelled are cancelled, each once.
            var roots = this.DownloadLinks.GetAllFolderLinks();
            var tokens = roots.Where(r => !r.CancelSource.IsCancellationRequested).Select(r => r.CancelSource).Distinct();
            foreach (var t in tokens)
            {
                t.Cancel();
                t.Dispose();
            }
            // cancel the crawling as well, in the case the crawl progress is in progress
            if (this.crawlToken != null && !this.crawlToken.IsCancellationRequested)
            {
                this.crawlToken.Cancel();
                this.crawlToken.Dispose();
            }
            // Roots are marked as not crawling even when no token needed cancelling.
            foreach (var root in roots)
            {
                root.IsCrawlInProgress = false;
            }
        }
        
        /// <summary>
        /// Shows/Hides the additional info view
        /// </summary>
        private void OnOpenUrlCommand(object obj)
        {
            // show/hide info
            this.ShowAdditionalInfo = !this.ShowAdditionalInfo;
            if (this.ShowAdditionalInfo)
            {
                // show the log
                this.SelectedInfoTab = 2;
            }
        }

        /// <summary>
        /// Shows/Hides the additional info view and only shows
        /// the config until the crawl progress has finished
        /// </summary>
        private void OnConfigCommand()
        {
            // while crawl progress is in progress, show the crawl progress
            // other the config
            if (this.IsCrawlingUrl)
            {
                this.ShowAdditionalInfo = true;
                this.SelectedInfoTab = 0;
            }
            else
            {
                // show/hide info
                this.ShowAdditionalInfo = !this.ShowAdditionalInfo;
                // show the config
                this.SelectedInfoTab = 1;
            }
        }

        /// <summary>
        /// Determines whether the file matches any given filters
        /// </summary>
        private void OnFileFound(string targetFileName)
        {
            // GetExtension returns an empty string when there is no dot, so names without an
            // extension skip the type counts.
            var extension = System.IO.Path.GetExtension(targetFileName);
            // if the file is not a folder, determine all other filters
            if (!String.IsNullOrWhiteSpace(extension))
            {
                // The leading dot is removed, so "song.mp3" is compared as "mp3".
                extension = System.IO.Path.GetExtension(targetFileName).Remove(0, 1);
                // Every filter is counted, including the custom one, whether or not it is
                // selected.
                foreach (var filter in this.SearchFilters)
                {
                    if (filter.SearchFilter.Extensions.Contains(extension))
                    {
                        filter.Count += 1;
                    }
                }
            }
            // search for custom filters in filenames; a file whose extension the custom filter
            // lists was counted above already
            var customFilter = this.SearchFilters.Last();
            if (customFilter.IsSelected && !customFilter.SearchFilter.Extensions.Contains(extension))
            {
                foreach (var ext in customFilter.SearchFilter.Extensions)
                {
                    // The star is expanded the same way as in GetSelectedFilters, so the counts
                    // agree with the crawl filter.
                    var matchString = ext.Trim().StartsWith("*") ? '.' + ext.Trim() : ext.Trim();
                    if (Regex.IsMatch(targetFileName, matchString))
                    {
                        customFilter.Count += 1;
                        // A file is counted once for the custom filter, even when several patterns
                        // match it.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Crawls through the given site
        /// </summary>
        private async Task OnCrawlUrlCommand()
        {
            var ownToken = new CancellationTokenSource();
            try
            {
                // reset search count in filters
                foreach (var f in this.SearchFilters)
                {
                    f.Count = 0;
                }
                // Any previous crawl is cancelled before its token is replaced; otherwise the old
                // crawl would keep filling the cleared collection.
                OnCancelCrawlCommand(null);
                // create a new cancellation token source for a new crawl process
                this.crawlToken = ownToken;
                DownloadLinks.Clear();
                // The filters are captured once when the request is created, so changing the
                // selection mid-crawl does not affect this crawl.
                var req = Crawler.createCrawlRequest(this.DownloadLinks.Source, this.Url, this.crawlToken,
                    this.GetSelectedFilters(), this.OnFileFound);
                // Any "http" prefix, including https, goes to the web crawler; everything else is
                // crawled as FTP.
                var result = this.Url.StartsWith("http") ? await Crawler.crawlAsync(req) : await Ftp.crawlAsync(req);
                if (!String.IsNullOrWhiteSpace(result.Error))
                {
                    await Log.error(result.Error);
                }
            }
            finally
            {
                // Only the current crawl resets the crawling state: a crawl replaced by a newer one
                // would otherwise cancel that newer crawl's token.
                if (ownToken == this.crawlToken)
                {
                    OpenDirCollection.StopCrawlProgress(this.DownloadLinks);
                    // Setting this to false goes through the setter, which runs
                    // OnCancelCrawlCommand again.
                    this.IsCrawlingUrl = false;
                }
            }
        }

        /// <summary>
        /// Downloads all links
        /// </summary>
        private async Task OnDownloadAllCommand()
        {
            // only download in full mode
            if (Renranex.Lib.License.get().IsLite)
            {
                await Renranex.Lib.Log.error("downloading everything is not allowed in LITE mode");
                return;
            }
            if (!this.ValidateStopStartTimes())
            {
                return;
            }
            var downloadPath = Renranex.Lib.Config.getDownloadPath();
            if (downloadPath.IsValid)
            {
                // reset the cancellation of all downloads
                IsCancelAllDownload = false;
                var uri = new Uri(this.Url);
                var targetFolder = Path.Combine(downloadPath.DownloadPath, uri.Host);

                // download in chunks of a limited number of parallel files
                var links = this.DownloadLinks.Cast<ILink>().ToList();
                var chunked = this.SplitInto(links, Renranex.Lib.Config.get().Download.MaxItemsPerDownload);

                // first download all files
                foreach (var items in chunked)
                {
                    var selectedForDownload = items.Cast<OpenDirLink>().Where(f => f.IsFile).ToList();
                    await this.DownloadTheseLinks(targetFolder, selectedForDownload);
                }

                // and then all folders
                var allFolders = this.DownloadLinks.Where(i => !i.IsFile).Cast<OpenDirLink>().ToList();
                foreach (var folder in allFolders)
                {
                    await this.DownloadFolder(targetFolder, folder);
                }
            }
            else
            {
                await Renranex.Lib.Log.error("The download path is invalid! => " + downloadPath.DownloadPath);
            }
        }

        /// <summary>
        /// Downloads an entire folder of an Opendirectory website
        /// </summary>
        private async Task OnDownloadFolderCommand()
        {
            // only download in full mode
            if (Renranex.Lib.License.get().IsLite)
            {
                await Renranex.Lib.Log.error("downloading an entire folder is not allowed in LITE mode");
                return;
            }
            if (!this.ValidateStopStartTimes())
            {
                return;
            }
            // This is checked again because the selection may have changed since CanExecute was
            // evaluated.
            if (this.SelectedTreeContent != null && !this.SelectedTreeContent.IsFile)
            {
                // reset the cancellation of all downloads
                IsCancelAllDownload = false;
                var path = Renranex.Lib.Config.getDownloadPath();
                if (path.IsValid)
                {
                    await this.DownloadFolder(path.DownloadPath, this.SelectedTreeContent);
                }
                else
                {
                    await Renranex.Lib.Log.error("The download path is invalid! => " + path.DownloadPath);
                }
            }
        }

        /// <summary>
        /// Adds the url as favorite
        /// </summary>
        private void OnAddAsFavoriteCommand(object arg)
        {
            if (Renranex.Lib.License.get().IsLite)
            {
                Renranex.Lib.Log.error("saving a favorite is not allowed in LITE mode");
                return;
            }
            // The command is enabled only for an http, https or ftp address.
            var fave = new Renranex.Msg.AddFaveMsg { Uri = new Uri(this.Url) };
            Renranex.Lib.Hub.send(fave);
        }

        /// <summary>
        /// Downloads all selected files
        /// </summary>
        private async Task OnDownloadSelectedFilesCommand()
        {
            if (!this.ValidateStopStartTimes())
            {
                return;
            }
            var path = Renranex.Lib.Config.getDownloadPath();
            if (path.IsValid)
            {
                // reset the cancellation of all downloads
                IsCancelAllDownload = false;
                // Selected files are placed directly in the download root, without their remote
                // folder structure.
                var links = this.DownloadLinks.GetSelectedLinks().Cast<ILink>().ToList();
                var chunked = this.SplitInto(links, Renranex.Lib.Config.get().Download.MaxItemsPerDownload);
                foreach (var items in chunked)
                {
                    await this.DownloadTheseLinks(path.DownloadPath, items.Cast<OpenDirLink>().ToList());
                }
            }
            else
            {
                await Renranex.Lib.Log.error("The download path is invalid! => " + path.DownloadPath);
            }
        }

        /// <summary>
        /// Restarts the crawl process
        /// </summary>
        private void OnRefreshCrawlCommand(object arg)
        {
            this.OnCancelCrawlCommand(arg);
            this.IsCrawlingUrl = true;
        }

        /// <summary>
        /// Filters search results from a search query text
        /// </summary>
        private async void OnSearchCommand()
        {
            // Searching runs on a worker thread, and an empty text restores the full tree instead
            // of searching.
            await Task.Run(() =>
            {
                // reset search results
                if (String.IsNullOrWhiteSpace(this.SearchText))
                {
                    this.DownloadLinks.SetTreeVisibility(true);
                    return;
                }

                this.DownloadLinks.Search(this.SearchText);
            });
        }

        /// <summary>
        /// Splits the target list into multiple chunks of the given size
        /// </summary>
        private List<List<Renranex.Lib.ILink>> SplitInto(List<ILink> source, int itemsPerBatch)
        {
            // The source is cut into consecutive chunks. For example, 7 items with size 3 give [3,
            // 3, 1]; an empty source gives an empty list.
            var list = new List<List<Renranex.Lib.ILink>>();
            var segment = new List<Renranex.Lib.ILink>();
            for (int i = 0; i < source.Count; i++)
            {
                if (i % itemsPerBatch == 0)
                {
                    if (segment.Any())
                    {
                        list.Add(segment);
                    }
                    segment = new List<ILink>();
                }
                segment.Add(source[i]);
            }
            if (segment.Any())
            {
                list.Add(segment);
            }
            return list;
        }
    }
}
