/*
 * Read-only download settings: target path choice, speed cap and items per download.
 */
namespace Renranex.Lib;

public interface IConfigDownload
{
    bool DownloadToDefaultPath { get; }
    string DownloadPath { get; }
    int MaxDownloadSpeedKbSec { get; }
    int MaxItemsPerDownload { get; }
}
