/*
 * A chosen download path and whether it is valid.
 */
namespace Renranex.Lib;
public interface IPathSelection {
    string    DownloadPath { get; }
    bool      IsValid { get; }
}
