/*
 * Holds the process-wide reference cell and the factory that fills it, both created in the static
 * constructor.
 */
using Renranex.Lib;
using Microsoft.FSharp.Core;
using System.Diagnostics;

namespace Renranex.Startup
{
    internal static class RedditStore
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpFunc<Unit, IReddit> LazyReddit;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpRef<IReddit> RedditCell;

        static RedditStore()
        {
            // The cell starts null, so the first factory call builds the client.
            RedditCell = new FSharpRef<IReddit>(null);
            LazyReddit = new RedditCop.RedditFactory();
        }
    }
}
