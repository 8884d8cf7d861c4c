/*
 * Keeps a UI-side mirror of one folder's link list: each item added to the source list is wrapped
 * in an OpenDirLink whose own children get the same treatment, so the mirror forms a tree. Changes
 * to the source come in through CollectionChanged and are replayed on the dispatcher, so the bound
 * tree is only changed on the UI thread. The queries walk the tree recursively and collect
 * matching links, each link before its descendants. Disposing or clearing the mirror disposes
 * every wrapped link below it, which in turn unhooks their own mirrors from their sources.
 */
using Renranex.Lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Renranex.OpenDirectory
{
    public class OpenDirCollection : ObservableCollection<ILink>, IDisposable
    {
        /// <summary>
        /// When false, MirrorChange ignores source notifications; ClearItems turns it off while it
        /// empties the source itself.
        /// </summary>
        private bool listenForCollectionChanges;
        /// <summary>
        /// Set as ParentLink on every wrapped link, so their paths are prefixed with its name.
        /// </summary>
        private OpenDirLink parentLink;
        private ObservableCollection<ILink> source;
        private Func<string[]> getFilters;
        private Action<string> onFileFound;

        public OpenDirCollection(OpenDirLink parent, ObservableCollection<ILink> links, Func<string[]> getFilters, Action<string> onFileFound)
        {
            this.onFileFound = onFileFound;
            this.getFilters = getFilters;
            this.parentLink = parent;
            this.source = links;
            // The subscription lasts until Dispose, which removes it; without that the source
            // would keep calling into a discarded mirror.
            this.source.CollectionChanged += this.Links_CollectionChanged;
            this.listenForCollectionChanges = true;
        }

        public ObservableCollection<ILink> Source
        {
            get
            {
                return this.source;
            }
        }

        public void Dispose()
        {
            this.source.CollectionChanged -= this.Links_CollectionChanged;

            // Disposal recurses: each OpenDirLink disposes its own child collection in turn.
            foreach (var link in this)
            {
                ((OpenDirLink)link).Dispose();
            }
        }

        /// <summary>
        /// Clears the crawl flag on every item at every depth of a plain ILink tree; it does not
        /// need OpenDirCollection instances.
        /// </summary>
        internal static void StopCrawlProgress(ObservableCollection<ILink> colx)
        {
            foreach (var item in colx)
            {
                item.IsCrawlInProgress = false;
                StopCrawlProgress(item.Children);
            }
        }

        internal List<OpenDirLink> GetDownloadingLinks()
        {
            return this.GetLinks((i) => i.IsFile && i.IsDownloading, (OpenDirCollection colx) => colx.GetDownloadingLinks());
        }

        internal List<OpenDirLink> GetAllFileLinks()
        {
            return this.GetLinks((i) => i.IsFile, (OpenDirCollection colx) => colx.GetAllFileLinks());
        }

        internal List<OpenDirLink> GetAllFolderLinks()
        {
            return this.GetLinks((i) => !i.IsFile, (OpenDirCollection colx) => colx.GetAllFolderLinks());
        }

        internal List<OpenDirLink> GetSelectedLinks()
        {
            // Only checked files are returned; checked folders are skipped, but their checked
            // descendants are still found.
            return this.GetLinks((i) => i.IsChecked && i.IsFile, (OpenDirCollection colx) => colx.GetSelectedLinks());
        }

        internal void Search(string searchText)
        {
            foreach (var link in this)
            {
                ((OpenDirLink)link).Search(searchText);
            }
        }

        internal void SetTreeVisibility(bool isVisible)
        {
            // Each link's Children is cast to OpenDirCollection, as it is in GetLinks and Search,
            // so the walk reaches every depth.
            foreach (OpenDirLink link in this)
            {
                link.IsVisible = isVisible;
                link.IsExpanded = isVisible;
                ((OpenDirCollection)link.Children).SetTreeVisibility(isVisible);
            }
        }

        protected override void ClearItems()
        {
            // Turned off before the source is cleared below, so the notification that raises is
            // not mirrored back into this collection.
            this.listenForCollectionChanges = false;
            foreach (OpenDirLink link in this)
            {
                link.Dispose();
            }
            base.ClearItems();
            // Emptying the source here makes the underlying list match the now empty mirror.
            this.source.Clear();
            this.listenForCollectionChanges = true;
        }

        /// <summary>
        /// Pre-order walk: for a folder A holding file b, a file-only condition yields [b]; a
        /// folder-only one yields [A]. The recursion goes through processChildren, which calls the
        /// same public query on each child collection.
        /// </summary>
        private List<OpenDirLink> GetLinks(Func<OpenDirLink, bool> condition, Func<OpenDirCollection, List<OpenDirLink>> processChildren)
        {
            var list = new List<OpenDirLink>();
            foreach (OpenDirLink link in this)
            {
                if (condition(link))
                {
                    list.Add(link);
                }
                var childLinks = processChildren((OpenDirCollection)link.Children);
                list.AddRange(childLinks);
            }

            return list;
        }

        /// <summary>
        /// The crawlers fill the source from worker threads, so the bound mirror is changed on the
        /// dispatcher.
        /// </summary>
        private void Links_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Invoke waits for the dispatcher, so the worker that raised the change is held until
            // the mirror has applied it.
            System.Windows.Application.Current.Dispatcher.Invoke(() => this.MirrorChange(e));
        }

        private void MirrorChange(NotifyCollectionChangedEventArgs e)
        {
            if (this.listenForCollectionChanges)
            {
                // Each Add event mirrors the first new item, wrapped with this collection's
                // filters and callback.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    var link = new OpenDirLink(e.NewItems[0] as ILink, this.getFilters, this.onFileFound);
                    // Setting the parent also prefixes the new link's Path with the parent's name.
                    link.ParentLink = this.parentLink;
                    base.Add(link);
                }

                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    ILink removedLink = e.OldItems[0] as ILink;
                    // The removed source item is found again by Url, because the mirror holds
                    // wrappers, not the source items themselves.
                    var linkToRemove = this.FirstOrDefault((f) => f.Url == removedLink.Url);

                    if (linkToRemove != null)
                    {
                        base.Remove(linkToRemove);
                        ((OpenDirLink)linkToRemove).Dispose();
                    }
                }
            }
        }
    }
}
