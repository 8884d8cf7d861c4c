/*
 * Window for posting a link to Reddit, built with its own title-bar command handlers. Its view
 * model holds the post's URL, subreddit and title, and on Submit posts through RedditSharp, then
 * closes the window through a delegate it was given.
 */
using Renranex.Lib;
using Renranex.Reddit;
using RedditSharp.Things;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Renranex.Reddit
{
    /// <summary>
    /// Interaction logic for SubmitPostView.xaml
    /// </summary>
    public partial class SubmitPostView : Window
    {
        public SubmitPostView(string url)
        {
            // These bindings give the window's caption buttons their close, maximize, minimize and
            // restore behaviour.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            // The window's Close is passed in so the view model can close the window once posting
            // is done.
            this.DataContext = new SubmitPostViewModel(url, this.Close);
             
            InitializeComponent();
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Maximize and restore are only offered when the window can be resized.
            e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip;
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize is allowed for every mode but NoResize, CanMinimize included.
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
    }

    class SubmitPostViewModel : NotifyBase
    {
        private Action closeWindow;
        private string postSubreddit;
        private string title;
        private string url;

        public SubmitPostViewModel(string url, Action closeWindow)
        {
            this.closeWindow = closeWindow;
            this.url = url;

            // The subreddit field starts filled with this value.
            this.postSubreddit = "/r/opendirectories";
            // The command starts the async submit and does not wait for it.
            this.SubmitCommand = new RelayCommand(async () => await OnSubmitPostCommand());
        }

        public string PostUrl
        {
            get
            {
                return this.url;
            }
            set
            {
                this.RaiseAndSet(ref this.url, value);
            }
        }

        public string PostSubreddit
        {
            get
            {
                return this.postSubreddit;
            }
            set
            {
                this.RaiseAndSet(ref this.postSubreddit, value);
            }
        }

        public string PostTitle
        {
            get
            {
                return this.title;
            }
            set
            {
                this.RaiseAndSet(ref this.title, value);
            }
        }

        public RelayCommand SubmitCommand { get; private set; }

        async Task OnSubmitPostCommand()
        {
            var reddit = RedditCop.getReddit();
            // The post goes to the subreddit named by RedditCop.openDirSubreddit.
            var openDirSub = RedditCop.getSubreddit(reddit.Reddit, RedditCop.openDirSubreddit);
            // SubmitPost runs on a pool thread so the window stays responsive while the request is
            // made.
            var submittedPost = await Task.Run(() => openDirSub.SubmitPost(PostTitle, PostUrl, "", "", false));
            // Reached only after SubmitPost has returned, so the window closes only once the post
            // call is done.
            this.closeWindow();
        }
    }
}
