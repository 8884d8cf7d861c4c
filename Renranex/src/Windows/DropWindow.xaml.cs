/*
 * Small floating window shown in place of the minimized main window. It slides down from
 * mid-screen on load and can be dragged with the left mouse button. A URL dropped onto it is
 * passed to its view model's download command. Double-clicking restores the main window and closes
 * this one. The view model's close action also closes the main window unless downloads are
 * running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Renranex.Windows
{
    /// <summary>
    /// Interaction logic for DropWindow.xaml
    /// </summary>
    public partial class DropWindow : Window
    {
        private MainWindow mainWindow;

        public DropWindow(MainWindow main)
        {
            this.mainWindow = main;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // Close action: this window always closes, and the main window closes only when
            // nothing is downloading. Restore action reuses the double-click handler with null
            // arguments, since it ignores them.
            this.DataContext = new Renranex.Windows.DropWindowViewModel(() => { this.Close(); if (!mainWindow.IsCurrentlyDownloading) mainWindow.Close(); }, () => { DropWindow_MouseDoubleClick(null, null); }); 

            InitializeComponent();
            this.Loaded += Window_Loaded;
            this.MouseDoubleClick += DropWindow_MouseDoubleClick;
            this.Drop += DropWindow_Drop;
            this.PreviewDragEnter += DropWindow_PreviewDragEnter;
            this.MouseDown += Window_MouseDown;
        }

        void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        void DropWindow_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Text data that is not an absolute URI sets the Scroll effect. Valid URLs keep the
            // default effect.
            var url = e.Data.GetData(System.Windows.DataFormats.Text) as string;
            if (!IsUrl(url))
            {
                e.Effects = DragDropEffects.Scroll;
            }
        }

        void DropWindow_Drop(object sender, DragEventArgs e)
        {
            var url = e.Data.GetData(System.Windows.DataFormats.Text) as string;
            if (IsUrl(url))
            {
                var vm = this.DataContext as DropWindowViewModel;
                vm.DownloadUrl = url;
                // CanExecuteChanged is raised before Execute so the command sees the new URL.
                vm.DownloadCommand.RaiseCanExecuteChanged();
                ((ICommand)vm.DownloadCommand).Execute(null);
            }
        }

        /// <summary>
        /// Returns true only when new Uri accepts the text as an absolute URI. Null, relative or
        /// malformed text throws and gives false.
        /// </summary>
        static bool IsUrl(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                return true;
            }
            catch
            {
                return false;
            }
        }

        void DropWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.mainWindow.ShowInTaskbar = true;
            this.mainWindow.Visibility = Visibility.Visible;
            this.Close();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var workingRect = SystemParameters.WorkArea;
            // Starts two window widths left of the work area's right edge and halfway down.
            this.Left = workingRect.Right - 2 * this.Width;
            this.Top = workingRect.Bottom / 2;

            // Slide target: two window heights above the bottom of the work area.
            double targetTop = workingRect.Bottom - 2 * this.Height;

            var timer = new DispatcherTimer() { IsEnabled = true, Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += (s ,a) =>
            {
                if (this.Top < targetTop)
                {
                    // Each tick moves the window 100 down and shortens the next interval by 5 ms.
                    // With a bottom of 1040 and height 100, the window starts at 520 with a target
                    // of 840. Ticks move it to 620, 720, 820 and then 920, where it stops.
                    timer.Interval = timer.Interval.Add(TimeSpan.FromMilliseconds(-5));
                    this.Top += 100;
                }
                else
                {
                    timer.Stop();
                }
            };
        }
    }
}
