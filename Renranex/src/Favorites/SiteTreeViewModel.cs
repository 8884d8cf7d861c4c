using Renranex.Lib;

namespace Renranex.Favorites
{
    /// <summary>
    /// A favourite site's tree: each Load crawls the site again.
    /// </summary>
    public class SiteTreeViewModel : NotifyBase
    {
        private bool isCrawlingUrl;

        public SiteTreeViewModel(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }

        public bool IsCrawlingUrl
        {
            get { return isCrawlingUrl; }
            set { RaiseAndSet(ref isCrawlingUrl, value); }
        }

        public void Load()
        {
            // Going through false makes the change seen even while a crawl flag is still set.
            IsCrawlingUrl = false;
            IsCrawlingUrl = true;
        }
    }
}
