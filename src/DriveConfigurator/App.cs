using SharpLib;

namespace DriveConfigurator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        public App()
        {
            // SharpLib.Program.Init runs before any window is created from StartupUri.
            SharpLib.Program.Init();
        }

    }
}
