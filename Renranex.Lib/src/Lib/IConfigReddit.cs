/*
 * Read-only Reddit settings: stored login, remember flag, opening on startup and comment depth.
 */
namespace Renranex.Lib;
public interface IConfigReddit
{
    bool RememberMe { get; }
    string Username { get;}
    string Password { get;}

    bool OpenRedditOnStartup { get;}
    int RedditCommentDepth { get;}
}
