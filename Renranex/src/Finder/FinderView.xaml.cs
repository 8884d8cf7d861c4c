/*
 * Code-behind for the finder screen, giving it a fresh FinderViewModel after loading its markup.
 */
using System.Windows.Controls;

namespace Renranex.Finder
{
    public partial class FinderView : UserControl
    {
        public FinderView()
        {
            this.InitializeComponent();
            this.DataContext = new FinderViewModel();
        }
    }

}
