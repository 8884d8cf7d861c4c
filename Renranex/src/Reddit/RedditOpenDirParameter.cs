/*
 * Bindable pair used for crawling a URL: the URL text and a flag for whether a crawl is running.
 * Both setters raise change notification.
 */
using Renranex.Lib;

namespace Renranex.Reddit
{
    public class RedditOpenDirParameter : NotifyBase
    {
        string crawlUrl;
        public string CrawlUrl
        {
            get
            {
                return this.crawlUrl;
            }
            set
            {
                this.RaiseAndSet(ref this.crawlUrl, value);
            }
        }

        bool isCrawlingUrl;
        public bool IsCrawlingUrl
        {
            get
            {
                return this.isCrawlingUrl;
            }
            set
            {
                this.RaiseAndSet(ref this.isCrawlingUrl, value);
            }
        }
    }
}
