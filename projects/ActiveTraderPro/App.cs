using System;
using System.Threading;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Composite.BootStrapper;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell
{
    /// <summary>
    /// ActiveTraderPro.exe. The application ends only when the runner tells it to: when the
    /// start-up sequence fails, and after the shell has closed, once the logout has answered.
    /// </summary>
    public class App : Application
    {
        private SequenceRunner _runner;

        [STAThread]
        public static void Main()
        {
            // The module paths in the AppModules settings are relative to the program's folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            new App { ShutdownMode = ShutdownMode.OnExplicitShutdown }.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // UISync binds to the dispatcher of the thread that touches it first, which must be
            // this one.
            bool onUIThread = UISync.IsUIThread;
            new Bootstrapper();

            _runner = new SequenceRunner(() => Dispatcher.Invoke(new Action(ShowShell)), () => Dispatcher.Invoke(new Action(Shutdown)));
            new Thread(_runner.Start) { IsBackground = true, Name = "StartupSequence" }.Start();
        }

        private void ShowShell()
        {
            // The theme the user's preferences name, in force before the layout's views load
            // their styles; the settings dialog changes it later through the same call.
            ClassFactory.CreateInstance<IThemeManager>().ApplyTheme(ClassFactory.CreateInstance<IGlobalPreferences>().ThemePreference);
            ShellView shell = new ShellView(_runner);
            MainWindow = shell;
            shell.Show();
        }
    }
}
