/*
 * Runs one historical headline search per distinct symbol and merges the results into a single
 * completion keyed by symbol. StartSearchAsync checks the symbol list, copies the current settings
 * into one TaskContext per symbol, and ProcessTasks opens up to five session searches. Each of
 * those searches pulls queued tasks through TakeNextTask until the queue is empty. Under
 * m_SyncLock each task moves from m_Tasks to m_TasksInProgress to m_TasksCompleted, and the batch
 * ends when nothing is in progress: in OnSearchCompleted, in OnTimedOut, or in ProcessTasks when
 * no search could start. OnCompleted raises the Completed event and then the one-shot callback on
 * a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    class MultiSymbolSearchImp : IMultiSymbolSearch
    {
        /// <summary>
        /// The defaults ask for one headline per symbol since the start of today, with an empty
        /// exclude list. Symbols starts empty, so a search started before any symbol is added
        /// throws QueryErrorException.
        /// </summary>
        public MultiSymbolSearchImp(IxlaNexSession session, IEventLogger logger)
        {
            m_Session = session;
            m_Logger = logger;

            HeadlineLimit = 1;
            DaysBack = 0;
            Wires = "";
            Include = false;
            MetaDataType = MetaDataType.MT_SYMBOLS_AND_CODES;
            Name = "";
            Tag = null;
            Symbols = new List<string>();
        }
        public uint HeadlineLimit { get; set; }
        public uint DaysBack { get; set; }
        public MetaDataType MetaDataType { get; set; }

        /// <summary>
        /// IncludeWires and ExcludeWires share the Wires string, so the last call wins. The flag
        /// decides whether TakeNextTask passes the codes to IncludeWireCodes or to
        /// ExcludeWireCodes.
        /// </summary>
        public void IncludeWires(string wireCodes)
        {
            Include = true;
            Wires = wireCodes;
        }

        public void ExcludeWires(string wireCodes)
        {
            Include = false;
            Wires = wireCodes;
        }

        public bool Include { get; set; }
        public string Wires { get; set; }
        public List<string> Symbols { get; set; }
        public object Tag { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The whole start runs under m_SyncLock, so searches that finish early wait until all
        /// first tasks are queued. Completion can still be raised inside this call when no search
        /// starts.
        /// </summary>
        public void StartSearchAsync(object userToken)
        {
            lock (m_SyncLock)
            {
                // Only running tasks count as busy, so a batch that has already ended leaves the
                // object free to start again.
                if (m_TasksInProgress.Count != 0) throw new BusyException("MultiSymbol search in progress.");
                if (Symbols == null || Symbols.Count == 0) throw new QueryErrorException("No symbol is provided.");

                string error;
                // Every symbol must begin with "/". The first one that does not, such as "IBM", is
                // named in the error, and no task is created.
                if (!ValidSymbol(out error)) throw new QueryErrorException(error);

                // Replaces the queue with fresh contexts, so settings changed after this call do
                // not affect this batch.
                m_Tasks = CreateSearchContexts(userToken);

                ProcessTasks();
            }
        }

        public void StartSearchAsync(object userToken, uint timedOutms)
        {
            lock (m_SyncLock)
            {
                // Monitor locks are re-entrant, so the nested lock in the inner overload does not
                // block this thread.
                StartSearchAsync(userToken);

                // The token is passed as timer state so OnTimedOut can report it. A batch that
                // already ended in StartSearchAsync needs no timer.
                if (m_TasksInProgress.Count != 0)
                {
                    // The timer is one-shot: with the period set to Infinite, OnTimedOut runs at
                    // most once, timedOutms milliseconds after the start.
                    m_Timer = new Timer(OnTimedOut, userToken, timedOutms, Timeout.Infinite);
                }
            }
        }

        public void StartSearchAsync(object userToken, EventHandler<MultiSymbolSearchCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                // The callback is set first, so a batch that ends in the start still reaches it.
                EventHandler<MultiSymbolSearchCompletedEventArgs> previousCallBack = m_CompletedCallBack;
                m_CompletedCallBack = callback;
                try
                {
                    StartSearchAsync(userToken);
                }
                catch
                {
                    // Restoring the previous callback keeps a rejected start, such as one that
                    // throws BusyException, from replacing the callback of a batch that is already
                    // running.
                    m_CompletedCallBack = previousCallBack;
                    throw;
                }
            }
        }

        public void StartSearchAsync(object userToken, uint timedOutms, EventHandler<MultiSymbolSearchCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                // The callback is set first, so a batch that ends in the start still reaches it.
                EventHandler<MultiSymbolSearchCompletedEventArgs> previousCallBack = m_CompletedCallBack;
                m_CompletedCallBack = callback;
                try
                {
                    StartSearchAsync(userToken, timedOutms);
                }
                catch
                {
                    m_CompletedCallBack = previousCallBack;
                    throw;
                }
            }
        }

        /// <summary>
        /// Ends the batch early with whatever headlines have arrived, moving queued and running
        /// tasks to completed and reporting a TimeoutException. Running searches are not stopped.
        /// When they finish, OnSearchCompleted no longer finds their task in progress and only
        /// disposes the search.
        /// </summary>
        private void OnTimedOut(object userToken)
        {
            lock (m_SyncLock)
            {
                // A null timer means OnSearchCompleted already ended the batch and disposed the
                // timer, so there is nothing to report.
                if (m_Timer == null)
                {
                    return;
                }
                m_Timer.Dispose();
                m_Timer = null;

                //
                // cancel everything in progress and queued
                //
                m_TasksCompleted.AddRange(m_Tasks);
                m_Tasks.Clear();

                m_TasksCompleted.AddRange(m_TasksInProgress);
                m_TasksInProgress.Clear();

                if (m_TasksCompleted.Count == 0)
                {
                    return;
                }

                // The keys are the upper-cased symbols that CreateSearchContexts made distinct, so
                // Add never meets a duplicate key.
                Dictionary<string, List<IHeadline>> headlines = new Dictionary<string, List<IHeadline>>();
                string name = m_TasksCompleted[0].Name;
                foreach (TaskContext old in m_TasksCompleted)
                {
                    headlines.Add(old.Symbol, old.Headlines);
                }
                m_TasksCompleted.Clear();

                MultiSymbolSearchCompletedEventArgs eargs = new MultiSymbolSearchCompletedEventArgs(headlines, new TimeoutException("Timed out."), false, userToken, name);
                OnCompleted(eargs);
            }
        }

        /// <summary>
        /// Checks only the leading "/". A null entry in Symbols throws NullReferenceException here
        /// rather than returning false.
        /// </summary>
        private bool ValidSymbol(out string error)
        {
            error = "";
            foreach (string symbol in Symbols)
            {
                if (!symbol.StartsWith("/"))
                {
                    error = string.Format("'{0}' is not a symbol.", symbol);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Starts at most five searches in parallel, or fewer when there are fewer tasks. For
        /// example, 12 symbols give 5 searches, each taking the next queued task as it finishes,
        /// while 3 symbols give 3 searches.
        /// </summary>
        private void ProcessTasks()
        {
            int max_search = 5;
            int task_count = m_Tasks.Count;
            if (task_count < max_search) max_search = task_count;

            for (int ix = 0; ix < max_search; ix++)
            {
                IHistoricalSearch search = m_Session.CreateHistoricalSearch();

                // When the session returns no search object, the loop stops. On the first attempt
                // nothing is running, so the batch fails at once with OutOfCommChannelException
                // and the queue is dropped. Later on, the searches already opened work through the
                // whole queue.
                if (search == null)
                {
                    if (ix == 0)
                    {
                        MultiSymbolSearchCompletedEventArgs eargs = new MultiSymbolSearchCompletedEventArgs(new Dictionary<string, List<IHeadline>>(),
                            new OutOfCommChannelException("No search object for MultiSymbol search."), false, m_Tasks[0].UserToken, m_Tasks[0].Name);
                        OnCompleted(eargs);

                        m_Tasks.Clear();
                    }

                    return;
                }

                search.Completed += OnSearchCompleted;

                TakeNextTask(search);
            }

            // Every start threw, so no search will end the batch; it ends here.
            if (m_TasksInProgress.Count == 0)
            {
                Dictionary<string, List<IHeadline>> headlines = new Dictionary<string, List<IHeadline>>();
                foreach (TaskContext old in m_TasksCompleted)
                {
                    headlines.Add(old.Symbol, old.Headlines);
                }
                // m_TasksCompleted cannot be empty here: Symbols was non-empty, and with nothing
                // in progress every task whose start threw was moved to completed.
                OnCompleted(new MultiSymbolSearchCompletedEventArgs(headlines, null, false, m_TasksCompleted[0].UserToken, m_TasksCompleted[0].Name));
                m_TasksCompleted.Clear();
            }
        }

        /// <summary>
        /// Gives the search the next queued task, or unsubscribes and disposes the search when the
        /// queue is empty. The task object is passed as the search's user token, which is how
        /// OnSearchCompleted finds it again.
        /// </summary>
        private void TakeNextTask(IHistoricalSearch search)
        {
            lock (m_SyncLock)
            {
                if (m_Tasks.Count > 0)
                {
                    TaskContext task = m_Tasks[0];
                    m_Tasks.RemoveAt(0);
                    m_TasksInProgress.Add(task);

                    search.HeadlineLimit = task.HeadlineLimit;
                    // Since is local midnight DaysBack days ago. With DaysBack 2 at 15:30 on a
                    // Friday, it is 00:00 on the Wednesday; 0 means since the start of today.
                    DateTime datetime = DateTime.Now.AddDays(-(long)task.DaysBack);
                    search.Since = new DateTime(datetime.Year, datetime.Month, datetime.Day);
                    search.MetaData = task.MetaDataType;
                    if (task.Include)
                    {
                        search.IncludeWireCodes(task.Wires);
                    }
                    else
                    {
                        search.ExcludeWireCodes(task.Wires);
                    }
                    search.FilterString = task.Symbol;

                    // A task whose start throws counts as completed with no headlines, and the
                    // same search tries the next task. The recursion stops when the queue runs
                    // out, at which point the search is disposed.
                    try
                    {
                        search.StartAsync(task);
                    }
                    catch (Exception) // skip this search task
                    {
                        m_TasksInProgress.Remove(task);
                        m_TasksCompleted.Add(task);
                        TakeNextTask(search);
                    }
                }
                else
                {
                    search.Completed -= OnSearchCompleted;
                    search.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs when the search for one symbol ends. The task moves to completed and keeps its
        /// headlines only when no error was reported. A failed search leaves its symbol with an
        /// empty list, while the batch error stays null. The same search then takes the next queued
        /// task.
        /// </summary>
        private void OnSearchCompleted(object sender, HistoricalSearchCompletedEventArgs e)
        {
            lock (m_SyncLock)
            {
                IHistoricalSearch search = (IHistoricalSearch)sender;
                TaskContext task = (TaskContext)e.UserToken;
                // A task missing from the in-progress list belongs to a batch that already ended,
                // for example by timeout, so the result is dropped.
                if (!m_TasksInProgress.Contains(task))
                {
                    search.Completed -= OnSearchCompleted;
                    search.Dispose();
                    return;
                }

                m_TasksInProgress.Remove(task);
                m_TasksCompleted.Add(task);

                // A cancelled search is disposed, not reused. Queued tasks are left to the
                // remaining searches; with none left running they complete with no headlines and
                // the batch ends below.
                if (e.Cancelled)
                {
                    search.Completed -= OnSearchCompleted;
                    search.Dispose();
                    if (m_TasksInProgress.Count != 0) return;
                    m_TasksCompleted.AddRange(m_Tasks);
                    m_Tasks.Clear();
                }

                if (e.Error == null)
                {
                    task.Headlines.AddRange(e.Headlines);
                }

                // When the queue is empty, this unsubscribes and disposes the search, so each
                // search is released once its work runs out.
                TakeNextTask(search);

                // The last running search to finish closes the batch. Stopping the timer here
                // keeps OnTimedOut from reporting the batch a second time.
                if (m_TasksInProgress.Count == 0)
                {
                    if (m_Timer != null)
                    {
                        m_Timer.Dispose();
                        m_Timer = null;
                    }

                    Dictionary<string, List<IHeadline>> headlines = new Dictionary<string, List<IHeadline>>();
                    // Every task in a batch carries the same user token and name, so the first
                    // task stands for all of them.
                    object userToken = m_TasksCompleted[0].UserToken;
                    string name = m_TasksCompleted[0].Name;
                    foreach (TaskContext old in m_TasksCompleted)
                    {
                        headlines.Add(old.Symbol, old.Headlines);
                    }
                    m_TasksCompleted.Clear();

                    MultiSymbolSearchCompletedEventArgs eargs = new MultiSymbolSearchCompletedEventArgs(headlines, null, false, userToken, name);
                    OnCompleted(eargs);
                }
            }
        }

        public event EventHandler<MultiSymbolSearchCompletedEventArgs> Completed;

        /// <summary>
        /// Always called with m_SyncLock held. It copies the event and the callback and clears the
        /// callback, so a callback given to StartSearchAsync fires for one batch only. Both run
        /// later on a pool thread, event first, and any exception they throw is logged rather than
        /// passed on.
        /// </summary>
        private void OnCompleted(MultiSymbolSearchCompletedEventArgs eArgs)
        {
            EventHandler<MultiSymbolSearchCompletedEventArgs> copy = Completed;
            EventHandler<MultiSymbolSearchCompletedEventArgs> callbackCopy = m_CompletedCallBack;
            m_CompletedCallBack = null;

            MyThreadPool.Execute(state =>
            {
                if (copy != null)
                {
                    try
                    {
                        copy(this, eArgs);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                if (callbackCopy != null)
                {
                    try
                    {
                        callbackCopy(this, eArgs);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            }
            );
        }

        #region IDisposable Members

        ~MultiSymbolSearchImp()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the object disposed; no timer or search is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                m_Disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Holds one symbol's copy of the search settings taken at start, plus the list that
        /// collects that symbol's headlines.
        /// </summary>
        private class TaskContext
        {
            public uint HeadlineLimit { get; set; }
            public uint DaysBack { get; set; }
            public MetaDataType MetaDataType { get; set; }
            public bool Include { get; set; }
            public string Wires { get; set; }

            public string Symbol { get; set; }
            public List<IHeadline> Headlines { get; set; }
            public object UserToken { get; set; }
            public string Name { get; set; }
        }
        /// <summary>
        /// Removes duplicate symbols by upper-casing them and keeps them in first-seen order. For
        /// example, "/ibm", "/IBM" and "/msft" give two tasks, "/IBM" and "/MSFT".
        /// </summary>
        private List<TaskContext> CreateSearchContexts(object userToken)
        {
            List<TaskContext> tasks = new List<TaskContext>();

            //
            // Hash duplicate symbols - Mantis# 0014217 
            //
            List<string> HashedSymobls = new List<string>();
            foreach (string symbol in Symbols)
            {
                string s = symbol.ToUpper();
                if (!HashedSymobls.Contains(s))
                {
                    HashedSymobls.Add(s);
                }
            }

            foreach (string symbol in HashedSymobls)
            {
                TaskContext task = new TaskContext();

                task.HeadlineLimit = HeadlineLimit;
                task.DaysBack = DaysBack;
                task.MetaDataType = MetaDataType;
                task.Include = Include;
                task.Wires = Wires;
                task.Symbol = symbol;
                task.Headlines = new List<IHeadline>();
                task.UserToken = userToken;
                task.Name = Name;

                tasks.Add(task);
            }

            return tasks;
        }
        private bool m_Disposed = false;
        object m_SyncLock = new object();
        /// <summary>
        /// Tasks not yet given to a search; set by each start and null before the first one.
        /// </summary>
        List<TaskContext> m_Tasks;
        /// <summary>
        /// Tasks handed to a running search; while this list is non-empty, a new start throws
        /// BusyException.
        /// </summary>
        List<TaskContext> m_TasksInProgress = new List<TaskContext>();
        /// <summary>
        /// Tasks finished in the current batch, cleared each time a completion is raised.
        /// </summary>
        List<TaskContext> m_TasksCompleted = new List<TaskContext>();
        IEventLogger m_Logger;
        IxlaNexSession m_Session;
        /// <summary>
        /// Timeout timer for the current batch, null when none is pending.
        /// </summary>
        Timer m_Timer;
        /// <summary>
        /// One-shot callback for the current batch, cleared by OnCompleted.
        /// </summary>
        private EventHandler<MultiSymbolSearchCompletedEventArgs> m_CompletedCallBack;
    }
}
