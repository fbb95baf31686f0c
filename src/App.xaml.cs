using H.NotifyIcon;
using System;
using System.Linq;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Logika interakcji dla klasy App.xaml
    /// </summary>
    public partial class App : Application
    {
        public StartWindow startW;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            TaskbarIcon tb = (TaskbarIcon)FindResource("NotifyIcon");
            // The icon is loaded from the program's own folder, whatever the working directory.
            tb.Icon = new System.Drawing.Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/notify_img.ico"));
            // Without efficiency mode, which would slow the whole program down, the export too.
            tb.ForceCreate(false);

            // The "dostosuj" argument is matched case-insensitively.
            Boolean dostosuj = e.Args.Any(x => x.ToLower() == "dostosuj");

            startW = new StartWindow(dostosuj);
            // ShowDialog blocks until the start window closes.
            startW.ShowDialog();
        }



        /// <summary>
        /// Relies on startW.mainWindow being set, because a menu click before then would throw.
        /// </summary>
        public void TaskBarIcon_Wylacz_Click(object sender, RoutedEventArgs e)
        { startW.mainWindow.WylaczApke(); }
        private void TaskBarIcon_Uruchom_Click(object sender, RoutedEventArgs e) // TaskBarIcon NotifyIcon
        { startW.mainWindow.PokazApke(); }
    }
}
