using Renranex.Lib;
using System.Windows;
using System.Windows.Input;

// https://wpf-tutorial.com/wpf-application/about-window/

namespace Renranex
{
    /// <summary>
    /// About info
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public About()
        {
            // Only the close command is bound here, so the resize, minimize, maximize and restore
            // handlers below do nothing until a binding for their command is added.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));

            // The DataContext is set before InitializeComponent so that bindings in the XAML
            // resolve against the view model when the window is first built.
            DataContext = new AboutViewModel();
            InitializeComponent();
        }

        /// <summary>
        /// OnCanResizeWindow
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The CanExecuteRoutedEventArgs</param>
        void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Resizing is allowed only in the two resizable modes, so a window set to CanMinimize
            // cannot be resized.
            e.CanExecute = (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        /// <summary>
        /// OnCanMinimizeWindow
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The CanExecuteRoutedEventArgs</param>
        void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize is allowed in every mode except NoResize, including CanMinimize.
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        /// <summary>
        /// OnCloseWindow
        /// </summary>
        /// <param name="target">The target</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// OnMaximizeWindow
        /// </summary>
        /// <param name="target">The target</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        /// <summary>
        /// OnMinimizeWindow
        /// </summary>
        /// <param name="target">The target</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// OnRestoreWindow
        /// </summary>
        /// <param name="target">The target</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
    }
}
