/*
 * Holds one shared lock object, created once in the static constructor, and a reference counter;
 * both are hidden from the debugger's variable view.
 */
namespace Renranex.Startup
{
    using System.Diagnostics;

    internal static class SyncState
    {        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly static object SyncRoot;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int RefCount;
        static SyncState()
        {
            SyncRoot = new object();
        }
    }
}
