using System;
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

            Application application = Application.Current;
            Dispatcher dispatcher = application == null ? null : application.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
