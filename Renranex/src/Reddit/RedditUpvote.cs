/*
 * Holds a post's score and vote state for binding, deriving the display colour from the vote.
 */
namespace Renranex.Reddit
{
    using Renranex.Lib;

    public class RedditUpvote : NotifyBase
    {
        private int upvoteCount;
        private readonly string likedColor = "Orange";
        private readonly string dislikedColor = "DarkGray";
        /// <summary>
        /// Starts as the not-liked colour, matching a null Liked before the setter first runs.
        /// </summary>
        private string color = "DarkGray";
        private int downvoteCount;
        private bool? liked;

        public RedditUpvote()
        {
        }

        public string Color
        {
            get => this.color;
            set => this.RaiseAndSet(ref this.color, value);
        }

        public int UpvoteCount
        {
            get => this.upvoteCount;
            set => this.RaiseAndSet(ref this.upvoteCount, value);
        }


        public bool? Liked
        {
            get => this.liked;
            set
            {
                this.RaiseAndSet(ref this.liked, value);
                // Only a true vote gives Orange; null (no vote) and false both fall through to
                // DarkGray.
                if (this.liked ?? false)
                {
                    this.Color = this.likedColor;
                    return;
                }

                this.Color= dislikedColor;
            }
        }
    }
}
