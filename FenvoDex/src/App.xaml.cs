using System;
using System.Windows;
using FenvoDex.USCommon;
using FenvoDex.USTools;
using TorriLin.OldUSKit;

namespace FenvoDex
{
    /// <summary>
    /// The program: sets up the UI dispatcher for the view models, makes the program's folder the
    /// current directory (the exam and needle JSON files are read relative to it), removes old log
    /// files and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        public static USService usService;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            USUIExecutor.InitializeWithDispatcher();
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            USTempFolderHelper.DeleteOldUSLogFiles();
            usService = new USService();
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            EVRELIOManager.GetInstance(null).StopMonitoring();
            base.OnExit(e);
        }
    }
}
