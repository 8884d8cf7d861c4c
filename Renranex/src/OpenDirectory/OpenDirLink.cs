/*
 * Wraps a crawled link for the tree view: most link properties pass through to the inner ILink and
 * raise change notifications, while the UI-only state (check, download, expand, visibility, icon)
 * is kept here. Every wrapper owns an OpenDirCollection mirroring the inner link's children.
 * Expanding a folder starts a background crawl that fills the inner children list, and that mirror
 * then turns the new items into child wrappers. Search marks matching links visible and opens
 * their ancestors, and Dispose unhooks the inner link and disposes the child tree.
 */
using Renranex.Lib;
using Renranex.Msg;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Renranex.OpenDirectory
{
    public class OpenDirLink : ILink, IDisposable
    {
        private OpenDirCollection children;
        private BitmapSource icon;
        private bool isChecked;
        private bool isDownloading;
        private bool isExpanded;
        private bool isVisible;
        private ILink link;
        private Func<string[]> getFilters;
        private Action<string> onFileFound;
        private OpenDirLink parentLink;
        /// <summary>
        /// Starts completed so the first expand is free to start a listing.
        /// </summary>
        private Task loadingChildren = Task.CompletedTask;

        public OpenDirLink(ILink link, Func<string[]> getFilters, Action<string> onFileFound)
        {
            this.onFileFound = onFileFound;
            this.getFilters = getFilters;

            this.isVisible = true;
            this.link = link;
            // The children mirror is given this link as its parent, so every child gets ParentLink
            // set to it.
            this.children = new OpenDirCollection(this, link.Children, this.getFilters, onFileFound);
            // Removed again in Dispose.
            this.link.PropertyChanged += this.OpenDirLink_PropertyChanged;
        }

        public override ObservableCollection<ILink> Children
        {
            get
            {
                return this.children;
            }
        }

        public override long ContentLength
        {
            get
            {
                return this.link.ContentLength;
            }

            set
            {
                this.link.ContentLength = value;
                OnPropertyChanged("ContentLength");
            }
        }

        public override string ContentType
        {
            get
            {
                return this.link.ContentType;
            }

            set
            {
                this.link.ContentType = value;
                OnPropertyChanged("ContentType");
            }
        }

        public override IDownloadInfo Download
        {
            get
            {
                return this.link.Download;
            }
        }

        public BitmapSource Icon
        {
            get
            {
                // The icon is worked out once and cached; the setters of IsExpanded and IsFile
                // clear it so the next read picks a new one.
                if (this.icon == null)
                {
                    if (this.IsFile)
                    {

                        this.icon = FileContent.getIcon(this.Name);
                    }
                    else if (this.IsExpanded)
                    {
                        this.icon = FileContent.openFolderIcon;
                    }
                    else
                    {
                        this.icon = FileContent.folderIcon;
                    }
                }

                return this.icon;
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                this.RaiseAndSet(ref this.isChecked, value);
                // The message is sent on every set, together with this link.
                Hub.send(new TreeContentSelectionMsg() { Link = this });
            }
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

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                // Cleared before the flag changes so the Icon notification below makes the view
                // read the open or closed folder icon.
                this.icon = null;
                this.RaiseAndSet(ref this.isExpanded, value);
                this.OnPropertyChanged("Icon");
                // Not awaited: expanding starts a crawl in the background and the setter returns
                // at once. A listing still running is kept, so the folder is not crawled twice.
                if (this.loadingChildren.IsCompleted)
                {
                    this.loadingChildren = this.LoadChildren();
                }
            }
        }

        /// <summary>
        /// The folder's latest listing, for a caller that needs its children.
        /// </summary>
        internal Task LoadingChildren
        {
            get { return this.loadingChildren; }
        }

        public override bool IsFile
        {
            get
            {
                return this.link.IsFile;
            }

            set
            {
                this.link.IsFile = value;
                // Cleared so the next read picks the file or folder icon.
                this.icon = null;
                this.OnPropertyChanged("IsFile");
                this.OnPropertyChanged("Icon");
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                this.RaiseAndSet(ref this.isVisible, value);
            }
        }

        public override string Name
        {
            get
            {
                return this.link.Name;
            }

            set
            {
                this.link.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public OpenDirLink ParentLink
        {
            get
            {
                return this.parentLink;
            }

            set
            {
                if (value != null)
                {
                    // The parent's name, not its full path, is prefixed: a link with Path "a.mp3"
                    // under a parent named "music" becomes "music/a.mp3".
                    this.Path = $"{value.Name}/{this.Path}";
                }
                this.parentLink = value;
            }
        }

        public override string Url
        {
            get
            {
                return this.link.Url;
            }

            set
            {
                this.link.Url = value;
                this.OnPropertyChanged("Url");
            }
        }

        public override bool IsCrawlInProgress
        {
            get
            {
                return this.link.IsCrawlInProgress;
            }

            set
            {
                this.link.IsCrawlInProgress = value;
                this.OnPropertyChanged("IsCrawlInProgress");
            }
        }

        public override CancellationTokenSource CancelSource
        {
            get { return this.link.CancelSource; }
            set { this.link.CancelSource = value; }
        }

        public override string Path
        {
            get
            {
                return this.link.Path;
            }

            set
            {
                this.link.Path = value;
            }
        }

        public void Dispose()
        {
            // Stops the inner link from re-raising Name and IsCrawlInProgress changes through this
            // wrapper.
            this.link.PropertyChanged -= this.OpenDirLink_PropertyChanged;
            if (this.children != null)
            {
                this.children.Dispose();
            }
        }

        async Task LoadChildren()
        {
            // Only an empty folder with a non-blank Url is crawled, so expanding a folder that
            // already has children, or a file, does nothing.
            if (!IsFile && Children.Count == 0 && !string.IsNullOrWhiteSpace(this.Url))
            {
                try
                {
                    this.IsCrawlInProgress = true;
                    var cancelSource = new CancellationTokenSource();
                    // The filters are read now, so a crawl uses the filters set when it starts;
                    // results go into the source the children mirror listens to.
                    var req = Crawler.createCrawlRequest(this.children.Source, this.Url, cancelSource, getFilters.Invoke(), onFileFound);

                    // URLs starting with "http" (including https) use the web crawler; anything
                    // else goes to the FTP crawler. A failed listing is logged, as a site's is.
                    ICrawlResult result;
                    if (this.Url.StartsWith("http"))
                    {
                        result = await Crawler.crawlAsync(req);
                    }
                    else
                    {
                        result = await Ftp.crawlAsync(req);
                    }
                    if (!string.IsNullOrWhiteSpace(result.Error))
                    {
                        await Log.error(result.Error);
                    }
                }
                finally
                {
                    // Runs even if the crawl throws, so the progress flag is never left set.
                    this.IsCrawlInProgress = false;
                }
            }
        }

        internal void Search(string searchText)
        {
            // Both sides are lower-cased, but only the name is trimmed: "Song.MP3 " matches the
            // search "mp3".
            var name = this.Name.ToLowerInvariant().Trim();
            this.IsVisible = name.Contains(searchText.ToLowerInvariant());
            // A match makes its ancestors visible; a miss leaves them as they are.
            this.SetParentVisibility(this.IsVisible);

            if (this.Children.Count > 0)
            {
                ((OpenDirCollection)this.Children).Search(searchText);
            }
        }

        private void OpenDirLink_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two inner properties are re-raised; the others raise notifications in
            // their own setters here.
            if (e.PropertyName == "Name")
            {
                this.OnPropertyChanged("Name");
            }
            if (e.PropertyName == "IsCrawlInProgress")
            {
                this.OnPropertyChanged("IsCrawlInProgress");
            }
        }

        private void SetParentVisibility(bool isVisible)
        {
            if (this.ParentLink != null)
            {
                // OR, so a parent that is visible, or made visible by an earlier child, stays
                // visible when a later child misses.
                this.ParentLink.IsVisible = this.ParentLink.IsVisible | isVisible;
                // Expanding the parent starts no crawl here, because it already holds this child
                // and LoadChildren skips folders with children.
                this.ParentLink.IsExpanded = this.ParentLink.IsVisible;
                this.ParentLink.SetParentVisibility(isVisible);
            }
        }
    }
}
