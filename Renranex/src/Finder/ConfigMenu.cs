/*
 * Defines the top-level "config" menu entry. It builds one ConfigView at construction, returns
 * that same instance as its View, and enlarges its icon to 24 by 24.
 */
using System.Windows;
using System.Windows.Controls;
using Renranex.Config;

namespace Renranex.Finder
{
    public class ConfigMenu : Menu
    {
        private readonly ConfigView view;

        public ConfigMenu()
        {
            this.Display.Icon = Menu.GetIconFor(MenuType.ConfigHeader);
            this.Text = "config";
            this.view = new ConfigView();
            this.Display.IconHeight = 24;
            this.Display.IconWidth = 24;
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
