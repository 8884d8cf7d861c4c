/*
 * Loads the stored settings into bindable properties for the configuration screen and writes them
 * back as one new configuration when the save command runs. The constructor copies each section of
 * the current config (crawl depth, random wait, Reddit, download, proxy, FTP) into properties and
 * wires up the commands. The UI edits those properties, and OnSaveCommand rebuilds every section
 * from them while keeping the stored home URL. Several flags are derived from others, and their
 * setters raise change notices for the properties that depend on them. Saving, folder selection
 * and Reddit login each stop with a logged error under a lite license.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using FluentFTP;
using FS = Renranex.Lib;
using RE = RedditSharp;

namespace Renranex.Config
{
    public class ConfigViewModel : Lib.NotifyBase
    {
        /// <summary>
        /// Most values here go through their setters, so dependent notices such as RememberMe also
        /// fire during construction. The field initializers for comment and crawl depth are
        /// replaced by the stored values.
        /// </summary>
        public ConfigViewModel()
        {
            var c = FS.Config.get();
            CrawlDepth = c.CrawlDepth;

            RandomWaitMinMsec = c.RandomWait.MinMsec;
            RandomWaitMaxMsec = c.RandomWait.MaxMsec;

            CommentDepth = c.Reddit.RedditCommentDepth;
            PasswordReddit = c.Reddit.Password;
            RememberMe = c.Reddit.RememberMe;
            UsernameReddit = c.Reddit.Username;
            OpenRedditOnStartup = c.Reddit.OpenRedditOnStartup;

            DownloadPath = c.Download.DownloadPath;
            DownloadToDefaultPath = c.Download.DownloadToDefaultPath;
            MaxDownloadSpeedKbSec = c.Download.MaxDownloadSpeedKbSec;
            // The stored count is an integer but the property is text, so it is turned into a
            // string and passed through the parsing setter, which clamps it to at least 1.
            MaxItemsPerDownload = c.Download.MaxItemsPerDownload.ToString();

            DomainProxy = c.Proxy.Domain;
            UsernameProxy = c.Proxy.Username;
            PasswordProxy = c.Proxy.Password;
            ServerProxy = c.Proxy.ProxyServer;
            UseDefaultCredentials = c.Proxy.UseDefaultCredentials;
            UseProxyServer = c.Proxy.UseProxyServer;


            SelectFolderCommand = new Lib.RelayCommand(OnSelectFolderCommand);
            SaveCommand = new Lib.RelayCommand(OnSaveCommand);
            RegisterLicenseCommand = new Lib.RelayCommand(OnRegisterLicenseCommand);

            // The async handler is wrapped in a lambda so the relay command can start it; the
            // await happens inside that lambda.
            RedditLoginCommand = new Lib.RelayCommand(async () => await OnRedditLoginCommand());


            // The mode picker offers only these two FluentFTP data connection types, passive
            // first.
            FtpModes = new ObservableCollection<FtpDataConnectionType>();
            FtpModes.Add(FtpDataConnectionType.AutoPassive);
            FtpModes.Add(FtpDataConnectionType.AutoActive);

            FtpLoginAnonymously = c.FtpSettings.LoginAnonymously;
            FtpMode = c.FtpSettings.Mode;
            FtpUsername = c.FtpSettings.Username;
            FtpPassword = c.FtpSettings.Password;


        }

        /// <summary>
        /// Inverse of FtpLoginAnonymously with no field of its own; it gets its change notice from
        /// that property's setter.
        /// </summary>
        public bool FtpLoginWithCredentials
        {
            get
            {
                return !FtpLoginAnonymously;
            }
        }

        public bool FtpLoginAnonymously
        {
            get
            {
                return ftpLoginAnonymously;
            }
            set
            {
                ftpLoginAnonymously = value;
                OnPropertyChanged(nameof(FtpLoginWithCredentials));
            }
        }

        /// <summary>
        /// The constructor leaves this false, so the screen starts out not logged in.
        /// </summary>
        private bool isLoggedInToReddit;

        /// <summary>
        /// Inverse view of DownloadToDefaultPath for a second control. The setter goes through that
        /// property, so there is one stored flag and one notice.
        /// </summary>
        public bool AskMeEveryTime
        {
            get
            {
                return !downloadToDefaultPath;
            }
            set
            {
                DownloadToDefaultPath = !value;
            }
        }

        public bool IsLoggedInToReddit
        {
            get
            {
                return isLoggedInToReddit;
            }
            set
            {
                RaiseAndSet(ref isLoggedInToReddit, value, nameof(IsLoggedInToReddit));
            }
        }

        public bool OpenRedditOnStartup
        {
            get
            {
                return openRedditOnStartup;
            }
            set
            {
                RaiseAndSet(ref openRedditOnStartup, value, nameof(OpenRedditOnStartup));
            }
        }

        /// <summary>
        /// Exposed as text so a text box can bind to it directly. A parsed value of zero or less
        /// becomes 1, and text that does not parse is replaced by "1" through a second pass of this
        /// setter. Examples: "12" stores 12, "-3" stores 1, and "abc" re-enters with "1" and stores
        /// 1.
        /// </summary>
        public string MaxItemsPerDownload
        {
            get { return maxItemsPerDownload.ToString(); }
            set
            {

                var itemsPerDownload= 0;
                if(int.TryParse(value, out itemsPerDownload))
                {
                    maxItemsPerDownload = itemsPerDownload <= 0 ? 1 : itemsPerDownload;
                    OnPropertyChanged(nameof(MaxItemsPerDownload));

                }
                else
                {
                    // The re-entry ends after one step because "1" always parses.
                    MaxItemsPerDownload = 1.ToString();
                }
            }
        }

        private int maxDownloadSpeedKbSec;

        public int MaxDownloadSpeedKbSec
        {
            get { return maxDownloadSpeedKbSec; }
            set
            {
                RaiseAndSet(ref maxDownloadSpeedKbSec, value, nameof(MaxDownloadSpeedKbSec));
            }
        }


        private int randomWaitMaxMsec;

        public int RandomWaitMaxMsec
        {
            get { return randomWaitMaxMsec; }
            set
            {
                RaiseAndSet(ref randomWaitMaxMsec, value, nameof(RandomWaitMaxMsec));
            }
        }

        private int randomWaitMinMsec;

        public int RandomWaitMinMsec
        {
            get { return randomWaitMinMsec; }
            set
            {
                RaiseAndSet(ref randomWaitMinMsec, value, nameof(RandomWaitMinMsec));
            }
        }

        private bool useDefaultCredentials;

        /// <summary>
        /// True only when a proxy is in use and default credentials are off. The setter stores the
        /// inverse in the shared useDefaultCredentials field, so both credential properties are
        /// views of one flag, and each setter raises the other's notice.
        /// </summary>
        public bool UseCustomCredentials
        {
            get
            {
                return !UseDefaultCredentials && useProxyServer;
            }
            set
            {
                RaiseAndSet(ref useDefaultCredentials, !value, nameof(UseCustomCredentials));
                OnPropertyChanged(nameof(UseDefaultCredentials));
            }
        }

        /// <summary>
        /// Masked by UseProxyServer: with the proxy off, both credential properties read false
        /// while the field keeps its value, so turning the proxy back on restores the earlier
        /// choice. Example: with the field true and the proxy off, Default and Custom are both
        /// false; with the proxy on, Default is true and Custom is false.
        /// </summary>
        public bool UseDefaultCredentials
        {
            get
            {
                return useDefaultCredentials && useProxyServer;
            }
            set
            {
                RaiseAndSet(ref useDefaultCredentials, value, nameof(UseDefaultCredentials));
                OnPropertyChanged(nameof(UseCustomCredentials));
            }
        }

        private bool useProxyServer;

        public bool UseProxyServer
        {
            get
            {
                return useProxyServer;
            }
            set
            {
                // Both credential properties read useProxyServer, so their notices are raised here
                // as well.
                RaiseAndSet(ref useProxyServer, value, nameof(UseProxyServer));
                OnPropertyChanged(nameof(UseDefaultCredentials));
                OnPropertyChanged(nameof(UseCustomCredentials));
            }
        }





        private int commentDepth = 5;

        public int CommentDepth
        {
            get
            {
                return commentDepth;
            }
            set
            {
                RaiseAndSet(ref commentDepth, value, nameof(CommentDepth));
            }
        }

        private int crawlDepth = 3;

        public int CrawlDepth
        {
            get
            {
                return crawlDepth;
            }
            set
            {
                RaiseAndSet(ref crawlDepth, value, nameof(CrawlDepth));
            }
        }

        private string domainProxy = "";

        public string DomainProxy
        {
            get
            {
                return domainProxy;
            }
            set
            {
                RaiseAndSet(ref domainProxy, value, nameof(DomainProxy));
            }
        }

        private string downloadPath = "";

        public string DownloadPath
        {
            get
            {
                return downloadPath;
            }
            set
            {
                RaiseAndSet(ref downloadPath, value, nameof(DownloadPath));
            }
        }

        private bool downloadToDefaultPath = true;

        public bool DownloadToDefaultPath
        {
            get
            {
                return downloadToDefaultPath;
            }
            set
            {
                RaiseAndSet(ref downloadToDefaultPath, value, nameof(DownloadToDefaultPath));
            }
        }

        /// <summary>
        /// Set true only while OnRedditLoginCommand awaits the login call.
        /// </summary>
        public bool IsLoggingInToReddit
        {
            get
            {
                return isLoggingInToReddit;
            }
            set
            {
                RaiseAndSet(ref isLoggingInToReddit, value, nameof(IsLoggingInToReddit));
            }
        }

        private string passwordProxy = "";

        public string PasswordProxy
        {
            get
            {
                return passwordProxy;
            }
            set
            {
                RaiseAndSet(ref passwordProxy, value, nameof(PasswordProxy));
            }
        }


        private string passwordReddit = "";

        /// <summary>
        /// Written by ConfigView's password box handler, because PasswordBox has no bindable
        /// password. RememberMe depends on this value, so its notice is raised too.
        /// </summary>
        public string PasswordReddit
        {
            get
            {
                return passwordReddit;
            }
            set
            {
                RaiseAndSet(ref passwordReddit, value, nameof(PasswordReddit));
                OnPropertyChanged(nameof(RememberMe));
            }
        }

        public FS.RelayCommand RedditLoginCommand
        {
            get; private set;
        }

        private bool rememberMe = true;

        /// <summary>
        /// The stored flag counts only when both the Reddit username and password are non-blank.
        /// OnSaveCommand saves this computed value, so saving with an empty password stores false
        /// even if the box was ticked.
        /// </summary>
        public bool RememberMe
        {
            get
            {
                return rememberMe && !string.IsNullOrWhiteSpace(UsernameReddit) &&
                    !string.IsNullOrWhiteSpace(PasswordReddit);
            }
            set
            {
                RaiseAndSet(ref rememberMe, value, nameof(RememberMe));
            }
        }

        public FS.RelayCommand SaveCommand
        {
            get; private set;
        }

        public FS.RelayCommand SelectFolderCommand
        {
            get; private set;
        }

        private string serverProxy = "";

        public string ServerProxy
        {
            get
            {
                return serverProxy;
            }
            set
            {
                RaiseAndSet(ref serverProxy, value, nameof(ServerProxy));
            }
        }

        private string usernameProxy = "";

        public string UsernameProxy
        {
            get
            {
                return usernameProxy;
            }
            set
            {
                RaiseAndSet(ref usernameProxy, value, nameof(UsernameProxy));
            }
        }

        private string usernameReddit = "";

        public string UsernameReddit
        {
            get
            {
                return usernameReddit;
            }
            set
            {
                // RememberMe reads the username, so its notice follows this one.
                RaiseAndSet(ref usernameReddit, value, nameof(UsernameReddit));
                OnPropertyChanged(nameof(RememberMe));
            }
        }

        public FS.RelayCommand RegisterLicenseCommand
        {
            get; private set;
        }

        /// <summary>
        /// Marks the login as in progress and not logged in, logs in with the current username and
        /// password, then publishes the outcome on the hub. If the login call throws, the finally
        /// block still clears the in-progress flag. The exception then leaves the method before the
        /// logged-in flag or the message are set, so the screen stays logged out.
        /// </summary>
        async Task OnRedditLoginCommand()
        {
            if (Lib.License.get().IsLite)
            {
                await Lib.Log.error("Logging in to reddit is not allowed in LITE mode");
                return;
            }
            IsLoggingInToReddit = true;
            IsLoggedInToReddit = false;

            RedditSharp.Things.AuthenticatedUser user = null;
            try
            {
                user = await Lib.RedditCop.loginAsync(Lib.RedditCop.getReddit().Reddit, UsernameReddit, PasswordReddit);
            }
            finally
            {
                // A refused login throws; it no longer shows as logging in.
                IsLoggingInToReddit = false;
            }
            // A null user means the login did not succeed. The message carries the same test, and
            // its User is null in that case.
            IsLoggedInToReddit = user is object;


            Lib.Hub.send(new Msg.LoggedInMsg { IsLoggedIn = user is object, User = user });
        }

        /// <summary>
        /// Replaces the license file in the app data folder with the chosen one, keeping the
        /// previous file as a timestamped backup and undoing the swap if verification throws.
        /// </summary>
        private void OnRegisterLicenseCommand()
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            // Only files whose names end in Renranex.lic are listed.
            dlg.Filter = "License (*.lic) |*Renranex.lic";
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                var newPath = dlg.FileName;
                var oldPath = Path.Combine(IO.AppData.path, "License.Renranex.lic");
                // The backup name adds a twelve-digit stamp (two-digit year down to seconds) and
                // .bak to the full license path, so registrations made in different seconds leave
                // distinct backups.
                var bakFile = oldPath + System.DateTime.Now.ToString("yyMMddHHmmss") + ".bak";
                if (File.Exists(oldPath))
                {
                    // Moving the old file away first empties the destination, which File.Copy
                    // without overwrite requires.
                    File.Move(oldPath, bakFile);
                }
                File.Copy(newPath, oldPath);
                try
                {
                    FS.License.verifyLicense();
                    MessageBox.Show("License updated successfully.");
                }
                catch
                {
                    // The refused copy is removed, and an earlier file, if any, is put back.
                    File.Delete(oldPath);
                    // With no earlier license there is no backup, so the failed copy is simply
                    // removed. On success the backup stays on disk.
                    if (File.Exists(bakFile))
                    {
                        File.Move(bakFile, oldPath);
                    }
                }
            }
        }

        /// <summary>
        /// Builds every config section from the current values and stores one new config. HomeUrl
        /// is not edited on this screen, so it is carried over from the stored config.
        /// </summary>
        private void OnSaveCommand()
        {
            // The lite check comes before any section is built, so nothing is written in that
            // mode.
            if (Lib.License.get().IsLite)
            {
                Lib.Log.error("saving the configuration is not allowed in LITE mode");
                return;
            }
            var reddit = FS.Config.getReddit(RememberMe, OpenRedditOnStartup, CommentDepth,
                UsernameReddit, PasswordReddit);
            // maxItemsPerDownload is the clamped integer, not the display string.
            var download = FS.Config.getDownload(downloadToDefaultPath, downloadPath, maxDownloadSpeedKbSec, maxItemsPerDownload);
            // The raw useDefaultCredentials field is passed, not the property, so the saved choice
            // survives while the proxy is off and the property would read false.
            var proxy = FS.Config.getProxy(useProxyServer, useDefaultCredentials, serverProxy,
                UsernameProxy, passwordProxy, domainProxy);
            var randomWait = FS.Config.getRandWait(RandomWaitMinMsec, RandomWaitMaxMsec);
            var ftpSettings = FS.Config.getFtpSettings(FtpLoginAnonymously, FtpUsername, FtpPassword, FtpMode);

            FS.Config.set(FS.Config.create(download, reddit, crawlDepth, proxy, randomWait, ftpSettings,
                FS.Config.get().HomeUrl));
        }

        /// <summary>
        /// Sets DownloadPath through its property so bound controls see the change; a cancelled
        /// dialog leaves the path as it was.
        /// </summary>
        private void OnSelectFolderCommand()
        {
            if (Lib.License.get().IsLite)
            {
                Lib.Log.error("selecting a folder is not allowed in LITE mode");
                return;
            }
            var fd = new FolderBrowserDialog();
            fd.Description = "Select the folder where files will be downloaded";
            if (fd.ShowDialog() == DialogResult.OK)
            {
                DownloadPath = fd.SelectedPath;

            }
        }

        bool ftpLoginAnonymously = true;
        /// <summary>
        /// Unlike the other settings, the FTP username, password and mode setters raise no change
        /// notices; they only store the value.
        /// </summary>
        public string FtpUsername
        {
            get
            {
                return ftpUsername;
            }
            set
            {
                ftpUsername = value;
            }
        }

        public string FtpPassword
        {
            get
            {
                return ftpPassword;
            }
            set
            {
                ftpPassword = value;
            }
        }

        public FtpDataConnectionType FtpMode
        {
            get
            {
                return ftpMode;
            }
            set
            {
                ftpMode = value;
            }
        }

        string ftpUsername = "";
        string ftpPassword = "";
        FtpDataConnectionType ftpMode;

        /// <summary>
        /// Filled once in the constructor; the private setter keeps the same collection instance
        /// for its whole life.
        /// </summary>
        public ObservableCollection<FtpDataConnectionType> FtpModes
        {
            get; private set;
        }

        /// <summary>
        /// Starts at 0, but the constructor always routes the stored value through the
        /// MaxItemsPerDownload setter, so after construction it is at least 1.
        /// </summary>
        int maxItemsPerDownload = 0;
        bool openRedditOnStartup;
        bool isLoggingInToReddit;
    }
}
