/*
 * Holds the state of the file finder screen: the file-type searches with one of them selected, the
 * search text, and URLs exposed for binding. The search command turns the selected type's query
 * into a Google search URL on a randomly chosen regional host and publishes it through SearchUrl.
 * The crawl command copies CurrentBrowserUrl into TargetCrawlUrl and raises IsCrawlingOpenDirUrl.
 */
using System;
using System.Collections.ObjectModel;
using System.Web;

namespace Renranex.Finder
{
    public class FinderViewModel : Lib.NotifyBase
    {
        public FinderViewModel()
        {
            FileTypes = FileTypeSearch.Create();
            // Create always returns six entries with VideoSearch first, so index 0 exists and
            // video search is the default.
            SelectedFileType = FileTypes[0];
            SearchCommand = new Lib.RelayCommand(OnSearchCommand);
            CrawlCommand = new Lib.RelayCommand(OnCrawlCommand);
        }

        /// <summary>
        /// Regional Google hosts; each search picks one at random.
        /// </summary>
        private static string[] subDomains =  {
            "www.google.com.sg", "www.google.com.ph", "www.google.com.my",
            "www.google.com.mx", "www.google.co.ve", "www.google.com.ar",
            "www.google.rs", "www.google.com.vn", "www.google.co.uk",
            "www.google.com.au", "www.google.co.nz", "www.google.co.in",
            "www.google.co.th", "www.google.de", "www.google.at", "www.google.ch",
            "www.google.nl", "www.google.hu", "www.google.ca",
        };

        public static string[] SubDomains { get { return subDomains; } }

        private string currentBrowserUrl;

        public string CurrentBrowserUrl
        {
            get
            {
                return currentBrowserUrl;
            }
            set
            {
                RaiseAndSet(ref currentBrowserUrl, value, nameof(CurrentBrowserUrl));
            }
        }

        private string targetCrawlUrl;

        public string TargetCrawlUrl
        {
            get
            {
                return targetCrawlUrl;
            }
            set
            {
                RaiseAndSet(ref targetCrawlUrl, value, nameof(TargetCrawlUrl));
            }
        }

        public ObservableCollection<IFileTypeSearch> FileTypes
        {
            get; private set;
        }

        private bool isCrawlingOpenDirUrl;

        public bool IsCrawlingOpenDirUrl
        {
            get
            {
                return isCrawlingOpenDirUrl;
            }
            set
            {
                RaiseAndSet(ref isCrawlingOpenDirUrl, value, nameof(IsCrawlingOpenDirUrl));
            }
        }


        public Lib.RelayCommand SearchCommand
        {
            get; private set;
        }

        public Lib.RelayCommand CrawlCommand
        {
            get; private set;
        }

        private IFileTypeSearch selectedFileType;

        public IFileTypeSearch SelectedFileType
        {
            get
            {
                return selectedFileType;
            }
            set
            {
                RaiseAndSet(ref selectedFileType, value, nameof(SelectedFileType));
            }
        }

        private string searchUrl;

        public string SearchUrl
        {
            get
            {
                return searchUrl;
            }
            set
            {
                RaiseAndSet(ref searchUrl, value, nameof(SearchUrl));
            }
        }

        private string searchText;

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                RaiseAndSet(ref searchText, value, nameof(SearchText));
            }
        }

        /// <summary>
        /// The flag is cleared before the target is set and raised after it. Each crawl therefore
        /// produces a false-to-true change even if the last crawl left it true, and the target is
        /// already in place when the flag turns true.
        /// </summary>
        private void OnCrawlCommand()
        {
            IsCrawlingOpenDirUrl = false;
            TargetCrawlUrl = CurrentBrowserUrl;
            IsCrawlingOpenDirUrl = true;
        }


        private void OnSearchCommand()
        {

            // A new Random is made per search, and Next(n) returns 0 to n-1, so any of the 19
            // hosts can be chosen.
            var subDomainIdx = (new Random()).Next(subDomains.Length);
            var url = string.Format($"https://{subDomains[subDomainIdx]}/search?q=");
            // The whole query is URL-encoded: spaces become + and each | becomes %7c, so the
            // operators survive inside the q parameter.
            url += HttpUtility.UrlEncode(SelectedFileType.GetQuery(SearchText));
            SearchUrl = url;

        }
    }
}
