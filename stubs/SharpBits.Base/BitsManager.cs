// Stand-in for an outside library: SharpBits.Base, the .NET wrapper of the Windows Background
// Intelligent Transfer Service (BITS). BITS is a Windows service that is not rebuilt here: jobs are
// kept and managed as the wrapper does, and a resumed job downloads its files itself over HTTP on a
// background thread (BitsJob.cs), reporting the end through OnJobTransferred or OnJobError.
using System;

namespace SharpBits.Base
{
    /// <summary>
    /// Keeps the transfer jobs of this process and raises the job notifications.
    /// </summary>
    public class BitsManager
    {
        private readonly BitsJobs _jobs = new BitsJobs();

        public event EventHandler<NotificationEventArgs> OnJobTransferred;

        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        // There is no COM interface to fail here, so this one is never raised.
        public event EventHandler<BitsInterfaceNotificationEventArgs> OnInterfaceError;

        /// <summary>
        /// All jobs this manager knows of, by job id.
        /// </summary>
        public BitsJobs Jobs
        {
            get { return _jobs; }
        }

        /// <summary>
        /// Returns the jobs of the given owner. Every job made here belongs to the current user, so
        /// both owners see the same jobs.
        /// </summary>
        public BitsJobs EnumJobs(JobOwner jobOwner)
        {
            return _jobs;
        }

        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            var job = new BitsJob(this, displayName, jobType);
            lock (_jobs)
            {
                _jobs.Add(job.JobId, job);
            }
            return job;
        }

        internal void Remove(BitsJob job)
        {
            lock (_jobs)
            {
                _jobs.Remove(job.JobId);
            }
        }

        internal void NotifyJobTransferred(BitsJob job)
        {
            var handler = OnJobTransferred;
            if (handler != null)
            {
                handler(this, new NotificationEventArgs(job));
            }
        }

        internal void NotifyJobError(BitsJob job)
        {
            var handler = OnJobError;
            if (handler != null)
            {
                handler(this, new ErrorNotificationEventArgs(job));
            }
        }
    }
}
