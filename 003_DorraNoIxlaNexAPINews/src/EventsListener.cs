#region Using Directives
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

using DorraNo.IxlaNex.API.News;
#endregion

namespace DorraNo.IxlaNex.API.News
{

    public class EventsListener : IEventListener, IDisposable
    {
        #region Instance Fields

            private StreamWriter[] m_FileLoggers;
            private readonly string m_LogsPath;
            private object m_SyncLock = new object();
            private DateTime m_CurrentLoggingDT = DateTime.MinValue;
            private bool m_Disposed;

        #endregion

        #region Construction

            public EventsListener(string logFolder)
            {
                m_LogsPath = logFolder;
                // This runs before any InitAll, so the date is set first to clear the folder
                // named after today's weekday.
                m_CurrentLoggingDT = DateTime.Now;
                ClearAll();
            }

            public EventsListener()
            {
                // An empty path makes the day folder relative to the working directory. Nothing is
                // cleared here.
                m_LogsPath = "";
            }

            ~EventsListener()
            {
                Dispose(false);
            }

            #endregion

        #region IDisposable

            protected virtual void Dispose(bool disposing)
            {
                if (!m_Disposed)
            {
                    // Writers are closed only on explicit Dispose. A finalizer should not touch
                    // other managed objects that may already be finalized.
                    if (disposing)
                { 
                        // Close the log files
                        CloseAll();
                    }

                    // Note disposed completion
                m_Disposed = true;
            }
        }

            public void Dispose()
            {
                Dispose(true);
            GC.SuppressFinalize(this);
        }

            #endregion
            #region Private Methods

                private string FolderPath()
                {
                    // "dddd" uses the current culture, e.g. "Monday-logs" under English. Before
                    // InitAll runs, m_CurrentLoggingDT is DateTime.MinValue, which is a Monday.
                    string subFolder = m_CurrentLoggingDT.ToString("dddd") + "-logs";
                    return string.IsNullOrEmpty(m_LogsPath) ?
                            subFolder : m_LogsPath + "/" + subFolder;
                }

                private string FileFullName(string name)
                {
                    return FolderPath() + "/" + name + ".log";
                }

            #endregion

            #region Internal Methods

                /// <summary>Deletes the contents of the log files.</summary>
                /// <remarks>Useful for clearing the contents in case of size explosion of the log file.</remarks>

                internal void ClearAll()
                {
                    try
                    {
                        // Nothing to clear if empty folder or folder does not exist
                        string path = FolderPath();
                        if (!Directory.Exists(path))
                            return;

                        // Clear all the log files in the log directory
                        string[] filenames = Enum.GetNames(typeof(ModuleLogID));
                        foreach (var file in filenames)
                        {
                            try
                            {
                                // Writing empty text truncates the file, or creates it if it is
                                // missing.
                                File.WriteAllText(FileFullName(file), "");
                            }
                            catch (Exception)  // Just reset contents overwriting existing file if already exists
                            {
                                // Lets just ignore any exceptions at this points
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Lets just ignore any exceptions at this points
                    }
                }

                /// <summary>Initializes the a FileStream for each ModuleLogID</summary>

                internal bool InitAll()
                {
                    // Close any pre-existing file loggers
                CloseAll();

                    // Create a list
                    var fileLoggers = new List<StreamWriter>();

                    try
                    {
                        // Use this as the "new logs date created" value
                        m_CurrentLoggingDT = DateTime.Now;

                        // Create folder name for the day's log files
                        string path = FolderPath();

                        // Create a new logging folder to store all the log files
                        if (!Directory.Exists(path))
                        {
                            try
                            {
                                Directory.CreateDirectory(path);
                            }
                            catch (Exception)
                            {
                                // Some platforms may not have the rights create,
                                // we cannot log, so just discontinue logging
                                return false;
                            }
                        }

                        // Initialize new log files; one for each ModuleLogID value
                        string[] filenames = Enum.GetNames(typeof (ModuleLogID));
                        foreach (var e in filenames)
                        {
                            // Just overwrite the files
                            var appender = new FileStream(FileFullName(e), FileMode.Create,
                                                          FileAccess.Write, FileShare.ReadWrite);

                        // Create a StreamWriter to make tasks more simpler
                            var writer = new StreamWriter(appender);
                            // The invariant culture keeps the day and month abbreviations in
                            // English on every locale.
                            writer.WriteLine("API Version: " + APIInfo.Version
                                             + m_CurrentLoggingDT.ToString("   ***ddd MMM d, yyyy***", CultureInfo.InvariantCulture));
                            fileLoggers.Add(writer);
                    }
                    // The array is assigned only after every file opened. On failure m_FileLoggers
                    // stays null from CloseAll, so the next WriteLine retries InitAll.
                    m_FileLoggers = fileLoggers.ToArray();
                        return true; // init success
                }
                    catch (Exception)
                {
                    // We failed to initialize the files, so close out the files
                        fileLoggers.ForEach(fs => fs.Close());
                }

                    // Something when wrong, return false
                    return false;
                }

                /// <summary>Closes all the open log files, releasing file access.</summary>

                internal void CloseAll()
                {
                    if (m_FileLoggers != null)
                    {
                        foreach (var s in m_FileLoggers)
                        {
                            // Each writer has its own try, so one failing close does not leave the
                            // rest open.
                            try
                            {
                                s.Flush();
                                s.Close();
                            }
                            catch (Exception)
                            {
                                // Lets just ignore any exceptions at this points
                            }
                        }

                        // Null is the signal that makes WriteLine call InitAll before writing.
                        m_FileLoggers = null;
                    }
                }

        #endregion

        #region IEventListener Interface

            public virtual void WriteLine(LogInfo loginfo)
            {
                var logEntry = new StringBuilder(1024);
                LogEntry(loginfo, logEntry);

                // This indexes the writer array built by InitAll in Enum.GetNames order. It only
                // reaches the matching file when ModuleLogID values run 0, 1, 2… in that order.
                int id = (int) loginfo.ModuleID;

                // The lock covers both the daily re-initialisation and the write, so one thread
                // cannot write into writers that another thread is closing and replacing.
                lock (m_SyncLock)
                {
                    // Create a new log file per day
                    if (m_FileLoggers == null || m_CurrentLoggingDT.DayOfYear != DateTime.Now.DayOfYear)
                    {
                        // If unable to initialize new log files, we cannot log anymore
                        if (!InitAll())
                            return;
                    }

                    // Logging the log format
                    m_FileLoggers[id].WriteLine(logEntry.ToString());
                }
            }

            public static void LogEntry(LogInfo loginfo, StringBuilder log)
            {
                // Resetting the length lets a caller reuse one StringBuilder across entries.
                log.Length = 0;
                // Only the time of day is written. The date comes from the folder and the file
                // header.
                log.Append(loginfo.TimeStamp.ToString("HH:mm:ss.fff"));
                log.Append('\t');
                log.Append(loginfo.LogLvl);
                log.Append('\t');
                log.Append(loginfo.SessionID);
                log.Append('\t');
                log.Append(loginfo.Message);
        }

            public static string LogEntry(LogInfo loginfo)
            {
                var log = new StringBuilder();
                LogEntry(loginfo, log);
                return log.ToString();
            }

        #endregion
    }

}
