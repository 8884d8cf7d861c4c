/*
 * Outcome of a crawl: the found ILink array and an error string.
 */
namespace Renranex.Lib;

public interface ICrawlResult
{
    ILink[] Links { get; }
    string Error { get; }
}
