/*
 * Serializable records that Db stores in its LiteDB collections: DbConfig as the single settings
 * row, DbDownload per downloaded file, DbFavorite per saved URL, and DownloadStatus as a
 * download's state. Each class carries an int id that serves as its row id. The classes hold data
 * only; DbConfig's defaults come from Db.init.
 */
using System;

namespace Renranex.IO;

[Serializable]
public enum DownloadStatus
{
    /// <summary>
    /// InProgress is 0, so default(DownloadStatus), and the status of a new DbDownload that never
    /// sets it, is InProgress rather than NotStarted.
    /// </summary>
    InProgress      = 0,
    NotStarted      = 1,
    Completed       = 2,
    Interrupted     = 3,
    ManuallyStopped = 4
}

[Serializable]
public class DbConfig
{
    public int commentDepth                                 { get; set; }
    public int crawlDepth                                   { get; set; }
    public string domainProxy                               { get; set; }
    public string downloadPath                              { get; set; }
    public bool downloadToDefaultPath                       { get; set; }
    public int maxDownloadSpeedKbSec                        { get; set; }
    public string passwordProxy                             { get; set; }
    public string passwordReddit                            { get; set; }
    /// <summary>
    /// Bounds of a random delay in milliseconds; Db.init seeds 3500 for the maximum and 800 for the
    /// minimum.
    /// </summary>
    public int randomWaitMaxMsec                            { get; set; }
    public int randomWaitMinMsec                            { get; set; }
    public bool rememberMe                                  { get; set; }
    public string serverProxy                               { get; set; }
    public bool useDefaultCredentials                       { get; set; }
    public bool useProxyServer                              { get; set; }
    public string usernameProxy                             { get; set; }
    public string usernameReddit                            { get; set; }
    /// <summary>
    /// Db.init seeds 1 here for the single config row.
    /// </summary>
    public int id                                           { get; set; }
    public bool openRedditOnStartup                         { get; set; }
    public int maxItemsPerDownload                          { get; set; }
    public bool ftpLoginAnonymously                         { get; set; }
    public string ftpUsername                               { get; set; }
    public string ftpPassword                               { get; set; }
    public FluentFTP.FtpDataConnectionType ftpMode          { get; set; }
    public string homeUrl                                   { get; set; }
}

[Serializable]
public class DbDownload
{
    public string targetFileForUser                         { get; set; }
    /// <summary>
    /// saveDownload uses targetFile to decide between update and insert, and Db indexes it together
    /// with url.
    /// </summary>
    public string targetFile                                { get; set; }
    public string url                                       { get; set; }
    public System.DateTime downloadedOn                     { get; set; }
    public long targetSize                                  { get; set; }
    public DownloadStatus status                            { get; set; }
    public double downloadSpeedKbPerSec                     { get; set; }
    /// <summary>
    /// saveDownload's Update finds the stored row by this id, and its Insert path treats a positive
    /// returned id as success.
    /// </summary>
    public int id                                           { get; set; }
    public bool isScheduled                                 { get; set; }
    public System.DateTime downloadStartTime                { get; set; }
    public System.DateTime downloadStopTime                 { get; set; }
}

[Serializable]
public class DbFavorite
{
    /// <summary>
    /// saveFave compares this exactly, while deleteFavorite compares it after trimming.
    /// </summary>
    public string url                                       { get; set; }
    public int id                                           { get; set; }
}
