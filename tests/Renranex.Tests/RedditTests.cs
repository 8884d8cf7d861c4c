/*
 * Tests RedditCop's login, paging and dumping, and the post, comment, vote and save calls reached
 * through RedditSharp's Reddit and Subreddit types. Writing needs a login, so most tests log in a
 * fresh Reddit before posting.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using RedditSharp;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    public class RedditTests
    {
        [Fact]
        public async Task LoginTakesANameAndAPasswordAndRefusesAnEmptyPassword()
        {
            // getReddit hands back the same instance each time, as the Same assertion at the end
            // checks.
            var reddit = RedditCop.getReddit();

            var user = await RedditCop.loginAsync(reddit.Reddit, "finder", "hunter2");
            // An empty password is refused with AuthenticationException.
            await Assert.ThrowsAsync<AuthenticationException>(() => RedditCop.loginAsync(new Reddit(new RedditAgent()), "finder", ""));

            Assert.Equal("finder", user.Name);
            Assert.IsType<RedditAgent>(reddit.Agent);
            Assert.Same(reddit, RedditCop.getReddit());
        }

        [Fact]
        public async Task SubmittedPostsComeBackNewestFirstPagedBySkipAndTake()
        {
            var reddit = new Reddit(new RedditAgent());
            await RedditCop.loginAsync(reddit, "poster", "pw");
            var board = RedditCop.getSubreddit(reddit, RedditCop.openDirSubreddit);
            // The board may already hold posts, so the count is taken before the five new ones are
            // submitted.
            var before = board.Posts.Count();
            for (var i = 1; i <= 5; i++)
                board.SubmitPost("site " + i, "http://127.0.0.1/site" + i + "/", "", "", false);

            // Posts come newest first: skip 0 and take 2 give sites 5 and 4, and skip 2 and take 2
            // give sites 3 and 2. The first call opens the board again by name and still sees the
            // same posts.
            var first = await RedditCop.getPostsAsync(RedditCop.getSubreddit(reddit, RedditCop.openDirSubreddit), 0, 2);
            var second = await RedditCop.getPostsAsync(board, 2, 2);

            Assert.Equal(before + 5, board.Posts.Count());
            Assert.Equal(new[] { "site 5", "site 4" }, first.Select(p => p.Title));
            Assert.Equal(new[] { "site 3", "site 2" }, second.Select(p => p.Title));
            Assert.Equal("poster", first[0].AuthorName);
        }

        [Fact]
        public void WritingWithoutALoginIsRefused()
        {
            var reader = new Reddit(new RedditAgent());
            var board = RedditCop.getSubreddit(reader, "/r/nologin");

            // A Reddit that has not logged in cannot submit, and the failed submit leaves the
            // board empty.
            Assert.Throws<AuthenticationException>(() => board.SubmitPost("site", "http://127.0.0.1/", "", "", false));
            Assert.Empty(board.Posts);
        }

        [Fact]
        public async Task CommentReplyVoteAndSaveOnAPost()
        {
            var reddit = new Reddit(new RedditAgent());
            await RedditCop.loginAsync(reddit, "talker", "pw");
            var post = RedditCop.getSubreddit(reddit, "/r/talk").SubmitPost("site", "http://127.0.0.1/", "", "", false);

            var comment = post.Comment("nice find");
            var reply = comment.Reply("thanks");
            post.Upvote();
            // Setting Liked to false counts as a downvote, giving -1.
            comment.Liked = false;
            reply.Save();

            Assert.Equal(1, post.Upvotes);
            Assert.Equal(-1, comment.Upvotes);
            Assert.Equal("thanks", post.Comments.Single().Comments.Single().Body);
            // CommentCount is 1 although a reply exists, so the reply is not counted.
            Assert.Equal(1, post.CommentCount);
        }

        [Fact]
        public async Task DumpWritesThePostsWhoseHostAnswers()
        {
            var reddit = new Reddit(new RedditAgent());
            await RedditCop.loginAsync(reddit, "dumper", "pw");
            var board = RedditCop.getSubreddit(reddit, "/r/dumptest");
            board.SubmitPost("alive", "http://127.0.0.1:8080/files/", "", "", false);
            board.SubmitPost("gone", "http://nothing-here.invalid/files/", "", "", false);
            board.SubmitPost("self", "https://www.reddit.com/r/dumptest/", "", "", false);
            // dumpAllPost writes mylist2.txt in the working folder, so the old file is removed and
            // only this run's lines are read.
            File.Delete("mylist2.txt");

            await RedditCop.dumpAllPost(board);

            // Of the three posts, only the first is written, as title|url; the .invalid host and
            // the reddit.com link are left out.
            Assert.Equal(new[] { "alive|http://127.0.0.1:8080/files/" }, File.ReadAllLines("mylist2.txt"));
        }
    }
}
