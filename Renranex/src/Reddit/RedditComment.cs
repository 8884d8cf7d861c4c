/*
 * Wraps one library comment as a bindable view model and builds the tree of replies beneath it.
 * Construction copies the author, score, decoded body and vote colour. Setting IsExpanded then
 * fills Comments with a wrapper for each child, and each child's constructor repeats this, so the
 * whole reply tree is built eagerly. The same Login object is handed to every child and gates the
 * upvote, save and reply commands, which log an error instead of acting when not logged in.
 */
namespace Renranex.Reddit
{
    using Renranex.Lib;
    using RedditSharp.Things;
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    public class RedditComment : NotifyBase
    {
        private static RedditComment dummy = new RedditComment(new RedditSharp.Things.Comment(), null);

        private readonly Comment comment;
        private string author;
        private string body;
        private bool isExpanded;
        private string likedColor;
        private int upvotes;
        /// <summary>
        /// Shared with the owning post and every child comment, so a login recorded on it is seen
        /// by all of them.
        /// </summary>
        private readonly Login loginStatus;

        public RedditComment(Comment comment, Login loginStatus)
        {
            this.loginStatus = loginStatus;
            this.comment = comment;
            // Orange only when Liked is true; null (no vote) and false both give Gray.
            LikedColor = (!comment.Liked.HasValue || !comment.Liked.Value) ? "Gray" : "Orange";
            Author = comment.Author;
            Upvotes = comment.Upvotes;
            // Library text arrives HTML-encoded, so entities such as &amp; are turned back into
            // plain characters before display.
            Body = System.Web.HttpUtility.HtmlDecode(comment.Body);
            Comments = new ObservableCollection<RedditComment>();
            // Must come after Comments is created, because the setter calls TryGetComments, which
            // reads that list.
            IsExpanded = true;
            UpvoteCommand = new RelayCommand(async () => { await OnUpvoteCommand(); });
            SaveCommand = new RelayCommand(async() => { await OnSaveCommand(); });
            // When CommentReply invokes this callback with a comment, the comment is wrapped with
            // the same Login and appended as a child.
            Reply = new CommentReply(comment, (cmt) =>
            {
                Comments.Add(new RedditComment(cmt, loginStatus));
            });
            ShowReplyCommand = new RelayCommand(async () => { await OnShowReplyCommand(); });
        }

        private async Task OnShowReplyCommand()
        {
            if (loginStatus.IsLoggedIn)
            {
                Reply.IsVisible = true;
            }
            else
            {
                await Log.error($"You're not logged-in to reddit");
            }
        }

        private async Task OnSaveCommand()
        {
            if (loginStatus.IsLoggedIn)
            {
                comment.Save();
            }
            else
            {
                await Log.error($"You're not logged-in to reddit");
            }
        }

        private async Task OnUpvoteCommand()
        {
            if (loginStatus.IsLoggedIn)
            {
                // With no vote yet the library Upvote is called; otherwise Liked is flipped, true
                // to false or false to true. The score and colour are then read back from the
                // library object.
                if (!comment.Liked.HasValue)
                {
                    comment.Upvote();
                }
                else
                {
                    comment.Liked = !comment.Liked;
                }

                Upvotes = comment.Upvotes;
                LikedColor = (!comment.Liked.HasValue || !comment.Liked.Value) ? "Gray" : "Orange";
            }
            else
            {
                await Log.error($"You're not logged-in to reddit");
            }
        }

        public string LikedColor
        {
            get => this.likedColor;
            set => this.RaiseAndSet(ref this.likedColor, value);
        }

        public string Author
        {
            get { return author; }
            set { RaiseAndSet(ref author, value); }
        }

        public string Body
        {
            get { return body; }
            set { RaiseAndSet(ref body, value); }
        }

        public ObservableCollection<RedditComment> Comments { get; private set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                RaiseAndSet(ref isExpanded, value);
                if (isExpanded)
                    TryGetComments();
            }
        }

        private void TryGetComments()
        {
            // Loads children only into an empty list, so collapsing and expanding again does not
            // add them twice; a comment with no child list is left empty.
            if (Comments.Count == 0 && comment.Comments != null)
            {
                foreach (var cmt in comment.Comments)
                {
                    Comments.Add(new RedditComment(cmt, loginStatus));
                }
            }
        }

        public int Upvotes
        {
            get { return upvotes; }
            set { RaiseAndSet(ref upvotes, value); }
        }

        public RelayCommand UpvoteCommand { get; private set; }
        public CommentReply Reply { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand ShowReplyCommand { get; private set; }
    }
}
