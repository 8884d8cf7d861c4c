/*
 * Top-level reddit entry of the main menu. It sets its icon, orange colour and caption, and keeps
 * one RedditView instance.
 */
using System.Windows.Controls;

namespace Renranex.Reddit
{
    public class RedditMenu : Menu
    {
        readonly RedditView view;

        public RedditMenu()
        {
            this.Display.Icon = GetIconFor(MenuType.RedditHeader);
            this.Display.IconColor = "DarkOrange";
            this.Text = "reddit";
            this.view = new RedditView();
        }

        /// <summary>
        /// The same view instance is returned on every read, so switching menus keeps the reddit
        /// view's state.
        /// </summary>
        public override UserControl View
        {
            get
            {
                return this.view;
            }
        }
    }
}
