using System.Windows;

namespace Collage
{
    /// <summary>
    /// Starts the main window. The first command-line argument, a .zalvolio design to open (New
    /// and Open start the program again with one), is left in Properties["FileToLoad"] for
    /// MainWindow's constructor.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                this.Properties["FileToLoad"] = e.Args[0];
            }
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            MainWindow window = this.MainWindow as MainWindow;
            if (window != null)
            {
                window.Window_SessionEnding(e);
            }
        }
    }
}
