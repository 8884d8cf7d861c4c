/*
 * Holds the bindable data behind main menu entries. DisplayInfo carries an entry's text size,
 * icon, icon color and icon size, and raises a change notification on each set. Menu gives every
 * entry text, subtext, tooltip, URI, a removable flag and a DisplayInfo, plus a View that concrete
 * menus supply. Static helpers turn an entry into a submenu by shrinking it, and pick an icon by
 * MenuType from one shared resource dictionary. SubMenu adds a link to its parent menu.
 */
using Renranex.Lib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Renranex
{
    public class DisplayInfo: NotifyBase
    {
        /// <summary>
        /// These are the defaults for a top-level entry. ConfigureAsSubmenu lowers the text size to
        /// 12 and the icon to 24 by 24.
        /// </summary>
        private int textSize = 14;
        private string iconColor = "#3F497F";
        private int iconHeight = 32;
        private int iconWidth = 32;
        private object icon = null;

        public object Icon
        {
            get
            {
                return icon;
            }
            set
            {
                RaiseAndSet(ref icon, value, "Icon");
            }
        }

        public int TextSize
        {
            get
            {
                return textSize;
            }
            set
            {
                RaiseAndSet(ref textSize, value, "TextSize");
            }
        }

        public string IconColor
        {
            get
            {
                return iconColor;
            }
            set
            {
                RaiseAndSet(ref iconColor, value, "IconColor");
            }
        }

        public int IconHeight
        {
            get
            {
                return iconHeight;
            }
            set
            {
                RaiseAndSet(ref iconHeight, value, "IconHeight");
            }
        }

        public int IconWidth
        {
            get
            {
                return iconWidth;
            }
            set
            {
                RaiseAndSet(ref iconWidth, value, "IconWidth");
            }
        }
    }

    /// <summary>
    /// Main menu logic goes here. It's bypassing MVVM but its in view.cs code behind
    /// </summary>
    public abstract class Menu: NotifyBase, IMenu
    {
        private bool canRemove;
        private bool isSubMenu;
        private MenuType menuType;
        private string subText;
        private string text;
        private string toolTip;
        private Uri uri;

        // The View UserControl
        public abstract UserControl View
        {
            get;
        }

        /// <summary>
        /// Shared by all menus. The static constructor fills it before any menu instance is created
        /// or any static member is used.
        /// </summary>
        static public ResourceDictionary icons;

        static Menu()
        {
            icons = new ResourceDictionary();
            // The pack URI loads the icon dictionary once per process from the Renranex assembly's
            // resources, and every menu shares it.
            icons.Source = new Uri("pack://application:,,,/Renranex;component/Resources/Icons.xaml", UriKind.RelativeOrAbsolute);

        }

        /// <summary>
        /// CanRemove
        /// </summary>
        public bool CanRemove
        {
            get
            {
                return canRemove;
            }
            set
            {
                RaiseAndSet(ref canRemove, value, "CanRemove");
            }
        }

        /// <summary>
        /// Virtual so a derived menu can return a different control; the base version just returns
        /// View.
        /// </summary>
        internal virtual UserControl GetView()
        {
            return this.View;
        }

        public DisplayInfo Display
        {
            get
            {
                return displayInfo;
            }
            set
            {
                RaiseAndSet(ref displayInfo, value, "Display");
            }
        }

        public bool IsSubMenu
        {
            get
            {
                return isSubMenu;
            }
            set
            {
                RaiseAndSet(ref isSubMenu, value, "IsSubMenu");
            }
        }

        /// <summary>
        /// Get-only with no initializer here, so it stays null unless a derived class overrides it.
        /// </summary>
        public virtual RelayCommand RemoveFavoriteCommand
        {
            get;
        }

        public string SubText
        {
            get
            {
                return subText;
            }
            set
            {
                RaiseAndSet(ref subText, value, "SubText");
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                RaiseAndSet(ref text, value, "Text");
            }
        }

        public string ToolTip
        {
            get
            {
                return toolTip;
            }
            set
            {
                RaiseAndSet(ref toolTip, value, "ToolTip");
            }
        }

        public Uri Uri
        {
            get
            {
                return uri;
            }
            set
            {
                RaiseAndSet(ref uri, value, "Uri");
            }
        }

        /// <summary>
        /// Initialized inline, so every menu starts with its own DisplayInfo. This is why
        /// ConfigureAsSubmenu can write to Display without a null check.
        /// </summary>
        private DisplayInfo displayInfo= new DisplayInfo();

        /// <summary>
        /// Edits the DisplayInfo the menu holds right now. A DisplayInfo assigned to Display
        /// afterwards brings its own sizes and drops these.
        /// </summary>
        public static void ConfigureAsSubmenu(Menu menu)
        {
            menu.IsSubMenu = true;
            menu.Display.TextSize = 12;
            menu.Display.IconHeight = 24;
            menu.Display.IconWidth = 24;
        }

        public static object GetIconFor(MenuType type)
        {
            // Stays null for any type that no branch below matches.
            object iconToUse=null;

            if (type == MenuType.ConfigHeader)
            {
                iconToUse = icons["icon_config"];
            }

            // This chain starts with if, not else if, so a ConfigHeader also falls through it, but
            // no branch matches ConfigHeader and its icon stays "icon_config".
            if (type == MenuType.RedditHeader)
            {
                iconToUse = icons["icon_reddit"];
            }
            else if (type == MenuType.FavoriteHeader)
            {
                iconToUse = icons["icon_star_circle"];
            }
            else if (type == MenuType.FavoriteSubItem)
            {
                iconToUse = icons["icon_star"];
            }
            else if (type == MenuType.DownloadsHeader)
            {
                iconToUse = icons["icon_download"];
            }
            else if (type == MenuType.FinderHeader)
            {
                iconToUse = icons["icon_webHook"];
            }
            else if (type == MenuType.DownloadActive)
            {
                // DownloadActive and DownloadsCompleted use the same icon.
                iconToUse = icons["icon_down"];
            }
            else if (type == MenuType.DownloadsCompleted)
            {
                iconToUse = icons["icon_down"];
            }

            return iconToUse;
        }
    }

    /// <summary>
    /// A submenu
    /// </summary>
    public abstract class SubMenu: Menu
    {
        /// <summary>
        /// Nothing in this class sets the parent; whoever builds the submenu supplies it.
        /// </summary>
        public Menu ParentMenu
        {
            get;
            set;
        }

        // The View UserControl
        public override UserControl View
        {
            get;
        }
    }
}
