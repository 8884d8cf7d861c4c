using System;
using System.Windows.Controls;

namespace Renranex.Reddit
{
    /// <summary>
    /// Interaction logic for RedditView.xaml
    /// </summary>
    public partial class RedditView : UserControl
    {
        public RedditView()
        {
            InitializeComponent();
            var vm = new RedditViewModel();
            DataContext = vm;

            // Authentication waits until the control is loaded so posts fill a visible list.
            Loaded += async (object sender, System.Windows.RoutedEventArgs arg) =>
            {
                await vm.TryAuthenticate();
            };
        }

        /// <summary>
        /// TextBox.SelectedText cannot be bound, so the selection is copied to the post here.
        /// </summary>
        private void SelfText_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var box = (TextBox)sender;
            ((RedditPost)box.DataContext).SelectedSelfText = box.SelectedText;
        }
    }
}
