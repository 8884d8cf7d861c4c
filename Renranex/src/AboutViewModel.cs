/*
 * Supplies the About window's bindings: the license mode, the licensed-to address, a Renranex
 * version line, and commands that open license text files kept next to the program. The
 * constructor computes every value once, from the executing assembly and the verified license, and
 * only RenranexVersion raises a change notification. Each command gives the shell a path in the
 * program folder, so the file opens in whatever application is registered for it. Several commands
 * point at the same shared file.
 */
using Renranex.Lib;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.XPath;

namespace Renranex
{
    internal class AboutViewModel: NotifyBase
    {
        string renranexVersion = "";
        /// <summary>
        /// Folder of the executing assembly; every license file path is built from it with
        /// Path.Combine.
        /// </summary>
        string exePath;
        /// <summary>
        /// Result of license verification. It supplies the mode text and the raw license XML read
        /// in the constructor.
        /// </summary>
        IBraviNoLicense lic;

        public AboutViewModel()
        {
            OpenRedditSharpLicenseCommand = new RelayCommand(OnOpenRedditSharpLicenseCommand);
            OpenMaterialDesignLicenseCommand = new RelayCommand(OnOpenMaterialDesignLicenseCommand);
            OpenLiveChartsLicenseCommand = new RelayCommand(OnOpenLiveChartsLicenseCommand);
            OpenHtmlAgilityPackLicenseCommand = new RelayCommand(OnOpenHtmlAgilityPackLicenseCommand);
            OpenLiteDbLicenseCommand = new RelayCommand(OnOpenLiteDbLicenseCommand);
            OpenKnownFoldersLicenseCommand = new RelayCommand(OnOpenKnownFoldersLicenseCommand);
            OpenJsonLicenseCommand = new RelayCommand(OnOpenJsonLicenseCommand);
            OpenFluentFTPLicenseCommand = new RelayCommand(OnOpenFluentFTPLicenseCommand);

            this.exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Verification runs every time this view model is built, and the About window builds a
            // new one each time it is constructed.
            this.lic = Renranex.Lib.License.verifyLicense();
            this.License = lic.Mode.ToString();

            // The XPath picks the first Email element under Contact under a License element
            // anywhere in the license XML. Its inner text becomes LicensedTo.
            this.LicensedTo = lic.RawLicense.SelectSingleNode("//License/Contact/Email").InnerText;

            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            this.RenranexVersion = string.Format("Renranex {0}.{1}", ver.Major, ver.Minor);
        }

        /// <summary>
        /// Set once in the constructor with no change notification. The About window assigns the
        /// DataContext before InitializeComponent, so the bindings already see the final value.
        /// </summary>
        public string License
        {
            get;
            private set;
        }

        public string LicensedTo
        {
            get;
            private set;
        }

        public RelayCommand OpenHtmlAgilityPackLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenJsonLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenFluentFTPLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenKnownFoldersLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenLiteDbLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenLiveChartsLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenMaterialDesignLicenseCommand
        {
            get;
            private set;
        }

        public RelayCommand OpenRedditSharpLicenseCommand
        {
            get;
            private set;
        }

        private void OnOpenHtmlAgilityPackLicenseCommand()
        {
            // UseShellExecute makes the shell open the text file with its associated program. With
            // it off, Process.Start would try to run the file as an executable.
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "MSPL.txt")) { UseShellExecute = true });
        }

        private void OnOpenFluentFTPLicenseCommand()
        {
            // MIT.txt is shared, so this command and three others open the very same file.
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "MIT.txt")) { UseShellExecute = true });
        }

        private void OnOpenJsonLicenseCommand()
        {
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "MIT.txt")) { UseShellExecute = true });
        }

        private void OnOpenKnownFoldersLicenseCommand()
        {
            // The file name is used exactly as written; nothing checks that the file exists before
            // the shell is asked to open it.
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "Whatever.License.txt")) { UseShellExecute = true });
        }

        private void OnOpenLiteDbLicenseCommand()
        {
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "MIT.txt")) { UseShellExecute = true });
        }

        private void OnOpenLiveChartsLicenseCommand()
        {
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "MIT.txt")) { UseShellExecute = true });
        }

        private void OnOpenMaterialDesignLicenseCommand()
        {
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "MSPL.txt")) { UseShellExecute = true });
        }

        private void OnOpenRedditSharpLicenseCommand()
        {
            // As in the other handlers, a missing file or a failed start surfaces from
            // Process.Start, because no handler here catches it.
            Process.Start(new ProcessStartInfo(Path.Combine(exePath, "RedditSharp.License.txt")) { UseShellExecute = true });
        }

        public string RenranexVersion
        {
            get
            {
                return renranexVersion;
            }

            set
            {
                RaiseAndSet(ref renranexVersion, value, "RenranexVersion");
            }
        }
    }
}
