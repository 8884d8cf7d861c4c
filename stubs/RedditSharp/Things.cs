// Stand-in for RedditSharp's things (not served here): the users, boards, posts and comments of the
// in-memory Reddit that Reddit.cs describes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RedditSharp.Things
{
    public class AuthenticatedUser
    {
        internal AuthenticatedUser(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public int LinkKarma { get; internal set; }
    }

    /// <summary>Score and vote of a post or comment; a vote needs a logged-in user.</summary>
    public abstract class VotableThing
    {
        private bool? liked;
        internal Reddit reddit;

        public int Upvotes { get; private set; }

        public bool? Liked
        {
            get { return liked; }
            set
            {
                reddit.RequireUser();
                lock (Reddit.Sync)
                {
                    Upvotes += Score(value) - Score(liked);
                    liked = value;
                }
            }
        }

        public void Upvote()
        {
            Liked = true;
        }

        private static int Score(bool? vote)
        {
            return vote.HasValue ? (vote.Value ? 1 : -1) : 0;
        }
    }

    public class Comment : VotableThing
    {
        internal readonly List<Comment> replies = new List<Comment>();

        public Comment()
        {
        }

        public string Author { get; internal set; }

        public string Body { get; set; }

        public bool Saved { get; private set; }

        public IEnumerable<Comment> Comments
        {
            get { lock (Reddit.Sync) return replies.ToArray(); }
        }

        public void Save()
        {
            reddit.RequireUser();
            Saved = true;
        }

        public Comment Reply(string message)
        {
            return Add(reddit, replies, message);
        }

        internal static Comment Add(Reddit reddit, List<Comment> target, string message)
        {
            var user = reddit.RequireUser();
            var comment = new Comment { reddit = reddit, Author = user.Name, Body = message };
            lock (Reddit.Sync) target.Add(comment);
            return comment;
        }
    }

    public class Post : VotableThing
    {
        internal readonly List<Comment> comments = new List<Comment>();

        public Uri Url { get; internal set; }
        public string Title { get; internal set; }
        public string LinkFlairText { get; internal set; }
        public string SelfText { get; internal set; }
        public DateTime CreatedUTC { get; internal set; }
        public string AuthorName { get; internal set; }
        public Uri Thumbnail { get; internal set; }

        public int CommentCount
        {
            get { lock (Reddit.Sync) return comments.Count; }
        }

        public IEnumerable<Comment> Comments
        {
            get { lock (Reddit.Sync) return comments.ToArray(); }
        }

        public Comment Comment(string message)
        {
            return Things.Comment.Add(reddit, comments, message);
        }
    }

    public class Subreddit
    {
        internal readonly List<Post> posts;
        private readonly Reddit reddit;

        internal Subreddit(string displayName, Reddit reddit, List<Post> posts = null)
        {
            DisplayName = displayName;
            this.reddit = reddit;
            this.posts = posts ?? new List<Post>();
        }

        public string DisplayName { get; private set; }

        /// <summary>The board's posts, newest first.</summary>
        public IEnumerable<Post> Posts
        {
            get
            {
                lock (Reddit.Sync) return posts.AsEnumerable().Reverse().ToArray();
            }
        }

        /// <summary>
        /// captchaId, captchaAnswer and resubmit are ignored in this stub and nothing is sent
        /// anywhere, unlike RedditSharp, which sends them to Reddit in the submit request.
        /// </summary>
        public Post SubmitPost(string title, string url, string captchaId, string captchaAnswer, bool resubmit)
        {
            var user = reddit.RequireUser();
            var post = new Post
            {
                reddit = reddit,
                Title = title,
                Url = new Uri(url),
                SelfText = "",
                CreatedUTC = DateTime.UtcNow,
                AuthorName = user.Name,
                Thumbnail = new Uri("", UriKind.Relative)
            };
            lock (Reddit.Sync)
            {
                posts.Add(post);
                user.LinkKarma += 1;
            }
            return post;
        }
    }
}
