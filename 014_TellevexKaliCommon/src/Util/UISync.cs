using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace Tellevex.Kali.Common.Util
{
    /// <summary>
    /// Helper utility to handle UI calls from non GUI Threads
    /// </summary>
    public static class UISync
    {
        private static SynchronizationContext syncContext;

        static UISync()
        {
            // The context is created on whichever thread first touches UISync, so that first use
            // should happen on the UI thread.
            try
            {
                syncContext = new DispatcherSynchronizationContext();
            }
            catch (NotImplementedException)
            {
                // Mono's WindowsBase has no dispatcher context, nor any WPF application to sync with.
            }
        }
        /// <summary>
        /// Get the Syncronization Context
        /// </summary>
        private static SynchronizationContext Sync
        {
            get
            {                
                return UISync.syncContext;
            }
        }

        // Simple delegates to avoid the use of generics
        private static void SimpleDelegateMethod(object delegateMethod)
        {
            ((SimpleSendOrPostDelegate)delegateMethod)();
        }

        public delegate void SimpleSendOrPostDelegate();

        /// <summary>
        /// Queues the work and returns at once without waiting for it to run.
        /// </summary>
        public static void Post(SimpleSendOrPostDelegate delegateMethod)
        {
            Sync.Post(new SendOrPostCallback(SimpleDelegateMethod),
                delegateMethod);
        }

        /// <summary>
        /// Blocks the caller until the delegate has run on the context's thread.
        /// </summary>
        public static void Send(SimpleSendOrPostDelegate delegateMethod)
        {
            Sync.Send(new SendOrPostCallback(SimpleDelegateMethod),
                delegateMethod);
        }

        public static void Post(SendOrPostCallback delegateMethod,object state)
        {
            Sync.Post(delegateMethod, state);
        }

        public static void Send(SendOrPostCallback delegateMethod,object state)
        {
            Sync.Send(delegateMethod,state);
        }

        public static bool IsUIThread
        {
            get
            {
                try
                {
                    return IsApplicationThread();
                }
                catch (FileNotFoundException)
                {
                    // Where WPF is not installed (Mono) no application runs either.
                    return true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsApplicationThread()
        {
            Application current = Application.Current;
            // With no WPF Application running, every thread counts as the UI thread.
            return current == null || current.CheckAccess();
        }
    }

}
