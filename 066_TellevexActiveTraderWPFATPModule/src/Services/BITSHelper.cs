/*
 * Wraps a SharpBits BitsManager to run Windows BITS download jobs and raises its notifications
 * again through the helper's own events. CreateJob reuses a job of the same name that is still
 * transferring, or creates, fills and resumes a new one, then raises its priority and blocks in
 * BytesTransferred until the job is transferred, reporting progress through JobProgressStatus. The
 * manager's interface error, job error and transferred notifications go to
 * JobStatusInterfaceError, JobStatusError and JobStatus, which fire only when a handler is
 * attached.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.Abstractions;
using SharpBits.Base;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BITSHelper
    {
        public delegate void StateHandler_Status(NotificationEventArgs jobeventarg);

        public delegate void StateHandler_JobError(ErrorNotificationEventArgs jobeventarg);

        public delegate void StateHandler_InterfaceError(BitsInterfaceNotificationEventArgs jobeventarg);

        public delegate void ProgressHandler(BitsJob job);

        private BitsManager _manager;
        private ILog _logger;

        public event StateHandler_Status JobStatus;
        public event StateHandler_JobError JobStatusError;
        public event StateHandler_InterfaceError JobStatusInterfaceError;
        public event ProgressHandler JobProgressStatus;

        [ImportingConstructor]
        public BITSHelper(ILog logger)
        {
            _logger = logger;
            _manager = new BitsManager();
            // Handlers are attached once, in the constructor; because the part is shared, every
            // importer from the same container gets this one manager and these events.
            _manager.OnInterfaceError += OnManagerInterfaceError;
            _manager.OnJobError += OnManagerJobError;
            _manager.OnJobTransferred += OnManagerJobTransferred;
        }

        private void OnManagerInterfaceError(object sender, BitsInterfaceNotificationEventArgs e)
        {
            if (JobStatusInterfaceError != null)
            {
                JobStatusInterfaceError(e);
            }
        }

        private void OnManagerJobError(object sender, ErrorNotificationEventArgs e)
        {
            if (JobStatusError != null)
            {
                JobStatusError(e);
            }
        }

        private void OnManagerJobTransferred(object sender, NotificationEventArgs e)
        {
            if (JobStatus != null)
            {
                JobStatus(e);
            }
        }

        /// <summary>
        /// This loop polls with no delay until the job reaches Transferred, and it raises
        /// JobProgressStatus only when the byte count changes. A job that stops early, on an
        /// error or cancellation, ends it with an exception for the caller's error path.
        /// </summary>
        private void BytesTransferred(BitsJob job)
        {
            // Starts at zero, so the first event fires once any bytes arrive; for example,
            // readings of 0, 4096, 4096 and 8192 raise two events.
            decimal bytesTransferredPrev = 0;
            while (job.State != JobState.Transferred)
            {
                if (job.State == JobState.Error || job.State == JobState.Canceled)
                {
                    throw new InvalidOperationException("The transfer job " + job.DisplayName + " ended in state " + job.State);
                }
                var progress = job.Progress;
                if (bytesTransferredPrev != progress.BytesTransferred)
                {
                    bytesTransferredPrev = progress.BytesTransferred;
                    if (JobProgressStatus != null)
                    {
                        JobProgressStatus(job);
                    }
                }
            }
        }

        public void CreateJob(string jobname, string sourcefilename, string destinationfilename)
        {
            if (_manager != null)
            {
                BitsJob existjob = null;
                // Only the current user's jobs are searched for one to reuse.
                var jobs = _manager.EnumJobs(JobOwner.CurrentUser);
                if (jobs != null && jobs.Count > 0)
                {
                    lock (jobs)
                    {
                        foreach (var job in jobs.Values)
                        {
                            // A job in any state other than Transferring, even a finished or
                            // suspended one with the same name, is not reused, and a new job is
                            // created beside it.
                            if (job.DisplayName == jobname && job.State == JobState.Transferring)
                            {
                                existjob = job;
                                break;
                            }
                        }
                    }
                }
                if (existjob == null)
                {
                    var job = _manager.CreateJob(jobname, JobType.Download);
                    job.AddFile(sourcefilename, destinationfilename);
                    job.Resume();
                    existjob = job;
                }
                // Priority is raised for both a reused and a new job before the wait begins; the
                // calling thread is held until the job reaches Transferred or an exception is
                // thrown.
                existjob.Priority = JobPriority.ForeGround;
                BytesTransferred(existjob);
            }
        }

        public BitsJob GetJob(string jobname)
        {
            if (_manager != null)
            {
                // Returns the first job whose name matches, whatever its state, or null when none
                // matches.
                foreach (var job in _manager.Jobs.Values)
                {
                    if (job != null && job.DisplayName == jobname)
                    {
                        return job;
                    }
                }
            }
            return null;
        }
    }
}
