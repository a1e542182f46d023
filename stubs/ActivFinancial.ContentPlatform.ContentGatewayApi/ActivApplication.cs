// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the middleware application (namespaces ActivFinancial.Application and
// ActivFinancial.Middleware.Application). The application owns the thread on which the gateway
// client delivers its callbacks; the thread and its queue are real.
using System;
using System.Collections.Concurrent;
using System.Threading;
using ActivFinancial.Middleware.Application;

namespace ActivFinancial.Application
{
    /// <summary>
    /// Runs the callback thread. Work posted before StartThread waits in the queue until the
    /// thread starts.
    /// </summary>
    public class ActivApplication
    {
        private readonly Settings _settings;
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;

        public ActivApplication(Settings settings)
        {
            _settings = settings ?? new Settings();
        }

        /// <summary>
        /// Starts the callback thread; a second call while it runs does nothing.
        /// </summary>
        public void StartThread()
        {
            lock (_queue)
            {
                if (_thread != null)
                {
                    return;
                }
                _thread = new Thread(Run) { IsBackground = true, Name = "ActivApplication" };
                _thread.Start();
            }
        }

        /// <summary>
        /// Asks the callback thread to stop once the work already posted is done.
        /// </summary>
        public void PostDiesToThreads()
        {
            if (!_queue.IsAddingCompleted)
            {
                _queue.CompleteAdding();
            }
        }

        /// <summary>
        /// Waits until the callback thread has stopped; returns at once if it never started.
        /// </summary>
        public void WaitForThreadsToExit()
        {
            Thread thread;
            lock (_queue)
            {
                thread = _thread;
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Queues work for the callback thread. Work posted after PostDiesToThreads is dropped.
        /// </summary>
        internal bool Post(Action action)
        {
            try
            {
                _queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                action();
            }
        }
    }
}

namespace ActivFinancial.Middleware.Application
{
    /// <summary>
    /// Settings of an application.
    /// </summary>
    public class Settings
    {
        private readonly RouterServiceSettings _routerServiceSettings = new RouterServiceSettings();

        public RouterServiceSettings RouterServiceSettings
        {
            get { return _routerServiceSettings; }
        }
    }

    /// <summary>
    /// Settings of the connection to the gateway: the heartbeat intervals of a direct socket and
    /// of an HTTP tunnel, in milliseconds (0 keeps the library's own).
    /// </summary>
    public class RouterServiceSettings
    {
        public int HeartbeatInterval { get; set; }

        public int HeartbeatIntervalHttpT2 { get; set; }
    }
}
