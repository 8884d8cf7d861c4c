/*
 * Code-behind for the main application window. It binds the custom title-bar commands, creates
 * MainWindowViewModel as the DataContext and defers the license and update checks until shortly
 * after the window loads. It blocks closing while downloads run and shows license validation
 * errors. Minimizing hides the window and opens a DropWindow, which can restore or close this
 * window. Unhandled dispatcher exceptions are marked handled and logged instead of ending the
 * process.
 */
using Renranex.IO;
using Renranex.Lib;
using Renranex.Msg;
using Renranex.OpenDirectory;
using Renranex.Windows;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Renranex
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Maximize and restore are enabled only for resizable windows, and minimize is blocked
            // only when ResizeMode is NoResize.
            this.CommandBindings.Add(new CommandBinding(
                SystemCommands.CloseWindowCommand, OnCloseWindow));

            this.CommandBindings.Add(new CommandBinding(
                SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));

            this.CommandBindings.Add(new CommandBinding(
                SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));

            this.CommandBindings.Add(new CommandBinding(
                SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            // The view model is assigned before InitializeComponent, so XAML bindings find it when
            // they are first created.
            this.DataContext = new MainWindowViewModel();
            InitializeComponent();

            Hub.listenOnDispatcher<LicenseInvalid>((LicenseInvalid msg) =>
            {
                if (msg.Reason.HasError)
                {
                    // Only invalid licenses that carry a validation error produce a dialog. Other
                    // LicenseInvalid messages are ignored here.
                    MessageBox.Show(msg.Reason.ValidationError, "License error..", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });

            this.Closing += MainWindow_Closing;
            this.Loaded += MainWindow_Loaded;
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // One-shot timer: the window is shown first, and 1.5 seconds later the license load
            // and the update check run on the UI thread.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500), IsEnabled = true };
            timer.Tick += async (object s, EventArgs a) =>
            {
                try
                {
                    // Stopping first keeps the tick from repeating while Load shows modal dialogs
                    // or the release check is awaited.
                    timer.Stop();
                    (DataContext as MainWindowViewModel).Load();

                    await CheckForNewRelease();
                }catch(System.Exception ex)
                {
                    // Any failure in Load or the release check is shown to the user and then
                    // closes the main window.
                    MessageBox.Show(ex.Message, "Oops..", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                }
            };
        }

        /// <summary>
        /// Asks ReleaseCheck whether a newer release exists. Item1 is the availability flag and
        /// Item2 carries the version shown in the prompt. On OK the download page opens through the
        /// shell. Errors are logged, not shown.
        /// </summary>
        async Task CheckForNewRelease()
        {
            try
            {
                var getRelease = await ReleaseCheck.isNewReleaseAvailable();
                if (getRelease.Item1 && MessageBox.Show($"Release {getRelease.Item2.Version} is available for download.  Click OK to download the new release", "Download update", MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    Process.Start(new ProcessStartInfo("http://downloads.example/") { UseShellExecute = true });
                }
            }
            catch (System.Exception ex)
            {
                await Log.error("Unable to check for updates. " + ex.Message);
            }
        }

        public bool IsCurrentlyDownloading
        {
            get
            {
                // Delegates through the view model to the downloads menu. DropWindow also reads
                // this to decide whether closing is allowed.
                return (DataContext as MainWindowViewModel).IsCurrentlyDownloading;
            }
        }
        
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.IsCurrentlyDownloading)
            {
                // Cancelling keeps the window open while any download is active. The user must
                // stop the downloads before the close can succeed.
                e.Cancel = true;

                var msg = "Please stop all active downloads before closing the application";
                Log.error(msg);
                MessageBox.Show(msg, "Unable to continue", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        async void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string message = String.Empty;
            // Marking the exception handled keeps WPF from shutting the application down.
            e.Handled = true;
            if (e.Exception != null)
            {
                if (e.Exception is AggregateException)
                {
                    // Aggregate exceptions are flattened into text by the library helper. Other
                    // exceptions use ToString.
                    message = Renranex.Lib.Exception.printAggregateException(e.Exception as AggregateException);
                    
                }
                else if (!(e.Exception is OperationCanceledException))
                {
                    // OperationCanceledException leaves the message empty, so cancellations are
                    // not logged.
                    message = e.Exception.ToString();
                }

                if (!String.IsNullOrEmpty(message))
                {
                    await Log.error(message);
                }
            }
        }

        void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode == System.Windows.ResizeMode.CanResize ||
                ResizeMode == System.Windows.ResizeMode.CanResizeWithGrip;
        }

        void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize command is available unless window's resize mode is set to NoResize
            e.CanExecute = ResizeMode != System.Windows.ResizeMode.NoResize;
        }

        void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        /// <summary>
        /// Minimize does not minimize. It hides the window and its taskbar button and shows a
        /// DropWindow that holds a reference to this window for restoring or closing it.
        /// </summary>
        void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            this.ShowInTaskbar = false;
            var dropWindow = new DropWindow(this);
            dropWindow.Show();
        }

        void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
    }
}
