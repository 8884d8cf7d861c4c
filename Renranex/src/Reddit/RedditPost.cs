/*
 * Presents one submission in the post list: title, flair, self text, score, age line, thumbnail
 * and comments, with commands to vote, crawl links, add a favourite and post a comment. Crawl
 * requests go through the onCrawl callback supplied by the list owner, and favourites are
 * published as an AddFaveMsg through Hub. Voting and commenting call the library Post, with the
 * blocking calls moved onto the thread pool. Comments are loaded the first time the comment panel
 * is opened, and a newly posted comment is inserted at the top.
 */
namespace Renranex.Reddit
{
    using Renranex.Lib;
    using Msg;
    using RedditSharp.Things;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    public class RedditPost : NotifyBase, IDisposable
    {
        private bool canShowComment;
        private RedditPostFlair flair;
        private string commentInfo;
        private int index;
        private string selfText;
        private string submissionInfo;
        private string title;
        private RedditUpvote upvote;
        private string url;
        private string urlDomain;
        private Action<string> onCrawl;
        private BitmapImage thumbnailImage;
        private bool hasThumbnail;

        private readonly RedditSharp.Reddit reddit;

        private readonly RedditAgent agent;

        public RedditPost(Action<string> oncrawl, Post post, int index, Login loginStatus)
        {
            this.loginStatus = loginStatus;
            this.onCrawl = oncrawl;
            flair = new RedditPostFlair();
            // Flair shows only for non-blank text; text containing "dead" in any case marks the
            // link dead, which also turns the flair red.
            if (!string.IsNullOrWhiteSpace(post.LinkFlairText))
            {
                flair.Show = true;
                flair.Text = post.LinkFlairText;
                flair.IsLinkDead = post.LinkFlairText.ToLowerInvariant().Contains("dead");
            }

            // Captured once here; OnUpvoteCommand updates Upvote.Liked, not this property.
            this.Liked = post.Liked;
            // Blank lines are dropped, so "a\n\nb" becomes "a\r\nb".
            this.selfText = RemoveEmptyLines(post.SelfText);
            this.HasSelfText = !string.IsNullOrWhiteSpace(this.selfText);
            // Starts empty so IsUrlSelectedFromSelfText is false until text is selected.
            this.selectedSelfText = "";
            this.index = index;
            this.upvote = new RedditUpvote
            {
                UpvoteCount = post.Upvotes,
                Liked = post.Liked
            };
            this.post = post;
            this.title = System.Web.HttpUtility.HtmlDecode(post.Title);
            this.Url = post.Url.AbsoluteUri;
            // Host name only, wrapped in brackets.
            this.UrlDomain = $"({post.Url.Host})";
            canShowComment = false;

            var timeDiff = DateTime.UtcNow - post.CreatedUTC;
            // Whole days once a day has passed, otherwise whole hours: 30 hours gives "1 days", 90
            // minutes gives "1 hours", and anything under an hour gives "0 hours".
            var ago = timeDiff >= TimeSpan.FromDays(1) ? $"{timeDiff.Days} days" : $"{timeDiff.Hours} hours";
            this.submissionInfo = $"submitted {ago} ago by {post.AuthorName}";
            this.CommentInfo = $"{post.CommentCount} comments";

            // Toggles the comment panel and loads comments only when it is being opened.
            this.ShowCommentCommand = new RelayCommand(() =>
            {
                this.CanShowComment = !this.CanShowComment;
                if (this.CanShowComment)
                    this.TryGetComments();
            });

            this.UpvoteCommand = new RelayCommand(async () => { await OnUpvoteCommand(); });
            this.CrawlCommand = new RelayCommand(OnCrawlCommand);
            this.CrawlSelfTextCommand = new RelayCommand(OnCrawlSelfTextCommand);
            this.AddFavoriteCommand = new RelayCommand(OnAddFavorite);

            // Enabled only while NewCommentText is not blank; the NewCommentText setter asks for
            // this to be re-evaluated.
            this.NewCommentCommand = new RelayCommand(CanPostNewComment, OnNewCommentCommand);
            this.Comments = new System.Collections.ObjectModel.ObservableCollection<RedditComment>();
            this.GetThumbnail(post.Thumbnail);
        }

        private void OnCrawlSelfTextCommand()
        {
            // Crawls only when the current self-text selection parses as a URI.
            if(IsUrlSelectedFromSelfText)
                onCrawl(SelectedSelfText);
        }

        private void OnCrawlCommand()
        {
            onCrawl(Url);
        }

        private bool CanPostNewComment(object art)
        {
            return !string.IsNullOrWhiteSpace(NewCommentText);
        }

        private async void OnNewCommentCommand(object arg)
        {
            if (!string.IsNullOrWhiteSpace(NewCommentText))
            {
                // The blocking library call runs on the thread pool; the returned comment's Body
                // is then set to the submitted text so the wrapper shows it.
                var cmt = await Task.Run(() => post.Comment(NewCommentText));
                cmt.Body = NewCommentText;
                var newCmt = new RedditComment(cmt, loginStatus);

                // Clearing the text also disables NewCommentCommand until something is typed
                // again.
                NewCommentText = string.Empty;

                Comments.Insert(0, newCmt);
            }
        }

        private string RemoveEmptyLines(string selfText)
        {
            var lines = selfText.Split(new [] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join("\r\n", lines);
        }

        private async Task OnUpvoteCommand()
        {
            if (loginStatus.IsLoggedIn)
            {
                // Same vote rule as RedditComment: upvote when there is no vote, otherwise flip
                // Liked; both library calls run on the thread pool.
                if (!post.Liked.HasValue)
                {
                    await Task.Run(() => post.Upvote());
                }
                else
                {
                    await Task.Run(() => post.Liked = !post.Liked);
                }
                // Refreshing the shared RedditUpvote updates both count and colour in the view,
                // since its Liked setter recolours it.
                Upvote.UpvoteCount = post.Upvotes;
                Upvote.Liked = post.Liked;
            }
            else
            {
                await Log.error($"You're not logged-in to reddit");
            }
        }

        private void GetThumbnail(Uri thumbnail)
        {
            // An empty thumbnail string leaves ThumbnailImage null, so HasThumbnail becomes false.
            if (!string.IsNullOrEmpty(thumbnail.OriginalString))
            {
                var image = new BitmapImage(thumbnail);
                ThumbnailImage = image;
            }
            HasThumbnail = this.ThumbnailImage != null;
        }

        private void OnAddFavorite()
        {
            // The favourite is published as a message rather than stored here; new Uri(Url) needs
            // an absolute URI, which the AbsoluteUri set in the constructor provides.
            Hub.send(new AddFaveMsg { Uri = new Uri(Url) });
        }

        public RedditPostFlair Flair
        {
            get => this.flair;
            set => this.RaiseAndSet(ref this.flair, value);
        }

        public bool CanShowComment
        {
            get { return canShowComment; }
            set { RaiseAndSet(ref canShowComment, value); }
        }

        private string selectedSelfText;
        private Login loginStatus;
        private string newCommentText;

        public string SelectedSelfText
        {
            get => this.selectedSelfText;
            set
            {
                this.RaiseAndSet(ref this.selectedSelfText, value);
                // IsUrlSelectedFromSelfText is computed from the selection, so its change is
                // raised here as well.
                this.OnPropertyChanged(nameof(this.IsUrlSelectedFromSelfText));
            }
        }

        public bool IsUrlSelectedFromSelfText
        {
            get
            {
                // True only when the whole selection parses as an absolute URI; relative text and
                // null both throw and give false. The crawl action checks this before calling
                // onCrawl.
                try
                {
                    new Uri(SelectedSelfText);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string SelfText
        {
            get { return selfText; }
            set { RaiseAndSet(ref selfText, value); }
        }

        public string CommentInfo
        {
            get => this.commentInfo;
            set { this.RaiseAndSet(ref this.commentInfo, value); }
        }

        public ObservableCollection<RedditComment> Comments { get; private set; }

        public int Index
        {
            get { return this.index; }
            set { this.RaiseAndSet(ref this.index, value); }
        }

        public Post post { get; }

        public ICommand ShowCommentCommand { get; private set; }

        public string SubmissionInfo
        {
            get => this.submissionInfo;
            set { this.RaiseAndSet(ref this.submissionInfo, value); }
        }

        public string Title
        {
            get => this.title;
            set { this.RaiseAndSet(ref this.title, value); }
        }

        public RedditUpvote Upvote
        {
            get => this.upvote;
            set { this.RaiseAndSet(ref this.upvote, value); }
        }

        public string Url
        {
            get => this.url;
            set { this.RaiseAndSet(ref this.url, value); }
        }

        public string UrlDomain
        {
            get => this.urlDomain;
            set { this.RaiseAndSet(ref this.urlDomain, value); }
        }

        public bool HasSelfText { get; }
        public RelayCommand CrawlCommand { get; private set; }
        public RelayCommand AddFavoriteCommand { get; private set; }
        public Uri ThumbnailUri { get; private set; }

        public BitmapImage ThumbnailImage
        {
            get => this.thumbnailImage;
            set => this.RaiseAndSet(ref this.thumbnailImage, value);
        }

        public bool HasThumbnail
        {
            get => this.hasThumbnail;
            set => this.RaiseAndSet(ref this.hasThumbnail, value);
        }

        public RelayCommand UpvoteCommand { get; private set; }
        public bool? Liked { get; private set; }

        public RelayCommand NewCommentCommand { get; private set; }

        public string NewCommentText
        {
            get => this.newCommentText;
            set
            {
                this.RaiseAndSet(ref this.newCommentText, value);
                this.NewCommentCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand CrawlSelfTextCommand { get; private set; }

        public void Dispose()
        {
            // Drops the reference to the list owner's crawl callback.
            onCrawl = null;
        }

        private void TryGetComments()
        {
            // Fills the list only while it is empty, so hiding and reshowing the panel does not
            // add the comments again.
            if (Comments.Count == 0)
            {
                foreach (var cmt in post.Comments)
                {
                    Comments.Add(new RedditComment(cmt, loginStatus));
                }
            }
        }
    }
}
