using System.Windows;

namespace VpFrontend.App
{
    /// <summary>
    /// Starts the frontend with its main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
