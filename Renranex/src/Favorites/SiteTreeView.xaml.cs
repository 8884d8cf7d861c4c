/*
 * Hosts a SiteTreeViewModel for one URL and runs its Load each time the control raises Loaded and
 * on each explicit Load call.
 */
using System.Windows;
using System.Windows.Controls;
using Renranex.Lib;

namespace Renranex.Favorites
{

    public partial class SiteTreeView : UserControl
    {
        public SiteTreeView(string url)
        {
            this.InitializeComponent();
            this.DataContext = new SiteTreeViewModel(url);
            this.Loaded += (sender, arg) => this.Load();
        }

        public void Load()
        {
            ((SiteTreeViewModel)this.DataContext).Load();
        }
    }
}
