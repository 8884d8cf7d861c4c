/*
 * Read-only settings: crawl depth, home URL, and random-wait, download, Reddit, proxy and FTP
 * groups.
 */
namespace Renranex.Lib;

public interface IConfig
{
    int CrawlDepth { get; }
    IRandomWait RandomWait { get; }
    IConfigDownload Download { get; }
    IConfigReddit Reddit { get; }
    IConfigProxy Proxy { get; }
    IFtpSettings FtpSettings { get; }
    string HomeUrl { get; }
}
