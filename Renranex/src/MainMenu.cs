/*
 * Builds the side menu of the main window and keeps the view on screen in step with the selected
 * entry. The constructor first fills MenuItems with the fixed top-level menus and the saved
 * favorites, then listens for AddFaveMsg to add new favorites while the app runs. Each favorite is
 * both registered with FavoritesMenu and appended to MenuItems as its own sub-menu entry. Setting
 * SelectedMenu swaps CurrentView to that menu's view, and removing a favorite sub-menu moves the
 * selection back to its parent.
 */
using Renranex.Downloads;
using Renranex.Favorites;
using Renranex.Finder;
using Renranex.IO;
using Renranex.Lib;
using Renranex.Msg;
using Renranex.Reddit;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Renranex
{
    /// <summary>
    /// Main Menu of the MainWindow
    /// </summary>
    public class MainMenu : NotifyBase
    {
        /// <summary>
        /// Backing field for CurrentView; it is replaced each time a different menu is selected.
        /// </summary>
        UserControl currentView;
        /// <summary>
        /// Same instance as MenuFavorites. It is kept in a field so the AddFaveMsg handler can
        /// reach it after CreateHeaders has run.
        /// </summary>
        FavoritesMenu faveMenu;
        Menu selectedMenu;

        public MainMenu()
        {
            // Runs before the subscription below, so saved favorites are already listed when new
            // ones start arriving.
            CreateHeaders();

            Hub.listenOnDispatcher<AddFaveMsg>((AddFaveMsg msg) =>
            {
                // In LITE mode the favorite is only logged as refused. Nothing is added to the
                // menu or written to the database.
                if (License.@get().IsLite)
                {
                    Log.error("saving favorites is not allowed in LITE mode");
                    return;
                }

                // The sub-menu is created first and then saved. It is appended last, so it appears
                // after all existing entries, whether those are top-level menus or earlier
                // favorites.
                var subMenu = this.faveMenu.AddFavorite(msg.Uri, OnSubMenuRemoved);
                // save to db
                Db.saveFave(msg.Uri.AbsoluteUri);
                this.MenuItems.Add(subMenu);
            });
        }

        public UserControl CurrentView
        {
            get
            {
                return this.currentView;
            }
            set
            {
                this.RaiseAndSet(ref this.currentView, value);
            }
        }

        public DownloadsMenu MenuDownloads { get; private set; }

        public FavoritesMenu MenuFavorites { get; private set; }

        public FinderMenu MenuFinder { get; private set; }
        
        public ObservableCollection<Menu> MenuItems { get; private set; }

        public RedditMenu MenuReddit { get; private set; }
        
        public Menu SelectedMenu
        {
            get
            {
                return this.selectedMenu;
            }
            set
            {
                // The comparison is taken before RaiseAndSet, because after the assignment the old
                // and new values would always be equal. Selecting the menu that is already
                // selected therefore leaves the current view alone.
                var changes = this.selectedMenu != value;
                this.RaiseAndSet(ref this.selectedMenu, value);
                if (changes)
                {
                    this.CurrentView = this.selectedMenu.GetView();
                }
            }
        }
        
        /// <summary>
        /// Builds the menus in a fixed order: downloads, finder, reddit, config, favorites, then
        /// one entry per stored favorite. It also picks the initial selection, which sets the first
        /// CurrentView.
        /// </summary>
        void CreateHeaders()
        {
            this.MenuItems = new ObservableCollection<Menu>();

            var menuReddit = new RedditMenu();
            // The downloads menu is given an AllSubMenu as its default sub-item.
            var menuDownload = new DownloadsMenu() { DefaultSubItem = new AllSubMenu() };
            var menuFinder = new FinderMenu();
            var menuConfig = new ConfigMenu();
            var menuFavorites = new FavoritesMenu();
            faveMenu = menuFavorites;

            this.MenuItems.Add(menuDownload);
            this.MenuItems.Add(menuFinder);
            this.MenuItems.Add(menuReddit);
            this.MenuItems.Add(menuConfig);
            this.MenuItems.Add(menuFavorites);

            foreach (var fave in Db.getFaves())
            {
                // Each stored URL string is parsed with new Uri. A value that is not an absolute
                // URI throws here and stops the menu from being built.
                var subMenu = menuFavorites.AddFavorite(new Uri(fave.url), OnSubMenuRemoved);
                this.MenuItems.Add(subMenu);
            }
            
            this.MenuDownloads = menuDownload;
            this.MenuFinder = menuFinder;
            this.MenuFavorites = menuFavorites;
            this.MenuReddit = menuReddit;
            
            // When the config asks for reddit on startup, that menu is selected. Otherwise the
            // first entry, the downloads menu, is selected.
            var config = Renranex.Lib.Config.@get();
            if(config.Reddit.OpenRedditOnStartup)
            {
                this.SelectedMenu = menuReddit;
                return;
            }
            this.SelectedMenu = this.MenuItems.First();
        }

        void OnSubMenuRemoved(SubMenu subMenu)
        {
            // The selection moves to the parent before the sub-menu is taken out of MenuItems, so
            // a removed favorite that was selected no longer stays selected.
            this.SelectedMenu = subMenu.ParentMenu;
            this.MenuItems.Remove(subMenu);
        }
    }
}
