/*
 * Defines the top-level "favorites" menu, whose view comes from its default favorite, or is null
 * while none exists. AddFavorite builds a favorite submenu with the URI's host as its label and
 * the absolute URI as its tooltip. The new item becomes the default only if there is none yet.
 */
using System.Windows;
using System.Windows.Controls;
using Renranex.Lib;
using System;

namespace Renranex.Favorites
{
    public class FavoritesMenu : Menu
    {
        private FavoriteSiteSubMenu defaultSubItem;

        public FavoritesMenu()
        {
            this.Display.Icon = Menu.GetIconFor(MenuType.FavoriteHeader);
            this.Text = "favorites";
            this.defaultSubItem = null;
        }

        public FavoriteSiteSubMenu DefaultSubItem
        {
            get
            {
                return this.defaultSubItem;
            }
            set
            {
                // Unlike DownloadsMenu, this setter does not set ParentMenu; AddFavorite sets it
                // when building the item.
                this.defaultSubItem = value;
            }
        }

        public override UserControl View
        {
            get
            {
                if (this.defaultSubItem == null)
                    return null;
                return this.defaultSubItem.View;
            }
        }

        public FavoriteSiteSubMenu AddFavorite(Uri targetUri, Action<SubMenu> removeFromList)
        {
            FavoriteSiteSubMenu favoriteSiteSubMenu = new FavoriteSiteSubMenu(targetUri.AbsoluteUri, removeFromList)
            {
                Text = targetUri.Host,
                Uri = targetUri,
                ToolTip = targetUri.AbsoluteUri,
                CanRemove = true,
                ParentMenu = this
            };
            if (this.defaultSubItem == null)
                this.defaultSubItem = favoriteSiteSubMenu;
            return favoriteSiteSubMenu;
        }
    }
}
