/*
 * Turns the single saved settings row into immutable setting records, and records back into a row.
 * get reads the first row on every call, and current only calls get, so each read of current goes
 * back to the database. Callers that need several values read current once. set fills a new
 * DbConfig from an IConfig. The get* factories and create build the private records, and the two
 * helpers turn saved values into a WebProxy and a checked folder choice.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using FluentFTP;
using Microsoft.FSharp.Core;
using Renranex.IO;

namespace Renranex.Lib
{
    /// <summary>
    /// The settings, read from and written to the single DbConfig row; Db.init must have run.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Config
    {
        public static IConfig current
        {
            get { return get(); }
        }

        public static IConfig get()
        {
            // First throws InvalidOperationException when the collection has no row, so a row must
            // exist before the first read; any further rows are ignored.
            var c = Db.savedCfgCollection.FindAll().First();
            return create(
                getDownload(c.downloadToDefaultPath, c.downloadPath, c.maxDownloadSpeedKbSec, c.maxItemsPerDownload),
                getReddit(c.rememberMe, c.openRedditOnStartup, c.commentDepth, c.usernameReddit, c.passwordReddit),
                c.crawlDepth,
                getProxy(c.useProxyServer, c.useDefaultCredentials, c.serverProxy, c.usernameProxy, c.passwordProxy, c.domainProxy),
                getRandWait(c.randomWaitMinMsec, c.randomWaitMaxMsec),
                getFtpSettings(c.ftpLoginAnonymously, c.ftpUsername, c.ftpPassword, c.ftpMode),
                c.homeUrl);
        }

        public static void set(IConfig config)
        {
            // The row is built from scratch, so any DbConfig field not assigned here carries its
            // default value.
            Db.updateConfig(new DbConfig
            {
                crawlDepth = config.CrawlDepth,
                randomWaitMinMsec = config.RandomWait.MinMsec,
                randomWaitMaxMsec = config.RandomWait.MaxMsec,
                downloadToDefaultPath = config.Download.DownloadToDefaultPath,
                downloadPath = config.Download.DownloadPath,
                maxDownloadSpeedKbSec = config.Download.MaxDownloadSpeedKbSec,
                maxItemsPerDownload = config.Download.MaxItemsPerDownload,
                rememberMe = config.Reddit.RememberMe,
                usernameReddit = config.Reddit.Username,
                passwordReddit = config.Reddit.Password,
                openRedditOnStartup = config.Reddit.OpenRedditOnStartup,
                commentDepth = config.Reddit.RedditCommentDepth,
                useProxyServer = config.Proxy.UseProxyServer,
                useDefaultCredentials = config.Proxy.UseDefaultCredentials,
                usernameProxy = config.Proxy.Username,
                passwordProxy = config.Proxy.Password,
                domainProxy = config.Proxy.Domain,
                serverProxy = config.Proxy.ProxyServer,
                ftpLoginAnonymously = config.FtpSettings.LoginAnonymously,
                ftpUsername = config.FtpSettings.Username,
                ftpPassword = config.FtpSettings.Password,
                ftpMode = config.FtpSettings.Mode,
                homeUrl = config.HomeUrl
            });
        }

        /// <summary>
        /// The saved proxy server, with the logged-in user's credentials or the saved ones.
        /// </summary>
        public static IWebProxy getServerProxy()
        {
            // current is read once, so every proxy value comes from the same database read.
            var p = current.Proxy;
            var proxy = new WebProxy(p.ProxyServer) { UseDefaultCredentials = p.UseDefaultCredentials };
            if (!p.UseDefaultCredentials)
                proxy.Credentials = new NetworkCredential(p.Username, p.Password, p.Domain);
            return proxy;
        }

        /// <summary>
        /// The saved folder when downloads go to the default path; otherwise the user is asked for
        /// a folder each time. The selection is valid only for a folder that exists.
        /// </summary>
        public static IPathSelection getDownloadPath()
        {
            var download = current.Download;
            // When the user is asked, the saved path only seeds the dialog; the chosen folder is
            // not written back to the settings.
            var path = download.DownloadToDefaultPath ? download.DownloadPath : askForFolder(download.DownloadPath);
            // IsValid needs a non-blank path that exists, so both a cancelled dialog (empty
            // string) and a saved folder that has since been removed give an invalid selection.
            return new PathSelection(path, !string.IsNullOrWhiteSpace(path) && Directory.Exists(path));
        }

        private static string askForFolder(string initialFolder)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "Select the folder where files will be downloaded", InitialDirectory = initialFolder };
            // ShowDialog returns bool?, so both false and null give the empty string.
            return dialog.ShowDialog() == true ? dialog.FolderName : "";
        }

        public static IConfigReddit getReddit(bool rememberMe, bool openRedditOnStartup, int commentDepth, string username, string password)
        {
            // The arguments are reordered here: the record takes username and password before
            // openRedditOnStartup and commentDepth.
            return new RedditSettings(rememberMe, username, password, openRedditOnStartup, commentDepth);
        }

        public static IConfigDownload getDownload(bool downloadToDefaultPath, string downloadPath, int maxDownloadSpeedKbSec, int maxItemsPerDownload)
        {
            return new DownloadSettings(downloadToDefaultPath, downloadPath, maxDownloadSpeedKbSec, maxItemsPerDownload);
        }

        public static IConfigProxy getProxy(bool useProxyServer, bool useDefaultCredentials, string proxyServer, string username, string password, string domain)
        {
            // proxyServer is the third argument here but the record's last field, so username,
            // password and domain each move forward one place.
            return new ProxySettings(useProxyServer, useDefaultCredentials, username, password, domain, proxyServer);
        }

        public static IRandomWait getRandWait(int minMsec, int maxMsec)
        {
            // Crawler draws each wait with Random.Next(MinMsec, MaxMsec), which throws when
            // MinMsec is greater than MaxMsec and never returns MaxMsec itself. For 500 and 2000,
            // the wait is 500 to 1999 ms.
            return new RandomWait(minMsec, maxMsec);
        }

        public static IFtpSettings getFtpSettings(bool loginAnonymously, string username, string password, FtpDataConnectionType mode)
        {
            return new FtpSettings(loginAnonymously, username, password, mode);
        }

        public static IConfig create(IConfigDownload download, IConfigReddit reddit, int crawlDepth, IConfigProxy proxy, IRandomWait randomWait, IFtpSettings ftpSettings, string homeUrl)
        {
            // crawlDepth becomes the record's first field, ahead of randomWait and download.
            return new Settings(crawlDepth, randomWait, download, reddit, proxy, ftpSettings, homeUrl);
        }

        /// <summary>
        /// Positional record properties are init-only, so changing a setting means building new
        /// records through create and passing the result to set.
        /// </summary>
        [Serializable]
        private sealed record Settings(int CrawlDepth, IRandomWait RandomWait, IConfigDownload Download, IConfigReddit Reddit, IConfigProxy Proxy, IFtpSettings FtpSettings, string HomeUrl) : IConfig;

        [Serializable]
        private sealed record RedditSettings(bool RememberMe, string Username, string Password, bool OpenRedditOnStartup, int RedditCommentDepth) : IConfigReddit;

        [Serializable]
        private sealed record DownloadSettings(bool DownloadToDefaultPath, string DownloadPath, int MaxDownloadSpeedKbSec, int MaxItemsPerDownload) : IConfigDownload;

        [Serializable]
        private sealed record ProxySettings(bool UseProxyServer, bool UseDefaultCredentials, string Username, string Password, string Domain, string ProxyServer) : IConfigProxy;

        [Serializable]
        private sealed record RandomWait(int MinMsec, int MaxMsec) : IRandomWait;

        [Serializable]
        private sealed record FtpSettings(bool LoginAnonymously, string Username, string Password, FtpDataConnectionType Mode) : IFtpSettings;

        /// <summary>
        /// IsValid tells whether DownloadPath names an existing folder.
        /// </summary>
        [Serializable]
        private sealed record PathSelection(string DownloadPath, bool IsValid) : IPathSelection;
    }
}
