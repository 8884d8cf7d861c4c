/*
 * Drives the subreddit post list: it pages posts from the library, wraps each one as a RedditPost,
 * tracks the selected post and starts crawls of chosen URLs. Paging keeps an offset, skip, and a
 * page size, take; every page change clears RedditPosts and refetches from that offset. Login
 * state lives in one Login object handed to each post, and a LoggedInMsg published through Hub
 * updates it and refreshes the page. The view calls TryAuthenticate when it is loaded, which logs
 * in with stored credentials or loads posts anonymously.
 */
namespace Renranex.Reddit
{
    using Renranex.Lib;
    using Renranex.Msg;
    using Renranex.OpenDirectory;
    using RedditSharp.Things;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class RedditViewModel : NotifyBase
    {
        private readonly RedditSharp.Reddit reddit;
        private CancellationTokenSource crawlToken;
        private bool isFetchInProgress;
        private RedditOpenDirParameter openDirParameter;
        private RedditPost selectedRedditPost;

        private Login login;
        private int skip;
        private RedditSharp.Things.AuthenticatedUser redditUser;
        private RedditAgent agent;
        /// <summary>
        /// Page size requested on every fetch.
        /// </summary>
        private int take = 15;

        public RedditViewModel()
        {
            RedditPosts = new ObservableCollection<RedditPost>();
            this.openDirParameter = new RedditOpenDirParameter()
            {
                CrawlUrl = "",
                IsCrawlingUrl = false
            };

            this.GetRedditPostsCommand = new RelayCommand(async () => { await OnGetRedditPosts(); });

            // RedditCop supplies both the client and its agent; the client is reused for login,
            // subreddit lookup and fetching.
            var reddit = RedditCop.getReddit();
            this.reddit = reddit.Reddit;
            this.agent = reddit.Agent;
            this.isFetchInProgress = false;

            NextCommand = new RelayCommand(async () => { await OnNextCommand(); });
            BackCommand = new RelayCommand(async () => { await OnBackCommand(); });
            RefreshCommand = new RelayCommand(async () => { await OnRefreshCommand(); });

            CrawlCommand = new RelayCommand(() => { OnCrawlCommand(SelectedRedditPost.post.Url.AbsoluteUri); });

            Login = new Login();
            Hub.listenOnDispatcher<LoggedInMsg>(async (msg) => { await OnLoggedIn(msg); });
        }

        #region On

        /// <summary>
        /// Records the user on the shared Login and refreshes, so posts are fetched again after
        /// logging in.
        /// </summary>
        private async Task OnLoggedIn(LoggedInMsg msg)
        {
            Login.IsLoggedIn = msg.IsLoggedIn;
            Login.Text1 = $"hey there, {msg.User.Name}";
            Login.Text2 = $"karma ({msg.User.LinkKarma})";
            this.redditUser = msg.User;
            await OnRefreshCommand();
        }

        public async Task TryAuthenticate()
        {
            try
            {
                // Once a user is known, later loads of the view neither log in nor fetch again.
                if (redditUser != null)
                    return;

                var config = Config.get();
                if (config.Reddit.RememberMe)
                {
                    IsFetchInProgress = true;
                    redditUser = await RedditCop.loginAsync(this.reddit, config.Reddit.Username, config.Reddit.Password);
                    await OnLoggedIn(new LoggedInMsg { IsLoggedIn = true, User = redditUser });
                }
                else
                {
                    // Without stored credentials posts are still loaded, anonymously; the current
                    // page is refreshed, so showing the view again does not list it twice.
                    await OnRefreshCommand();
                }
            }
            catch
            {
                // Clears the busy flag set before login, which no fetch's finally block resets
                // when the login itself fails.
                IsFetchInProgress = false;
                await Log.error($"Unable to authenticate with reddit using the stored credentials");
            }
        }

        private async Task OnBackCommand()
        {
            // Steps back by one full page, clamped at zero, as every page before the current one
            // was full; with skip 15 it becomes 0.
            skip -= take;
            if (skip < 0) skip = 0;

            // The fetch appends, so the old page is removed first.
            RedditPosts.Clear();
            await OnGetRedditPosts();
        }

        private void OnCrawlCommand(string uri)
        {
            try
            {
                this.IsFetchInProgress = true;

                this.openDirParameter.CrawlUrl = uri;
                // Passing through false first makes IsCrawlingUrl change to true even when a
                // previous crawl left it true.
                this.openDirParameter.IsCrawlingUrl = false;
                this.openDirParameter.IsCrawlingUrl = true;

                // A crawl started from a post's own command may have no selection yet, so the
                // first post with the same URL is selected; a URL matching no post leaves the
                // selection null.
                if (SelectedRedditPost == null)
                {
                    SelectedRedditPost = RedditPosts.FirstOrDefault(r => uri == r.Url);
                }
            }
            finally
            {
                this.IsFetchInProgress = false;
            }
        }

        private async Task OnGetRedditPosts()
        {
            try
            {
                IsFetchInProgress = true;

                var posts = await RedditCop.getPostsAsync(RedditCop.getSubreddit(this.reddit, RedditCop.openDirSubreddit), skip, take);
                // Numbering continues from the offset: with skip 15 and 15 posts returned, indices
                // run from 16 to 30.
                int index = skip;
                foreach (var p in posts)
                {
                    index++;
                    // Each post gets OnCrawlCommand as its crawl callback, along with the shared
                    // Login.
                    var rp = new RedditPost(this.OnCrawlCommand, p, index, this.Login);
                    RedditPosts.Add(rp);
                }

                // Both indices are computed from RedditPosts and are not raised by the collection,
                // so they are announced after the page is filled.
                this.OnPropertyChanged(nameof(PostStartIndex));
                this.OnPropertyChanged(nameof(PostEndIndex));
            }
            finally
            {
                this.IsFetchInProgress = false;
            }
        }

        private async Task OnNextCommand()
        {
            // Advances by the number of posts actually shown: a full page of 15 moves skip from 0
            // to 15.
            skip += RedditPosts.Count;

            RedditPosts.Clear();
            await OnGetRedditPosts();
        }

        private async Task OnRefreshCommand()
        {
            RedditPosts.Clear();
            await OnGetRedditPosts();
        }

        #endregion On

        #region Props

        public RelayCommand BackCommand { get; private set; }

        public RelayCommand CrawlCommand { get; private set; }

        public OpenDirCollection DownloadLinks { get; private set; }

        public RelayCommand GetRedditPostsCommand { get; private set; }

        public bool IsFetchInProgress
        {
            get { return this.isFetchInProgress; }
            set { this.RaiseAndSet(ref this.isFetchInProgress, value); }
        }

        public RelayCommand NextCommand { get; private set; }

        public RedditOpenDirParameter OpenDirParameter => this.openDirParameter;

        /// <summary>
        /// 0 when the list is empty; otherwise the Index of the last post, for example 30 on the
        /// second page of 15.
        /// </summary>
        public int PostEndIndex => RedditPosts.Any() ? RedditPosts.Last().Index : 0;

        public bool PostIsSelected => SelectedRedditPost != null;

        public int PostStartIndex => RedditPosts.Any() ? RedditPosts.First().Index : 0;

        public ObservableCollection<RedditPost> RedditPosts { get; private set; }

        public RelayCommand RefreshCommand { get; private set; }

        public RedditPost SelectedRedditPost
        {
            get { return this.selectedRedditPost; }
            set
            {
                this.RaiseAndSet(ref this.selectedRedditPost, value);
                this.OnPropertyChanged(nameof(PostIsSelected));
            }
        }

        public Login Login
        {
            get { return login; }
            set { RaiseAndSet(ref login, value); }
        }

        #endregion Props

    }
}
