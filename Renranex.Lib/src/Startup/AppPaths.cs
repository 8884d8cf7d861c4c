using System.IO;
using Syroot.Windows.IO;

namespace Renranex.Startup;

/// <summary>
/// The static constructor runs once, on first access. It creates Downloads\Renranex if missing, so
/// the first touch of any path can do disk I/O and throw.
/// </summary>
internal static class AppPaths
{
    internal static readonly string DataFolder;
    internal static readonly string DownloadsDirectory;
    internal static readonly string AppFolder;
    internal static readonly string DbFile;
    /// <summary>
    /// A single shared lock object. It is exposed as Db.key but is not taken by any Db method
    /// shown.
    /// </summary>
    internal static readonly object SyncLock;
    internal static int Counter;

    static AppPaths()
    {
        DownloadsDirectory = new KnownFolder(KnownFolderType.Downloads).Path;
        AppFolder = Path.Combine(DownloadsDirectory, "Renranex");
        if (!Directory.Exists(AppFolder))
        {
            Directory.CreateDirectory(AppFolder);
        }
        DataFolder = AppFolder;
        DbFile = Path.Combine(DataFolder, "renranex.db");
        SyncLock = new object();
    }
}
