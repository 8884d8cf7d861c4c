/*
 * Represents one saved favorite site as a removable submenu. Its SiteTreeView is created on the
 * first GetView call, and the View property returns null until then. Removing the favorite works
 * in order: it asks for confirmation, deletes the URL from the database, and clears the parent's
 * default if that pointed here. Finally it calls the list-removal callback passed in at
 * construction.
 */
using System;
using Renranex.Lib;
using System.Windows;
using System.Windows.Controls;

namespace Renranex.Favorites
{
    public class FavoriteSiteSubMenu : SubMenu
    {
        private SiteTreeView view;
        private readonly RelayCommand removeFavoriteCommand;
        private readonly string url;
        private readonly Action<FavoriteSiteSubMenu> removeFromList;

        public FavoriteSiteSubMenu(string url, Action<SubMenu> removeFromList)
        {
            // Delegate contravariance: an Action<SubMenu> serves as an Action<FavoriteSiteSubMenu>.
            this.removeFromList = removeFromList;
            this.url = url;
            this.Display.Icon = Menu.GetIconFor(MenuType.FavoriteSubItem);
            this.Display.IconColor = "Orange";
            this.view = null;
            Menu.ConfigureAsSubmenu(this);
            this.removeFavoriteCommand = new RelayCommand(new Action(this.OnRemoveFavorite));
        }

        internal override UserControl GetView()
        {
            // The view is created once and reused. Load runs on every GetView call, and the view
            // also loads itself whenever it raises Loaded.
            if (this.view == null)
                this.view = new SiteTreeView(this.url);
            this.view.Load();
            return this.view;
        }

        private void OnRemoveFavorite()
        {
            if (MessageBox.Show("Are you sure you want to delete this favorite?", "Please confirm", MessageBoxButton.YesNo, MessageBoxImage.Hand) != MessageBoxResult.Yes)
                return;
            Renranex.IO.Db.deleteFavorite(this.url);
            // ParentMenu must be a FavoritesMenu, or these casts throw.
            if (((FavoritesMenu)this.ParentMenu).DefaultSubItem == this)
                ((FavoritesMenu)this.ParentMenu).DefaultSubItem = null;
            this.removeFromList(this);
        }

        public override UserControl View
        {
            get
            {
                return this.view;
            }
        }

        public override RelayCommand RemoveFavoriteCommand
        {
            get
            {
                return this.removeFavoriteCommand;
            }
        }
    }
}
