using System;
using System.IO;
using System.Windows;

namespace DBackup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Celá cesta k súboru s nastaveniami vedľa DBackup.exe
        /// </summary>
        public static string ConfigPath { get; private set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBackup.settings");

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // ShowDialog blocks until the Progress window closes, so Shutdown runs only after the
            // backup window is gone.
            new Progress().ShowDialog();
            Shutdown();
        }
    }
}
