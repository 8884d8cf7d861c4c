/*
 * Forwards to AppPaths: path and DataDirectory both give Downloads\Renranex, while RoamingFolder
 * gives Downloads.
 */
using Renranex.Startup;

namespace Renranex.IO;

public static class AppData
{
    public static string path => AppPaths.DataFolder;

    internal static string RoamingFolder => AppPaths.DownloadsDirectory;

    internal static string DataDirectory => AppPaths.AppFolder;
}
