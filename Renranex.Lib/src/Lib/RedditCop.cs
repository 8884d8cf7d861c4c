/*
 * Keeps one RedditSharp client for the whole process and wraps login, paged post fetching and a
 * full subreddit dump. A factory function checks a shared reference cell, builds an agent and
 * client on first use and stores them, so later calls get the same handle. Login and paging run on
 * the thread pool through small objects that carry their arguments into Task.Run, and paging
 * drains a state-machine sequence into an array. The dump is an F# async workflow that appends a
 * "title|url" line to mylist2.txt for each accepted post, then disposes the writer and prints a
 * message.
 */
using Renranex.Startup;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Linq;
using RedditSharp;
using RedditSharp.Things;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Renranex.Lib
{
    /// <summary>
    /// The interface and entry point for anything using Reddit API.
    /// </summary>
    public static partial class RedditCop
    {
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed partial class RedditHandle : IReddit
        {
            /// <summary>
            /// The agent is kept beside the client so IReddit callers can reach both the agent and
            /// the client built on it.
            /// </summary>
            public RedditAgent agent;

            public RedditSharp.Reddit Client;

            public RedditHandle(RedditAgent agent, RedditSharp.Reddit client)
            {
                this.agent = agent;
                this.Client = client;
            }

            /// <summary>
            /// Explicit interface members, so these are reachable only through an IReddit
            /// reference.
            /// </summary>
            RedditSharp.Reddit IReddit.Reddit
            {
                get
                {
                    return this.Client;
                }
            }

            RedditAgent IReddit.Agent
            {
                get
                {
                    return this.agent;
                }
            }
        }

        [Serializable]
        internal class RedditFactory : FSharpFunc<Unit, IReddit>
        {
            public override IReddit Invoke(Unit unitVar0)
            {
                // c is 1 when the shared cell is still empty, which selects the build branch;
                // otherwise the stored handle is returned as is.
                int c;
                if (RedditCop.RedditRef.contents != null)
                {
                    c = 0;
                }
                else
                {
                    c = 1;
                }
                if (c != 0)
                {
                    RedditAgent agent = new RedditAgent();
                    // RateLimit is a static setting on WebAgent, so Burst mode applies to every
                    // agent in the process, and it is set before the client is constructed.
                    RedditSharp.WebAgent.RateLimit = RedditSharp.WebAgent.RateLimitMode.Burst;
                    RedditSharp.Reddit r = new RedditSharp.Reddit(agent);
                    // Storing the handle in the shared cell is what makes later calls skip
                    // construction and return this same instance.
                    RedditCop.RedditRef.contents = new RedditCop.RedditHandle(agent, r);
                    return RedditCop.RedditRef.contents;
                }
                return RedditCop.RedditRef.contents;
            }

            internal RedditFactory()
            {
            }
        }

        /// <summary>
        /// The board of open directories.
        /// </summary>
        public static string openDirSubreddit
        {
            // The value carries the "/r/" prefix.
            get { return "/r/opendirectories"; }
        }

        /// <summary>
        /// The client shared by the whole process, made on first use.
        /// </summary>
        public static IReddit getReddit()
        {
            // F# unit is passed as null here; the factory returns the handle cached in
            // RedditStore, building it on the first call.
            return getRedditInternal.Invoke(null);
        }

        public static Subreddit getSubreddit(Reddit reddit, string name)
        {
            return reddit.GetSubreddit(name);
        }

        internal static FSharpFunc<Unit, IReddit> getRedditInternal
        {
            get
            {
                // Both properties read the fields that RedditStore fills in its static
                // constructor.
                return RedditStore.LazyReddit;
            }
        }

        internal static FSharpRef<IReddit> RedditRef
        {
            get
            {
                return RedditStore.RedditCell;
            }
        }

        /// <summary>
        /// Login, get autheticated user object.
        /// </summary>
        /// <param name="redditInstance">A Reddit instance.</param>
        /// <param name="username">Username of the user.</param>
        /// <param name="password">Password of the user.</param>
        public static Task<AuthenticatedUser> loginAsync(Reddit redditInstance, string username, string password)
        {
            // LogIn runs on the thread pool; if it throws, the exception surfaces through the
            // returned task rather than on the caller's thread.
            return Task.Run<AuthenticatedUser>(new Func<AuthenticatedUser>(new RedditCop.LoginInvoker(redditInstance, username, password).Invoke));
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class LoginInvoker
        {
            public Reddit redditInstance;

            public string username;

            public string password;

            public LoginInvoker(Reddit redditInstance, string username, string password)
            {
                this.redditInstance = redditInstance;
                this.username = username;
                this.password = password;
            }

            internal AuthenticatedUser Invoke()
            {
                return this.redditInstance.LogIn(this.username, this.password, true);
            }
        }

        /// <summary>
        /// Hand-written enumerator over posts. State 0 means not started, 1 means the enumerator is
        /// open, 2 means an item was just produced, and 3 means finished.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class PostSequence : GeneratedSequenceBase<Post>
        {
            public IEnumerable<Post> posts;

            public Post PostItem;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<Post> @enum;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Post current;

            public PostSequence(IEnumerable<Post> posts, Post postItem, IEnumerator<Post> @enum, int state, Post current)
            {
                this.posts = posts;
                this.PostItem = postItem;
                this.@enum = @enum;
                this.State = state;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 when current holds a new post and 0 when the sequence is done; next is
            /// never assigned. Trace: the first call, in state 0, opens the enumerator and moves to
            /// 2 if MoveNext succeeds; later calls stay in 2 until MoveNext fails, then fall
            /// through to state 3.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Post> next)
            {
                if (this.State == 3)
                {
                    this.current = null;
                    return 0;
                }
                // Entering in state 1 skips straight to finishing, because that state remains only
                // if a call stopped between opening the enumerator and a completed MoveNext.
                if (this.State != 1)
                {
                    if (this.State == 2)
                    {
                        this.PostItem = null;
                    }
                    else
                    {
                        this.@enum = this.posts.GetEnumerator();
                        this.State = 1;
                    }
                    if (this.@enum.MoveNext())
                    {
                        this.PostItem = this.@enum.Current;
                        this.State = 2;
                        this.current = this.PostItem;
                        return 1;
                    }
                }
                this.State = 3;
                // The enumerator is disposed and nulled once here, and the state is already 3, so
                // Close finds nothing left to release.
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Post>>(this.@enum);
                this.@enum = null;
                this.current = null;
                return 0;
            }

            public override void Close()
            {
                Exception error = null;
                // The state is set to 3 before Dispose, so a throwing Dispose still ends the loop;
                // the last caught exception is rethrown afterwards.
                while (this.State != 3)
                {
                    try
                    {
                        if (this.State != 0)
                        {
                            this.State = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Post>>(this.@enum);
                        }
                        this.State = 3;
                        this.current = null;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }
                if (error != null)
                {
                    throw error;
                }
            }

            public override bool CheckClose
            {
                get
                {
                    // True only in states 1 and 2, when an enumerator may still be open.
                    return this.State != 0 && this.State != 3;
                }
            }

            [DebuggerNonUserCode]
            public override Post LastGenerated
            {
                get
                {
                    return this.current;
                }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<Post> GetFreshEnumerator()
            {
                // A fresh instance starts in state 0, so each enumeration calls GetEnumerator on
                // posts again.
                return new RedditCop.PostSequence(this.posts, null, null, 0, null);
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class PostArrayBuilder
        {
            public IEnumerable<Post> posts;

            public PostArrayBuilder(IEnumerable<Post> posts)
            {
                this.posts = posts;
            }

            internal Post[] Invoke()
            {
                // ToArray drains the sequence, so any lazy listing work in posts happens inside
                // the task.
                return SeqModule.ToArray<Post>(new RedditCop.PostSequence(this.posts, null, null, 0, null));
            }
        }

        /// <summary>
        /// Take a number of posts from a subreddit. Pagination, simple.
        /// </summary>
        /// <param name="subreddit">Subreddit instance.</param>
        /// <param name="skip">Number of posts to skip.</param>
        /// <param name="take">Number of posts to take after skipping.</param>
        public static Task<Post[]> getPostsAsync(Subreddit subreddit, int skip, int take)
        {
            // Logging happens on the caller's thread, before the task starts.
            Log.info<string>("Fetching posts from " + subreddit.DisplayName);
            // Skip and Take are lazy, and nothing is read until the array is built inside the
            // task. For example, skip 25 and take 10 give the 26th to 35th posts in listing order.
            IEnumerable<Post> skipped = Enumerable.Skip<Post>(subreddit.Posts, skip);
            IEnumerable<Post> taken = Enumerable.Take<Post>(skipped, take);
            return Task.Run<Post[]>(new Func<Post[]>(new RedditCop.PostArrayBuilder(taken).Invoke));
        }

        [Serializable]
        internal class PostWriter : FSharpFunc<Post, FSharpAsync<Unit>>
        {
            public StreamWriter writer;

            public FSharpRef<int> counter;

            internal PostWriter(StreamWriter writer, FSharpRef<int> counter)
            {
                this.writer = writer;
                this.counter = counter;
            }

            /// <summary>
            /// The work runs at once, blocking each step with RunSynchronously, and then an empty
            /// workflow is returned, so each post is handled in full while For iterates.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Post post)
            {
                // The match is a substring test on the whole URI, so any URL containing
                // "reddit.com" anywhere is skipped.
                if (!post.Url.AbsoluteUri.Contains("reddit.com"))
                {
                    // When Html.isDomainAlive returns false for the host, the post is dropped and
                    // the counter is left unchanged.
                    if (!Html.isDomainAlive(post.Url.Host, 5000.0))
                    {
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    FSharpAsync<Unit> step = FSharpAsync.AwaitTask(this.writer.WriteLineAsync(post.Title + "|" + post.Url.AbsoluteUri));
                    FSharpAsync.RunSynchronously<Unit>(step, null, null);
                    // The counter lives in a ref cell shared by every call made from one
                    // SubredditDumper run.
                    this.counter.contents += 1;
                    // Pauses 500 milliseconds after each written post.
                    step = FSharpAsync.Sleep(500);
                    FSharpAsync.RunSynchronously<Unit>(step, null, null);
                    // The counter starts at 1, so after the first write it is 2 and the writer
                    // flushes; flushes then follow the 3rd, 5th and later odd-numbered writes.
                    if (this.counter.contents % 2 == 0)
                    {
                        step = FSharpAsync.AwaitTask(this.writer.FlushAsync());
                        FSharpAsync.RunSynchronously<Unit>(step, null, null);
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal class DoneMessagePrinter : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public StreamWriter writer;

            internal DoneMessagePrinter(StreamWriter writer)
            {
                this.writer = writer;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Disposing the writer flushes any lines still buffered. This runs only after the
                // loop finishes; if a post throws, this step is not reached, and the Using around
                // the workflow disposes the writer instead.
                this.writer.Dispose();
                // The message is written without a trailing newline.
                PrintfFormat<Unit, TextWriter, Unit, Unit, Unit> format = new PrintfFormat<Unit, TextWriter, Unit, Unit, Unit>("Done fetching posts");
                PrintfModule.PrintFormatToTextWriter<Unit>(Console.Out, format);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        [Serializable]
        internal class SubredditDumper : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Subreddit subreddit;

            internal SubredditDumper(Subreddit subreddit)
            {
                this.subreddit = subreddit;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // AppendText opens the file relative to the current directory, creating it if
                // needed and keeping existing lines.
                StreamWriter writer = File.AppendText("mylist2.txt");
                FSharpRef<int> counter = new FSharpRef<int>(1);
                // Using disposes the writer when the workflow ends or fails. Inside it, For runs
                // PostWriter over every post in the listing, and Combine then runs
                // DoneMessagePrinter.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using<StreamWriter, Unit>(writer, FSharpFunc<StreamWriter, FSharpAsync<Unit>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Combine<Unit>(ExtraTopLevelOperators.DefaultAsyncBuilder.For<Post>(this.subreddit.Posts, new RedditCop.PostWriter(writer, counter)), ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RedditCop.DoneMessagePrinter(writer)))));
            }
        }

        /// <summary>
        /// Dump all posts from a subreddit (that are alive, not from reddit.com).
        /// </summary>
        /// <param name="subreddit">Subreddit instance.</param>
        public static Task<Unit> dumpAllPost(Subreddit subreddit)
        {
            // Delay defers opening the file until the workflow starts. StartAsTask starts it at
            // once with the default cancellation token, and the returned task faults if any step
            // throws.
            FSharpAsync<Unit> asynchronousWorkflow = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RedditCop.SubredditDumper(subreddit));
            return FSharpAsync.StartAsTask<Unit>(asynchronousWorkflow, null, null);
        }
    }
}
