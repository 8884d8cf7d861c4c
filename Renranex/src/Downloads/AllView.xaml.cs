using System.Windows;
using System.Windows.Controls;

namespace Renranex.Downloads
{
    /// <summary>
    /// The download list; the saved downloads are restored when it is first shown, once its menu
    /// is in place to count them.
    /// </summary>
    public partial class AllView : UserControl
    {
        public AllView()
        {
            this.DataContext = new AllDownloadsViewModel();
            this.InitializeComponent();
            this.Loaded += this.AllView_Loaded;
        }

        private void AllView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.AllView_Loaded;
            ((AllDownloadsViewModel)this.DataContext).Load();
        }
    }
}
