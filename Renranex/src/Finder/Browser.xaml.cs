/*
 * Wraps a WPF WebBrowser with an address box, navigation buttons, and favorite and reddit actions.
 * Setting Url navigates the browser when the value starts with http or ftp. Every navigation,
 * including back and forward, writes its target into DisplayUrl, and each DisplayUrl change
 * re-enables or disables the favorite and reddit buttons through CanAddFavorite. On its first
 * Loaded event, the control falls back to the configured home URL only if Url is still blank. The
 * Lite license blocks both posting to reddit and saving favorites, logging an error instead.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Navigation;
using Renranex.Lib;
using Renranex.Msg;
using System.Windows.Input;

namespace Renranex.Finder
{

    public partial class Browser : UserControl
    {
        public static readonly DependencyProperty DisplayUrlProperty = DependencyProperty.Register(nameof(DisplayUrl), typeof(string), typeof(Browser), new PropertyMetadata("", new PropertyChangedCallback(Browser.OnDisplayUrlChanged)));
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(nameof(Url), typeof(string), typeof(Browser), new PropertyMetadata("", new PropertyChangedCallback(Browser.OnUrlChanged)));
        public static readonly DependencyProperty CrawlCommandProperty = DependencyProperty.Register(nameof(CrawlCommand), typeof(RelayCommand), typeof(Browser), new PropertyMetadata(null, new PropertyChangedCallback(Browser.OnCrawlCommandChanged)));
      
        private static void OnCrawlCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Makes the WebBrowser control of this program render as the installed browser's major
        /// version does, instead of the old default mode.
        /// </summary>
        public static void setEmulation(int majorVersion)
        {
            var program = System.IO.Path.GetFileName(System.Environment.ProcessPath);
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
            {
                // The DWORD is the major version times 1000, keyed by the running program's file
                // name; for example, 11 becomes 11000.
                key.SetValue(program, majorVersion * 1000, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        public Browser()
        {
            this.InitializeComponent();
            this.browser.Navigating += new NavigatingCancelEventHandler(this.Browser_Navigating);
            this.UrlBox.KeyDown += new KeyEventHandler(this.UrlBox_KeyDown);
            // Computed here while DisplayUrl still holds its default empty string, so both buttons
            // start disabled; OnDisplayUrlChanged keeps them current afterwards.
            this.btnPostToReddit.IsEnabled = this.btnAddToFave.IsEnabled = this.CanAddFavorite();
            this.btnPostToReddit.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.BtnPostToReddit_PreviewMouseLeftButtonDown);
            this.Loaded += new RoutedEventHandler(this.Browser_Loaded);
        }

        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes itself so the home URL fallback is applied on the first load only, not
            // when the control is reloaded.
            this.Loaded -= new RoutedEventHandler(this.Browser_Loaded);
            if (!string.IsNullOrWhiteSpace(this.Url))
                return;

            this.Url = Renranex.Lib.Config.get().HomeUrl;
        }

        private void BtnPostToReddit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (License.get().IsLite)
            {
                Log.error("Posting to reddit is not allowed in LITE mode");
            }
            else
            {
                new Renranex.Reddit.SubmitPostView(this.DisplayUrl)
                {
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            }
        }

        private bool CanAddFavorite()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.DisplayUrl))
                    return false;
                return !new Uri(this.DisplayUrl).Host.Contains("google");
            }
            catch
            {
                return false;
            }
        }

        private void UrlBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;
            if (!this.UrlBox.Text.Contains("://"))
                this.UrlBox.Text = "http://" + this.UrlBox.Text;
            this.Url = this.DisplayUrl = this.UrlBox.Text;
        }

        public string DisplayUrl
        {
            get
            {
                return (string)this.GetValue(Browser.DisplayUrlProperty);
            }
            set
            {
                this.SetValue(Browser.DisplayUrlProperty, value);
            }
        }

        public RelayCommand CrawlCommand
        {
            get
            {
                return (RelayCommand)this.GetValue(Browser.CrawlCommandProperty);
            }
            set
            {
                this.SetValue(Browser.CrawlCommandProperty, value);
            }
        }
        private static void OnDisplayUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Browser browser = (Browser)d;
            browser.btnPostToReddit.IsEnabled = browser.btnAddToFave.IsEnabled = browser.CanAddFavorite();
        }

        public string Url
        {
            get
            {
                return (string)this.GetValue(Browser.UrlProperty);
            }
            set
            {
                this.SetValue(Browser.UrlProperty, value);
            }
        }

        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Browser browser = (Browser)d;
            if (e.NewValue == null || (!e.NewValue.ToString().StartsWith("http", StringComparison.InvariantCulture) && !e.NewValue.ToString().StartsWith("ftp", StringComparison.InvariantCulture)))
                return;
            Log.info("UrlChanged");
            string url = e.NewValue.ToString();
            browser.browser.Source = new Uri(url);
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Console.WriteLine("Navigating to " + e.Uri.AbsoluteUri);
            // Kept in step with every navigation the WebBrowser starts, including link clicks and
            // history moves, so the buttons follow the current page.
            this.DisplayUrl = e.Uri.AbsoluteUri;
        }

        private void GoBack_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when there is no history entry to go back to.
            if (!this.browser.CanGoBack)
                return;
            this.browser.GoBack();
        }

        private void GoForward_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.browser.CanGoForward)
                return;
            this.browser.GoForward();
        }

        private void Refresh_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.browser.Refresh();
        }

        private void AddToFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (License.get().IsLite)
            {
                Log.error("saving a favorite is not allowed in LITE mode");
            }
            else
            {
                // The favorite URI is taken from DisplayUrl, so it is the page last navigated to,
                // not the Url property.
                Hub.send<AddFaveMsg>(new AddFaveMsg()
                { 
                    Uri = new Uri(this.DisplayUrl)
                });
            }
        }

        private static bool IsValidUrl(string url)
        {
            // The prefix test trims the string, but parsing uses the untrimmed string. Ftp
            // addresses are rejected here although OnUrlChanged accepts them.
            if (!url.Trim().StartsWith("http"))
                return false;
            try
            {
                new Uri(url);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void Home_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string homeUrl = Renranex.Lib.Config.get().HomeUrl;
            if (Browser.IsValidUrl(homeUrl))
                this.browser.Navigate(new Uri(homeUrl));
        }
    }
}
