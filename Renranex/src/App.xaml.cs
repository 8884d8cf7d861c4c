using System.Windows;
using Renranex.IO;

namespace Renranex
{
    /// <summary>
    /// Opens the database, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Db.init();
            var window = new MainWindow();
            MainWindow = window;
            window.Show();
        }
    }
}
