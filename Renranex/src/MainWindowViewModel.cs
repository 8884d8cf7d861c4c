/*
 * View model behind the main window. Its constructor wires up global services before any view uses
 * them: the CRC function for license checks, the chart mapping for PlotPoint and the browser
 * emulation level. It also builds the main menu, creates the download commands that send messages
 * through Hub, and shows top-most banner text received from Hub messages. Load is called once by
 * the window after startup to run the license dialogs and set the banner.
 */
using Renranex.Downloads;
using Renranex.Finder;
using Renranex.Lib;
using Renranex.Msg;
using Renranex.Plot;
using Renranex.Reddit;
using Renranex.Registration;
using LiveCharts;
using LiveCharts.Configurations;
using Microsoft.Win32;
using RedditSharp.Things;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace Renranex
{
    public class MainWindowViewModel : NotifyBase
    {
        UserControl currentView;
        string topMostMessage;
        
        public MainWindowViewModel()
        {
            // License checks compute CRC32 through this delegate, so it is assigned before
            // MainMenu, which reads the license when favorites are added.
            License.computeCrc = (string text) => { return Crc.Crc32.Get(text); };

            this.MainMenu = new MainMenu();

            var mapper = Mappers.Xy<PlotPoint>()
                      .X(model => model.X)
                      .Y(model => model.Y);

            //lets save the mapper globally.
            this.QuickDownload = new QuickDownload();

            // Registers the X/Y mapping for PlotPoint globally, so charts of PlotPoint need no
            // per-series configuration.
            Charting.For<PlotPoint>(mapper);
            SetBrowserEmulation();

            // These commands only send Hub messages; whoever subscribes to the messages stops,
            // resumes or clears the downloads.
            this.StopAllDownloadCommand = new RelayCommand(() => {  Hub.send(new CancelAllDownloadMsg()); });
            this.ResumeAllDownloadCommand = new RelayCommand(() => { Hub.send(new ResumeAllDownloadMsg()); });
            this.ClearDownloadListCommand = new RelayCommand(() => { Hub.send(new ClearCompletedDownloadMsg()); });
            this.AboutCommand = new RelayCommand(ShowAboutWindow);
            this.TopMostMessage = "";

            // Any ITopMostMessage replaces the banner text on the dispatcher thread.
            Hub.listenOnDispatcher<ITopMostMessage>((ITopMostMessage msg) =>
            {
                this.TopMostMessage = msg.Message;
            });
        }

        void ShowAboutWindow()
        {
            var window = new About();
            window.ShowDialog();
        }

        /// <summary>
        /// Shows the registration window modally when registration is required, then sets the
        /// banner. A lite license overwrites a trial message because it is checked last.
        /// </summary>
        internal void Load()
        {
            var license = License.@get();
            if (license.License.MustRegister)
            {
                var window = new RegisterView();
                window.ShowDialog();
            }

            if (license.License.Mode == LicenseMode.Trial)
            {
                // Singular wording for one day: 1 gives "you have 1 day left", and 3 gives "you
                // have 3 days left".
                var msg = $"you have {license.DaysRemainingIfTrial} {(license.DaysRemainingIfTrial == 1 ? "day" : "days")} left for this trial.  please support the developer by purchasing a license";
                this.TopMostMessage = msg;
            }

            if (license.IsLite)
            {
                var msg = $"please support the developer by purchasing a license";
                this.TopMostMessage = msg;
            }
        }

        public bool IsCurrentlyDownloading
        {
            get
            {
                return MainMenu.MenuDownloads.IsCurrentlyDownloading;
            }
        }

        public UserControl CurrentView
        {
            get
            {
                return this.currentView;
            }
            set
            {
                this.RaiseAndSet(ref this.currentView, value);
            }
        }
        
        public MainMenu MainMenu { get; private set; }

        public QuickDownload QuickDownload { get; private set; }

        public RelayCommand StopAllDownloadCommand { get; private set; }
        
        public RelayCommand ResumeAllDownloadCommand { get; private set; }

        public RelayCommand ClearDownloadListCommand { get; private set; }

        public string TopMostMessage
        {
            get
            {
                return this.topMostMessage;
            }
            set
            {
                this.RaiseAndSet(ref this.topMostMessage, value);
            }
        }

        public RelayCommand AboutCommand { get; private set; }

        /// <summary>
        /// A short-lived WinForms WebBrowser is created only to read the installed browser's major
        /// version, which is passed to Browser.setEmulation. The control is disposed right after.
        /// </summary>
        void SetBrowserEmulation()
        {
            using (var wb = new System.Windows.Forms.WebBrowser())
            {
                Browser.setEmulation(wb.Version.Major);
            }
        }
    }
}
