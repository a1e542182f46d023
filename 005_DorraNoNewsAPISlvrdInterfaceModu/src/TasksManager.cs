/*
 * Runs queued HTTP tasks one at a time in first-in, first-out order. Enqueue adds a tracker on a
 * pool thread and calls TryProcessAnotherTask, which starts the head task only if it has not
 * begun. DoTask issues an async GET, or a form POST when the task has post data. OnTaskCompleted
 * reads the body or classifies the failure, and CompletedTask removes the head, schedules the
 * task's End on the pool and triggers the next task. All queue access locks m_Tasks, and a
 * connection failure empties the queue, ending every task with ConnectionError.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;                      
using DorraNo.IxlaNex.NewsAPI.Extension;

#endregion

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class TasksManager
    {
        private EventLogger             m_Logger;

        /// <summary>
        /// The head entry is the running task. It stays in the list while its request is in flight
        /// and is removed only in CompletedTask, so the Began check keeps it from starting twice.
        /// </summary>
        private List<TaskTracker>       m_Tasks = new List<TaskTracker>();

        internal TasksManager(EventLogger logger)
        {
            m_Logger = logger;
            m_Logger.LogVerbose("Object is made.");
        }

        #region Business Processing

        internal void Enqueue(ITask task)
        {
            // Adding happens on a pool thread, so the caller returns at once. The order of
            // concurrent enqueues depends on pool scheduling.
            var callback = new WaitCallback(
                state =>
                {
                    lock (m_Tasks)
                    {
                        m_Logger.LogVerbose("Enque task :" + task.Name);
                        m_Logger.LogInfo(string.Format("There are {0} task(s) ahead of {1}.", m_Tasks.Count, task.Name));
                        m_Tasks.Add(new TaskTracker(task));
                    }

                    // Called after the lock is released; the start attempt is queued as its own
                    // pool work item.
                    TryProcessAnotherTask();
                }
            );
            
            AppThreadPool.Execute(callback, null);
        }

        private TaskTracker Dequeue()
        {
            TaskTracker result;

            // The lock on m_Tasks is a reentrant Monitor, so calls from CompletedTask and
            // TryProcessAnotherTask, which already hold it, do not block.
            lock (m_Tasks)
            {
                result = null;

                if (0 < m_Tasks.Count)
                {
                    result = m_Tasks[0];
                    m_Tasks.RemoveAt(0);

                    m_Logger.LogVerbose("Dequeue task: " + result.Task.Name);
                }
            }

            return result;
        }

        private TaskTracker Peek()
        {
            lock (m_Tasks)
            {
                m_Logger.LogVerbose("Peek queue.");
                // Returns null on an empty queue. Callers check Count first.
                return (0 < m_Tasks.Count) ? m_Tasks[0] : null;
            }
        }

        private void Clear()
        {
            lock (m_Tasks)
            {
                m_Logger.LogVerbose("Clear tasks queue.");
                m_Tasks.Clear();
            }
        }

        internal void Cancel(ITask task)
        {
            lock (m_Tasks)
            { 
                m_Logger.LogVerbose("Cancel task :" + task.Name);

                if (0.Equals(m_Tasks.Count))
                {
                    m_Logger.LogInfo("Task not found :" + task.Name);
                    return;
                }

                // Removes only the queue entry: the task's Cancel is not called and an in-flight
                // request is not stopped. If the task is not queued, FindTracker returns null and
                // Remove finds nothing. A cancelled head's later response no longer matches the
                // head and is ignored in CompletedTask.
                m_Tasks.Remove(FindTracker(task));
            }
        }

        private TaskTracker FindTracker(ITask task)
        {
            foreach (TaskTracker tracker in m_Tasks)
            {
                if (tracker.Task.Equals(task))
                {
                    return tracker;
                }
            }

            return null;
        }

        /// <summary>
        /// The work runs on a new foreground thread, so the caller is not blocked by the lock or by
        /// the tasks' Cancel methods.
        /// </summary>
        internal void CancelAll()
        {
            new Thread(
                delegate(object state)
                {
                    lock (m_Tasks)
                    {
                        m_Logger.LogVerbose("Cancel all tasks.");

                        if (0.Equals(m_Tasks.Count))
                            return;

                        // Takes a snapshot so the list can be cleared before any Cancel runs. Code
                        // reached from Cancel then sees an empty queue.
                        TaskTracker[] tasks = new List<TaskTracker>(m_Tasks.ToArray()).ToArray();

                        m_Tasks.Clear(); //don't put this in iterator check below...

                        foreach (TaskTracker tasktracker in tasks)
                        {
                            // Every queued task is cancelled, including a head whose request is
                            // still in flight. That response later reaches CompletedTask, finds
                            // the queue empty and is ignored.
                            tasktracker.Task.Cancel();
                        }
                    }
                }   /* end of thread delegate */
            )
            {
                IsBackground = false    //avoid thread termination by enclosing process before completiong cancel
            }.Start(null); //in another thread
        }

        #region Exception Handling
        internal event EventHandler<ConnectErrorEventArgs> ConnectionError;

        /// <summary>
        /// Runs while TryProcessAnotherTask holds the lock. Begin is called before the request is
        /// created so the task reports Began and is not started again by later triggers.
        /// </summary>
        private void DoTask(TaskTracker tasktracker)
        {
            ITask task = tasktracker.Task;

            m_Logger.LogVerbose("Starting task:" + task.Name);
            m_Logger.LogVerbose("Task Description:" + task.Description);

            task.Begin();

            HttpWebRequest taskrequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(task.URL));
            // Callbacks receive only the tracker, so the request travels with it through Tag.
            tasktracker.Tag = taskrequest;

            // With null or empty post data the request keeps its default method, so this is a GET.
            if(string.IsNullOrEmpty(task.PostData))
            {
                taskrequest.BeginGetResponse(new AsyncCallback(OnTaskCompleted), tasktracker);
            }
            else
            {
                StartPostData(tasktracker);
            }

            m_Logger.LogVerbose("Task: " + task.Name);
        }

        /// <summary>
        /// Sets POST and a form-encoded body before asking for the request stream. The catch covers
        /// the setup and the BeginGetRequestStream call. Failures it catches are reported as
        /// connection errors, which empty the whole queue.
        /// </summary>
        private void StartPostData(TaskTracker tasktracker)
        {
            try
            {
                m_Logger.LogVerbose("Start posting data.");

                HttpWebRequest taskrequest = (HttpWebRequest)tasktracker.Tag;

                taskrequest.Method = "POST";
                taskrequest.ContentType = "application/x-www-form-urlencoded";

                taskrequest.BeginGetRequestStream(
                    new AsyncCallback(
                        delegate(IAsyncResult asyncResult)
                        {
                            // Writes the body and closes the writer and stream to finish it. It
                            // then waits for the response through the same OnTaskCompleted path a
                            // GET uses.
                            Stream postStream = taskrequest.EndGetRequestStream(asyncResult);

                            StreamWriter sw = new StreamWriter(postStream);
                            sw.Write(tasktracker.Task.PostData);
                            sw.Flush();
                            sw.Close();

                            postStream.Close();

                            taskrequest.BeginGetResponse(new AsyncCallback(OnTaskCompleted), tasktracker);
                        }
                    ), // just inline this enclosed calback
                    null
                );
            }
            catch (Exception e)
            {
                string err;

                // Prefers the inner exception's message when there is one.
                if (e.InnerException != null)
                {
                    err = e.InnerException.Message;
                }
                else
                {
                    err = e.Message;
                }

                m_Logger.LogError("Post data failed: " + err);

                CompletedTask(tasktracker, true, true, err);
            }
        }

        /// <summary>
        /// Runs on the I/O callback thread when the response, or its failure, arrives. Every path
        /// ends in exactly one CompletedTask call.
        /// </summary>
        private void OnTaskCompleted(IAsyncResult res)
        {
            TaskTracker tasktracker = (TaskTracker)res.AsyncState;
            ITask task = tasktracker.Task;
            HttpWebRequest taskrequest = (HttpWebRequest)tasktracker.Tag;

            m_Logger.LogInfo("Completed task: " + task.Name);

            bool isError = false;
            string result = string.Empty;
            bool isConnectionError = false;
            HttpWebResponse taskresponse = null;

            try
            {
                taskresponse = (HttpWebResponse)taskrequest.EndGetResponse(res);
                isError = false;

                using (StreamReader srrespr = new StreamReader(taskresponse.GetResponseStream()))
                {
                    result = srrespr.ReadToEnd();
                }

                // Logs the first three characters as the status; for example, a body of "200|..."
                // logs 200. A body of three characters or fewer is logged whole.
                if(result.Length > 3)
                    m_Logger.LogVerbose("Completed with status code " + result.Substring(0, 3));
                else
                    m_Logger.LogVerbose("Completed with  " + result);
            }
            catch (WebException ex)
            {
                // Closes any error response so its connection is released.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }

                // Only ConnectFailure and SendFailure count as connection errors. Other statuses,
                // such as ProtocolError for an HTTP error reply, become task errors with text like
                // "name failed to complete error: ProtocolError".
                if (WebExceptionStatus.ConnectFailure == ex.Status)
                {
                    isConnectionError = true;
                }
                else if (WebExceptionStatus.SendFailure == ex.Status)
                {
                    isConnectionError = true;
                }

                string msg = string.Format("{0} failed to complete error: {1}", task.Name, ex.Status);

                m_Logger.LogError(msg);

                isError = true;
                result = msg;
            }
            catch (Exception ex)
            {
                m_Logger.LogError("Completed with error");

                isError = true;
                // Any non-web exception is treated as a lost connection, so it also empties the
                // queue.
                isConnectionError = true;   //Lost connection to IxlaNex, so reset it...

                if (ex.InnerException != null)
                {
                    result = ex.InnerException.Message;
                }
                else
                {
                    result = ex.Message;
                }
            }
            finally
            {
                if (taskresponse != null)
                { 
                    taskresponse.Close();
                }
            }

            CompletedTask(tasktracker, isError, isConnectionError, result);
        }

        /// <summary>
        /// Acts only when the finished task is the current head, compared by reference. Anything
        /// else, such as a cancelled or already flushed task, is logged and dropped. End is
        /// scheduled on the pool, not called inline, so task code does not run under the lock.
        /// </summary>
        private void CompletedTask(TaskTracker tasktracker, bool isErr, bool isCxnErr, string result)
        {
            ITask task = tasktracker.Task;

            lock (m_Tasks)
            {
                m_Logger.LogVerbose(task.Name + " is completed.");

                if (0.Equals(m_Tasks.Count))
                {
                    m_Logger.LogVerbose(task.Name + " is not found - ignored.");
                    return;
                }

                // Peek cannot return null here because Count was checked just above under the same
                // lock.
                if (object.ReferenceEquals(Peek().Task, task))
                {
                    Dequeue();

                    if (!isErr)
                    {
                        m_Logger.LogVerbose(task.Name + " is completed successfully.");

                        TaskCompletedEventArgs taskcompleted = new TaskCompletedEventArgs(task, CompletionType.Success, result);

                        AppThreadPool.Execute(this.OnTaskProcessCompleted, taskcompleted);
                    }
                    else
                    {
                        
                        m_Logger.LogVerbose(task.Name + " is failed.");

                        if (isCxnErr)
                        {
                            m_Logger.LogVerbose("Connection error.");

                            // The failed task is ended first. Then every remaining queued task is
                            // ended with ConnectionError and the same message. Each End runs as
                            // its own pool item, so they may finish in any order.
                            TaskCompletedEventArgs taskcompleted = new TaskCompletedEventArgs(task, CompletionType.ConnectionError, result);
                            AppThreadPool.Execute(this.OnTaskProcessCompleted, taskcompleted);

                            m_Logger.LogVerbose("About to cancel all the pending tasks.");

                            if (0 < m_Tasks.Count)
                            {
                                TaskTracker[] remainingTasks = new List<TaskTracker>(m_Tasks.ToArray()).ToArray();

                                m_Tasks.Clear(); //don't do it in iterator below

                                foreach (TaskTracker remainingTask in remainingTasks)
                                {
                                    taskcompleted = new TaskCompletedEventArgs(remainingTask.Task, CompletionType.ConnectionError, result);
                                    AppThreadPool.Execute(this.OnTaskProcessCompleted, taskcompleted);
                                }
                            }


                            if (ConnectionError != null)
                            {
                                m_Logger.LogVerbose("Fire Connection error event.");

                                // Handlers run synchronously while the queue lock is held, and
                                // always get a null token.
                                ConnectionError(this, new ConnectErrorEventArgs(result, null));
                            }
                        }
                        else
                        {
                            m_Logger.LogVerbose("Task error.");

                            TaskCompletedEventArgs taskcompleted = new TaskCompletedEventArgs(task, CompletionType.TaskError, result);

                            AppThreadPool.Execute(this.OnTaskProcessCompleted, taskcompleted);
                        }
                    }
                }
                else
                {
                    m_Logger.LogVerbose(task.Name + " is ignored.");
                }
            }

            // The next task is attempted whatever the outcome, outside the lock. After a flush the
            // queue is empty and nothing starts.
            TryProcessAnotherTask();
        }

        private void OnTaskProcessCompleted(object state)
        {
            TaskCompletedEventArgs e = (TaskCompletedEventArgs)state;

            e.Task.End(e.Type, e.Data);
        }

        #endregion

        /// <summary>
        /// Starts the head only if it has not begun, so extra triggers while a task runs do
        /// nothing. Example: enqueue A then B. A's trigger starts A, and B's trigger sees A began.
        /// When A completes it is removed, the trigger fires again, and B starts.
        /// </summary>
        private void TryProcessAnotherTask()
        {
            var callback = new WaitCallback(
                state =>
                {
                    lock (m_Tasks)
                    {
                        if (0 < m_Tasks.Count)
                        {
                            TaskTracker tracker = Peek();
                            if (!tracker.Task.Began)
                            {
                                DoTask(tracker);
                            }
                        }
                    }
                }
            );
            ;
            AppThreadPool.Execute(callback, null);
        }

        #endregion
    }
}
