// Stand-in for the RedditSharp client (not served here; Reddit itself cannot be reached). Every
// Reddit instance of the process shares one in-memory Reddit, empty at start. As on the real
// service, a login with an empty name or password is refused, reading needs no login, and writing
// (submit, comment, reply, vote, save) needs a logged-in user.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using RedditSharp.Things;

namespace RedditSharp
{
    public interface IWebAgent
    {
        HttpWebRequest CreateRequest(string url, string method);
    }

    public class WebAgent : IWebAgent
    {
        public enum RateLimitMode
        {
            Pace,
            SmallBurst,
            Burst,
            None
        }

        public static RateLimitMode RateLimit { get; set; }

        public virtual HttpWebRequest CreateRequest(string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            return request;
        }
    }

    public class Reddit
    {
        internal static readonly object Sync = new object();
        private static readonly Dictionary<string, Subreddit> subreddits = new Dictionary<string, Subreddit>(StringComparer.OrdinalIgnoreCase);

        public Reddit(IWebAgent agent)
        {
            WebAgent = agent;
        }

        public IWebAgent WebAgent { get; private set; }

        public AuthenticatedUser User { get; private set; }

        public AuthenticatedUser LogIn(string username, string password, bool useSsl)
        {
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                throw new AuthenticationException("Incorrect login.");
            User = new AuthenticatedUser(username);
            return User;
        }

        public Subreddit GetSubreddit(string name)
        {
            var displayName = name.Trim().TrimStart('/');
            if (displayName.StartsWith("r/", StringComparison.OrdinalIgnoreCase))
                displayName = displayName.Substring(2);
            displayName = displayName.TrimEnd('/');
            lock (Sync)
            {
                if (!subreddits.TryGetValue(displayName, out var data))
                {
                    data = new Subreddit(displayName, null);
                    subreddits[displayName] = data;
                }
                return new Subreddit(displayName, this, data.posts);
            }
        }

        internal AuthenticatedUser RequireUser()
        {
            if (User == null)
                throw new AuthenticationException("No user logged in.");
            return User;
        }
    }
}
