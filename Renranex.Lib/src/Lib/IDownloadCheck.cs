/*
 * Whether a download may proceed, with an error string.
 */
namespace Renranex.Lib;

public interface IDownloadCheck
{
    bool CanDownload { get; }
    string Error { get; }
}
