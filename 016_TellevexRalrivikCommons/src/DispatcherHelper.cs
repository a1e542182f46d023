using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Runs work on the thread of the application's user interface.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action on the UI thread: at once when called there (or when no application
        /// runs, as in a service used on its own), else queued to the application's dispatcher.
        /// </summary>
        /// <param name="action">work to run</param>
        public static void ExecuteOnUiThread(Action action)
        {
            if (action == null)
            {
                return;
            }

            Dispatcher dispatcher = CurrentDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// The application's dispatcher, or null when no application runs. Where the WPF framework
        /// is not installed (Mono), there is no application either.
        /// </summary>
        private static Dispatcher CurrentDispatcher()
        {
            try
            {
                return ApplicationDispatcher();
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher()
        {
            Application application = Application.Current;
            return application == null ? null : application.Dispatcher;
        }
    }
}
