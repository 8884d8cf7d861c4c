/*
 * Defines the top-level "downloads" menu, whose view is the view of its default submenu, or null
 * while none is set. Assigning a default also makes this menu that submenu's parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Renranex.Downloads
{
    public class DownloadsMenu : Menu
    {
        private SubMenu defaultSubItem;

        public DownloadsMenu()
        {
            this.Display.Icon = Menu.GetIconFor(MenuType.DownloadsHeader);
            this.Text = "downloads";
        }

        public SubMenu DefaultSubItem
        {
            get
            {
                return this.defaultSubItem;
            }
            set
            {
                this.defaultSubItem = value;
                // The setter needs a non-null value, since it writes to value.ParentMenu.
                value.ParentMenu = this;
            }
        }

        public bool IsCurrentlyDownloading
        {
            get
            {
                // DefaultSubItem must be an AllSubMenu here, or the cast throws.
                return ((AllSubMenu)this.DefaultSubItem).IsCurrentlyDownloading;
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
    }
}
