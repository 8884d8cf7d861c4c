/*
 * Code-behind for the settings screen that links its three password boxes to the view model,
 * because a PasswordBox's Password cannot be data-bound. After the markup loads, each box is
 * filled from a ConfigViewModel. From then on, every edit is copied into the matching property of
 * the view model held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Renranex.Config
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    public partial class ConfigView : UserControl
    {

        public ConfigView()
        {
            var vm = new ConfigViewModel();

            this.DataContext = new ConfigViewModel();
            // The named password boxes only exist after InitializeComponent, so they are read and
            // filled after this call.
            this.InitializeComponent();
            proxyPassword.Password = vm.PasswordProxy;
            redditPassword.Password = vm.PasswordReddit;
            ftpPassword.Password = vm.FtpPassword;

            // The handlers are attached after the boxes are filled, so the initial assignments do
            // not trigger writes back to the view model.
            proxyPassword.PasswordChanged += ProxyPassword_PasswordChanged;
            redditPassword.PasswordChanged += RedditPassword_PasswordChanged;
            ftpPassword.PasswordChanged += FtpPassword_PasswordChanged;
        }

        private void FtpPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ConfigViewModel)DataContext).FtpPassword = ((PasswordBox)sender).Password;
        }

        private void RedditPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ConfigViewModel)DataContext).PasswordReddit = ((PasswordBox)sender).Password;
        }

        private void ProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ConfigViewModel)DataContext).PasswordProxy = ((PasswordBox)sender).Password;
        }
    }
}
