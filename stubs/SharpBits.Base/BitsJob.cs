// Stand-in for an outside library: SharpBits.Base (see BitsManager.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
    /// <summary>
    /// One transfer job: its files, state, priority and progress. Resume downloads the files one
    /// after the other on a background thread, over HTTP, from the remote name into the local name;
    /// the job then reaches Transferred and the manager reports it, or, on any failure, Error and
    /// the manager reports the error.
    /// </summary>
    public class BitsJob
    {
        private const int BufferSize = 8192;

        private readonly BitsManager _manager;
        private readonly List<KeyValuePair<string, string>> _files = new List<KeyValuePair<string, string>>();
        private readonly JobProgress _progress = new JobProgress();
        private volatile JobState _state;

        internal BitsJob(BitsManager manager, string displayName, JobType jobType)
        {
            _manager = manager;
            DisplayName = displayName;
            JobId = Guid.NewGuid();
            // A new job waits in Suspended until Resume is called.
            _state = JobState.Suspended;
        }

        public Guid JobId { get; private set; }

        public string DisplayName { get; private set; }

        public JobState State
        {
            get { return _state; }
        }

        public JobPriority Priority { get; set; }

        public JobProgress Progress
        {
            get { return _progress; }
        }

        /// <summary>
        /// The failure that put the job into Error, if any.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Adds a file to download from remoteName into localName.
        /// </summary>
        public void AddFile(string remoteName, string localName)
        {
            if (_state != JobState.Suspended)
            {
                throw new InvalidOperationException("Files can only be added to a suspended job.");
            }
            _files.Add(new KeyValuePair<string, string>(remoteName, localName));
        }

        /// <summary>
        /// Starts the transfer of a suspended job in the background; a job already under way is left
        /// as it is.
        /// </summary>
        public void Resume()
        {
            if (_state == JobState.Canceled)
            {
                throw new InvalidOperationException("The job is no longer active.");
            }
            if (_state != JobState.Suspended)
            {
                return;
            }
            _state = JobState.Transferring;
            new Thread(Transfer) { IsBackground = true, Name = "BITS " + DisplayName }.Start();
        }

        /// <summary>
        /// Ends a transferred job so that its files are handed over. Only a transferred job can be
        /// completed.
        /// </summary>
        public void Complete()
        {
            if (_state != JobState.Transferred)
            {
                throw new InvalidOperationException("Only a transferred job can be completed.");
            }
            _manager.Remove(this);
        }

        /// <summary>
        /// Ends the job without handing over its files: a file not fully transferred is deleted, and
        /// the job leaves the manager.
        /// </summary>
        public void Cancel()
        {
            JobState previous = _state;
            _state = JobState.Canceled;
            if (previous != JobState.Transferred)
            {
                foreach (var file in _files)
                {
                    try
                    {
                        File.Delete(file.Value);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            _manager.Remove(this);
        }

        private void Transfer()
        {
            try
            {
                foreach (var file in _files)
                {
                    Download(file.Key, file.Value);
                    if (_state == JobState.Canceled)
                    {
                        return;
                    }
                }
                _state = JobState.Transferred;
                _manager.NotifyJobTransferred(this);
            }
            catch (Exception ex)
            {
                if (_state == JobState.Canceled)
                {
                    return;
                }
                Error = ex;
                _state = JobState.Error;
                _manager.NotifyJobError(this);
            }
        }

        private void Download(string remoteName, string localName)
        {
            var request = (HttpWebRequest)WebRequest.Create(remoteName);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (var output = new FileStream(localName, FileMode.Create, FileAccess.Write))
            {
                if (response.ContentLength > 0)
                {
                    _progress.BytesTotal += (ulong)response.ContentLength;
                }
                var buffer = new byte[BufferSize];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (_state == JobState.Canceled)
                    {
                        return;
                    }
                    output.Write(buffer, 0, read);
                    _progress.BytesTransferred += (ulong)read;
                }
            }
        }
    }

    /// <summary>
    /// Byte counts of a job: the sizes the server announced and the bytes written so far.
    /// </summary>
    public class JobProgress
    {
        public ulong BytesTotal { get; internal set; }

        public ulong BytesTransferred { get; internal set; }
    }

    /// <summary>
    /// The jobs of a manager by job id; callers lock it while they walk it.
    /// </summary>
    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(BitsJob job)
        {
            Job = job;
        }

        public BitsJob Job { get; private set; }
    }

    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        public ErrorNotificationEventArgs(BitsJob job)
            : base(job)
        {
        }
    }

    public class BitsInterfaceNotificationEventArgs : NotificationEventArgs
    {
        public BitsInterfaceNotificationEventArgs(BitsJob job)
            : base(job)
        {
        }
    }

    public enum JobState
    {
        Suspended,
        Transferring,
        Transferred,
        TransientError,
        Error,
        Canceled
    }

    public enum JobOwner
    {
        CurrentUser
    }

    public enum JobType
    {
        Download
    }

    public enum JobPriority
    {
        ForeGround
    }
}
