using System.Windows.Controls;

namespace Renranex.Downloads
{
    /// <summary>
    /// The download list; the saved downloads are restored when it is made.
    /// </summary>
    public partial class AllView : UserControl
    {
        public AllView()
        {
            var vm = new AllDownloadsViewModel();
            this.DataContext = vm;
            this.InitializeComponent();
            vm.Load();
        }
    }
}
