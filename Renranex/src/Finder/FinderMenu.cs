/*
 * Menu entry for the file finder. It sets its icon and label and builds one FinderView, which View
 * returns on every access.
 */
namespace Renranex.Finder
{
    public class FinderMenu : Menu
    {
        private readonly FinderView view;

        public FinderMenu()
        {
            Display.Icon = GetIconFor(MenuType.FinderHeader);
            Text = "file finder";
            view = new FinderView();
        }

        public override System.Windows.Controls.UserControl View
        {
            get
            {
                return view;
            }
        }
    }
}
