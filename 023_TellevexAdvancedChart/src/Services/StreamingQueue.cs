/*
 * Hands bars from any thread to a single background thread that raises ProcessNewTick for each one
 * in enqueue order. Enqueue appends under a lock, signals an AutoResetEvent and starts the worker
 * on first use. The worker waits for the signal, then drains the list until it is empty. Handlers
 * run on that worker thread, not on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Tellevex.WealthLab.Models;

namespace Tellevex.AdvancedChart.Services
{
    public class StreamingQueue
    {
        private Thread _thread;

        private object _streaminglock = new object();
        private List<ProcessNewTickEventArgs> _queue = new List<ProcessNewTickEventArgs>();
        private AutoResetEvent _waitHandle = new AutoResetEvent(false);

        private void StartStreamingProcessing()
        {
            if (_thread == null)
            {
                _thread = new Thread(Process);
                _thread.IsBackground = true;
                _thread.Start();
            }
        }

        private void Process()
        {
            ProcessNewTickEventArgs args;
            while (true)
            {
                // Several Set calls made before this wait collapse into one signal. Because the
                // inner loop drains everything queued, no items are missed.
                _waitHandle.WaitOne();
                while (true)
                {
                    args = null;
                    lock (_streaminglock)
                    {
                        if (_queue.Count > 0)
                        {
                            args = _queue[0];
                            _queue.RemoveAt(0);
                        }
                    }

                    if (args == null)
                    {
                        break;
                    }
                    
                    // Raised outside the lock, so an Enqueue from a handler or from another thread
                    // does not block on it.
                    RaiseProcessNewTick(args);
                }
            }
        }

        private void RaiseProcessNewTick(ProcessNewTickEventArgs args)
        {
            var handler = ProcessNewTick;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public event EventHandler<ProcessNewTickEventArgs> ProcessNewTick;

        public void Enqueue(string symbol, Bar bar)
        {
            var args = new ProcessNewTickEventArgs(symbol, bar);
            lock (_streaminglock)
            {
                _queue.Add(args);
            }
            _waitHandle.Set();
            StartStreamingProcessing();
        }

        /// <summary>
        /// Drops pending items only; a bar the worker has already taken is still raised.
        /// </summary>
        public void ClearQueue()
        {
            lock (_streaminglock)
            {
                _queue.Clear();
            }
        }
    }
}
