/*
 * Builds the "all" downloads submenu around a new AllView. On every list change it copies the
 * number of downloads into its own SubText and its parent's. IsCurrentlyDownloading reads the same
 * view model's list.
 */
using System;
using Renranex.Lib;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;

namespace Renranex.Downloads
{
    public class AllSubMenu : SubMenu
    {
        private readonly AllView view;

        public AllSubMenu()
        {
            this.Display.Icon = Menu.GetIconFor(MenuType.DownloadActive);
            this.Text = "all";
            this.view = new AllView();
            Menu.ConfigureAsSubmenu(this);
            ((AllDownloadsViewModel)this.view.DataContext).AllDownloads.CollectionChanged += new NotifyCollectionChangedEventHandler(this.AllDownloads_CollectionChanged);
        }

        private void AllDownloads_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SubText = ((IList)sender).Count.ToString();
            // ParentMenu must be assigned before the list first changes;
            // DownloadsMenu.DefaultSubItem does so.
            this.ParentMenu.SubText = this.SubText;
        }

        public bool IsCurrentlyDownloading
        {
            get
            {
                // True only if at least one download is in InProgress state; queued or stopped
                // downloads do not count.
                return ((AllDownloadsViewModel)this.view.DataContext).AllDownloads.Any<FileDownload>(f => f.DownloadStatus == Renranex.IO.DownloadStatus.InProgress);
            }
        }

        public override UserControl View
        {
            get
            {
                return this.view;
            }
        }
    }
}
