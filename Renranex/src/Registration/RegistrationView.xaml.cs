/*
 * Registration window that closes itself five seconds after it loads. Because
 * MainWindowViewModel.Load shows it with ShowDialog, Load waits until it closes.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Renranex.Registration
{
    /// <summary>
    /// Interaction logic for RegisterView.xaml
    /// </summary>
    public partial class RegisterView : Window
    {
        public RegisterView()
        {
            this.InitializeComponent();
            this.Loaded += RegisterView_Loaded;
        }

        void RegisterView_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer stops on its first tick so Close is called only once.
            var timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(5000), IsEnabled = true };
            timer.Tick += (s, a) =>
            {
                timer.Stop();
                this.Close();
            };
        }
    }
}
