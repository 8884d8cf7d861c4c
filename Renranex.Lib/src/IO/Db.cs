/*
 * Holds one process-wide LiteDB database at AppPaths.DbFile, with static handles to its three
 * collections: a single config row, download records and favourite URLs. init must run first. It
 * creates the file if it is absent, opens the database once, fetches the collections, seeds a
 * default config row when the config collection is empty, and ensures lookup indexes. The building
 * flags make seeding and indexing one-shot per process. The config, download and favourite methods
 * work through the static handles, so calling one before init dereferences null and throws.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using FluentFTP;
using Renranex.Startup;

namespace Renranex.IO;

public static class Db
{
    /// <summary>
    /// Resolves to renranex.db inside Downloads\Renranex, the folder AppPaths creates.
    /// </summary>
    public static string dbFile => AppPaths.DbFile;
    public static object key => AppPaths.SyncLock;

    /// <summary>
    /// These handles are set by init and stay null until it runs; the data methods below
    /// dereference them without a check.
    /// </summary>
    public static ILiteCollection<DbConfig> savedCfgCollection { get; set; } = null;
    public static ILiteCollection<DbDownload> savedDwnCollection { get; set; } = null;
    public static ILiteCollection<DbFavorite> savedFavCollection { get; set; } = null;
    public static LiteDatabase db { get; set; } = null;

    /// <summary>
    /// init checks these one-shot guards. Each is set before the work it guards, so a later init
    /// call skips that work even if the first attempt threw.
    /// </summary>
    public static bool buildingCfgCollection { get; set; } = false;
    public static bool buildingDwnCollection { get; set; } = false;
    public static bool buildingFavCollection { get; set; } = false;
    public static bool dbBuilding { get; set; } = false;

    /// <summary>
    /// Constructing a LiteDatabase creates the file on disk; this instance is disposed at once, so
    /// the file is closed before init opens it again.
    /// </summary>
    public static void buildDbFileIfNotExist()
    {
        Console.WriteLine("Building Database...");
        new LiteDatabase(dbFile).Dispose();
    }

    public static void init()
    {
        if (!File.Exists(dbFile))
        {
            buildDbFileIfNotExist();
        }

        // The database is opened only once; a repeat init keeps this handle and only re-fetches
        // the collections and re-checks the config seed.
        if (db == null)
        {
            Console.WriteLine("Opening Database...");
            db = new LiteDatabase(dbFile);
        }

        Console.WriteLine("Database Open...");
        savedCfgCollection = db.GetCollection<DbConfig>("DbConfig");
        savedDwnCollection = db.GetCollection<DbDownload>("DbDownload");
        savedFavCollection = db.GetCollection<DbFavorite>("DbFavorite");

        // Defaults for the single config row: downloads go to AppData.path, random waits span 800
        // to 3500 ms, the speed cap is 300, five items per download, anonymous FTP in AutoPassive
        // mode, and id 1.
        void buildDefaultCfg(DbConfig cfg)
        {
            cfg.crawlDepth               = 1;
            cfg.domainProxy              = null;
            cfg.downloadPath             = AppData.path;
            cfg.downloadToDefaultPath    = true;
            cfg.maxDownloadSpeedKbSec    = 300;
            cfg.passwordProxy            = null;
            cfg.passwordReddit           = null;
            cfg.randomWaitMaxMsec        = 3500;
            cfg.randomWaitMinMsec        = 800;
            cfg.rememberMe               = false;
            cfg.serverProxy              = null;
            cfg.useDefaultCredentials    = false;
            cfg.useProxyServer           = false;
            cfg.usernameProxy            = null;
            cfg.usernameReddit           = null;
            cfg.commentDepth             = 0;
            cfg.openRedditOnStartup      = false;
            cfg.id                       = 1;
            cfg.ftpLoginAnonymously      = true;
            cfg.ftpUsername              = null;
            cfg.ftpPassword              = null;
            cfg.ftpMode                  = FtpDataConnectionType.AutoPassive;
            cfg.maxItemsPerDownload      = 5;
            cfg.homeUrl                  = "https://www.google.com/";
        }

        // buildingCfgCollection becomes true only when a row is seeded, so while the collection
        // already holds a row, each init call repeats this emptiness check.
        if (!buildingCfgCollection)
        {
            // Reads every config row with no skip and no limit; Any() is false only for an empty
            // collection, and only that case triggers seeding.
            if (savedCfgCollection == null || !savedCfgCollection.Find(Query.All(0), 0, Int32.MaxValue).Any())
            {
                Console.WriteLine("Building DbConfig...");

                buildingCfgCollection = true;
                var cfg = new DbConfig();
                buildDefaultCfg(cfg);

                savedCfgCollection.Insert(cfg);
            }
        }

        // GetCollection has just assigned this handle; the indexes are ensured once per process.
        if (!buildingDwnCollection)
        {
            if (savedDwnCollection != null)
            {
                Console.WriteLine("Building DbDownload...");

                buildingDwnCollection = true;
                // Both fields are indexed because saveDownload looks rows up by targetFile and
                // deleteDownload looks them up by url.
                savedDwnCollection.EnsureIndex(x => x.targetFile);
                savedDwnCollection.EnsureIndex(x => x.url);
            }
        }

        if (!buildingFavCollection)
        {
            buildingFavCollection = true;
            savedFavCollection.EnsureIndex(x => x.url);
        }
    }

    /// <summary>
    /// Copies every persisted field onto the stored row rather than inserting cfg. First() throws
    /// when the collection is empty, so init must have seeded the defaults row. The id is not
    /// copied.
    /// </summary>
    internal static void SaveConfig(DbConfig cfg, ILiteCollection<DbConfig> savedCfgCollection)
    {
        var config = savedCfgCollection.Find(Query.All(0), 0, Int32.MaxValue).First();

        config.openRedditOnStartup  = cfg.openRedditOnStartup;
        config.commentDepth         = cfg.commentDepth;
        config.crawlDepth           = cfg.crawlDepth;
        config.domainProxy          = cfg.domainProxy;
        config.downloadPath         = cfg.downloadPath;
        config.downloadToDefaultPath = cfg.downloadToDefaultPath;
        config.maxDownloadSpeedKbSec = cfg.maxDownloadSpeedKbSec;
        config.passwordProxy        = cfg.passwordProxy;
        config.passwordReddit       = cfg.passwordReddit;
        config.randomWaitMaxMsec    = cfg.randomWaitMaxMsec;
        config.randomWaitMinMsec    = cfg.randomWaitMinMsec;
        config.rememberMe           = cfg.rememberMe;
        config.serverProxy          = cfg.serverProxy;
        config.useDefaultCredentials = cfg.useDefaultCredentials;
        config.useProxyServer       = cfg.useProxyServer;
        config.usernameProxy        = cfg.usernameProxy;
        config.usernameReddit       = cfg.usernameReddit;

        config.ftpLoginAnonymously = cfg.ftpLoginAnonymously;
        config.ftpUsername         = cfg.ftpUsername;
        config.ftpPassword         = cfg.ftpPassword;
        config.ftpMode             = cfg.ftpMode;

        config.maxItemsPerDownload = cfg.maxItemsPerDownload;
        config.homeUrl             = cfg.homeUrl;

        // Update locates the row by config's own id, which came from the store, so the copied
        // fields replace that stored row.
        savedCfgCollection.Update(config);
    }

    public static void updateConfig(DbConfig cfg)
    {
        // Passes the static handle, so init must already have opened it and seeded the row that
        // SaveConfig reads.
        SaveConfig(cfg, savedCfgCollection);
    }

    public static void saveDownload(DbDownload dwn)
    {
        bool isUpdated;
        // A row with the same targetFile means update; otherwise the record is inserted. Update
        // matches by dwn's id, not by targetFile, so dwn must carry the stored row's id for Update
        // to return true.
        if (savedDwnCollection.Exists(d => d.targetFile == dwn.targetFile))
        {
            if (savedDwnCollection.Update(dwn))
            {
                Console.WriteLine("Database - Updated download entry: {0}", dwn.targetFile);
                isUpdated = true;
            }
            else isUpdated = false;
        }
        else
        {
            if (OrNotNull.isNotNull(savedDwnCollection))
            {
                // Insert returns the new row's id, and only a positive int id is counted as a
                // successful insert.
                var result = savedDwnCollection.Insert(dwn);
                if (OrNotNull.isNotNull(result) && result.AsInt32 > 0)
                {
                    Console.WriteLine("Database - Inserted new download entry: {0}", dwn.targetFile);
                    isUpdated = true;
                }
                else isUpdated = false;
            }
            else isUpdated = false;
        }
    }

    public static void deleteDownload(string url)
    {
        // Both sides are trimmed, so deleteDownload(" abc") finds a row stored with url "abc ".
        // FindOne only supplies targetFile for the log message; the delete is a separate query.
        var download = savedDwnCollection.FindOne(d => d.url.Trim() == url.Trim());

        StoreResponse response;
        if (OrNotNull.isNotNull(download))
        {
            // DeleteMany removes every row whose trimmed url matches, so duplicates are removed
            // together; its returned count decides which message is logged.
            if (savedDwnCollection.DeleteMany(d => d.url.Trim() == url.Trim()) > 0)
            {
                Console.WriteLine("Database - Download DELETED: {0}", download.targetFile);
                response = StoreResponse.Success;
            }
            else
            {
                Console.WriteLine("Database - Unable to DELETE download: {0}", download.targetFile);
                response = StoreResponse.Fail;
            }
        }
        else
        {
            Console.WriteLine("Database - Unable to DELETE download because it does not exist: {0}", url);
            response = StoreResponse.Fail;
        }
    }

    public static void deleteFavorite(string url)
    {
        // Uses the same trimmed match as deleteDownload; favorite is fetched only so its url can
        // be printed.
        var favorite = savedFavCollection.FindOne(d => d.url.Trim() == url.Trim());

        StoreResponse response;
        if (OrNotNull.isNotNull(favorite))
        {
            if (savedFavCollection.DeleteMany(d => d.url.Trim() == url.Trim()) > 0)
            {
                Console.WriteLine("Database - Favorite DELETED: {0}", favorite.url);
                response = StoreResponse.Success;
            }
            else
            {
                Console.WriteLine("Database - Unable to DELETE favorite: {0}", favorite.url);
                response = StoreResponse.Fail;
            }
        }
        else
        {
            Console.WriteLine("Database - Unable to DELETE favorite because it does not exist: {0}", url);
            response = StoreResponse.Fail;
        }
    }

    /// <summary>
    /// A url that is already a favourite is not stored twice.
    /// </summary>
    public static void saveFave(string url)
    {
        // Existence is an exact, untrimmed comparison, while deleteFavorite trims. So "abc" and "
        // abc" are stored as two favourites, and deleteFavorite("abc") removes both.
        if (!savedFavCollection.Exists(d => d.url == url))
        {
            savedFavCollection.Insert(new DbFavorite { url = url });
            Console.WriteLine("Database - Favorite saved: {0}", url);
        }
    }

    public static DbFavorite[] getFaves()
    {
        // FindAll is materialised into an array, so callers get a snapshot that later inserts or
        // deletes do not change.
        return savedFavCollection.FindAll().ToArray();
    }
}
