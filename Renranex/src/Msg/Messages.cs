using System;
using Renranex.OpenDirectory;
using RedditSharp.Things;

namespace Renranex.Msg
{
    /// <summary>
    /// Asks the main menu to save a site as a favourite.
    /// </summary>
    public class AddFaveMsg
    {
        public Uri Uri { get; set; }
    }

    public class CancelAllDownloadMsg
    {
    }

    public class ResumeAllDownloadMsg
    {
    }

    public class ClearCompletedDownloadMsg
    {
    }

    /// <summary>
    /// Sent after a Reddit login; User is null when it failed.
    /// </summary>
    public class LoggedInMsg
    {
        public bool IsLoggedIn { get; set; }
        public AuthenticatedUser User { get; set; }
    }

    /// <summary>
    /// Sent whenever a node of the crawled tree is checked or unchecked.
    /// </summary>
    public class TreeContentSelectionMsg
    {
        public OpenDirLink Link { get; set; }
    }
}
