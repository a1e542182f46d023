// Stand-in for an outside library: SharpBits.Base (see BitsManager.cs).
using System;
using System.Collections.Generic;

namespace SharpBits.Base
{
    /// <summary>
    /// One transfer job: its files, state, priority and progress.
    /// </summary>
    public class BitsJob
    {
        private readonly BitsManager _manager;
        private readonly List<KeyValuePair<string, string>> _files = new List<KeyValuePair<string, string>>();
        private readonly JobProgress _progress = new JobProgress();

        internal BitsJob(BitsManager manager, string displayName, JobType jobType)
        {
            _manager = manager;
            DisplayName = displayName;
            JobId = Guid.NewGuid();
            // A new job waits in Suspended until Resume is called.
            State = JobState.Suspended;
        }

        public Guid JobId { get; private set; }

        public string DisplayName { get; private set; }

        public JobState State { get; private set; }

        public JobPriority Priority { get; set; }

        public JobProgress Progress
        {
            get { return _progress; }
        }

        /// <summary>
        /// Adds a file to download from remoteName into localName.
        /// </summary>
        public void AddFile(string remoteName, string localName)
        {
            if (State != JobState.Suspended)
            {
                throw new InvalidOperationException("Files can only be added to a suspended job.");
            }
            _files.Add(new KeyValuePair<string, string>(remoteName, localName));
        }

        /// <summary>
        /// Starts the transfer. There is no transfer service here, so the job goes to Error and the
        /// manager reports it; no byte is moved.
        /// </summary>
        public void Resume()
        {
            if (State == JobState.Canceled)
            {
                throw new InvalidOperationException("The job is no longer active.");
            }
            State = JobState.Error;
            _manager.NotifyJobError(this);
        }

        /// <summary>
        /// Ends a transferred job so that its files are handed over. Only a transferred job can be
        /// completed.
        /// </summary>
        public void Complete()
        {
            if (State != JobState.Transferred)
            {
                throw new InvalidOperationException("Only a transferred job can be completed.");
            }
            _manager.Remove(this);
        }

        /// <summary>
        /// Ends the job without handing over its files and removes it from the manager.
        /// </summary>
        public void Cancel()
        {
            State = JobState.Canceled;
            _manager.Remove(this);
        }
    }

    /// <summary>
    /// Byte counts of a job; they stay 0 here, as no byte is moved.
    /// </summary>
    public class JobProgress
    {
        public ulong BytesTotal { get; private set; }

        public ulong BytesTransferred { get; private set; }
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
