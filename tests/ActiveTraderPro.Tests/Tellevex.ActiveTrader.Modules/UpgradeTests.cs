/*
 * Exercises the upgrade download helper against a local HTTP server. In one test a job downloads a
 * package to a temp path and reports progress; in the other the job targets a missing file and
 * must raise the error event. Both tests wait up to 20 seconds on reset events that are set from
 * the helper's events. The package is random bytes sent as Base64 text, so the written file is
 * compared as text.
 */
using System;
using System.IO;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using SharpBits.Base;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Upgrade
{
    /// <summary>
    /// The upgrade download through the BITS stand-in, from a server on 127.0.0.1.
    /// </summary>
    public class UpgradeTests
    {
        [Fact]
        public void TheDownloadWritesThePackageToTheLocalPathAndReportsProgress()
        {
            // A fixed seed keeps the 200,000-byte package the same on every run.
            var package = new byte[200000];
            new Random(7).NextBytes(package);
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = Convert.ToBase64String(package) }))
            {
                var helper = new BITSHelper(new RecordingLog());
                int progress = 0;
                var transferred = new ManualResetEvent(false);
                helper.JobProgressStatus += job => progress++;
                // The status handler completes the job before signalling; the test then expects
                // GetJob to find no job by that name.
                helper.JobStatus += e => { e.Job.Complete(); transferred.Set(); };
                // A fresh GUID in the file name keeps runs from colliding on the temp file, which
                // the test deletes at the end.
                string path = Path.Combine(Path.GetTempPath(), "atp-setup-" + Guid.NewGuid().ToString("N") + ".exe");

                helper.CreateJob("ActiveTraderPro", server.BaseUrl + "atp/content/setup.exe", path);

                Assert.True(transferred.WaitOne(20000));
                Assert.Equal(Convert.ToBase64String(package), File.ReadAllText(path));
                Assert.True(progress > 0);
                Assert.Null(helper.GetJob("ActiveTraderPro"));
                File.Delete(path);
            }
        }

        [Fact]
        public void AFailedDownloadReachesTheErrorPathInsteadOfWaitingForever()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Status = 404 }))
            {
                var helper = new BITSHelper(new RecordingLog());
                // Suspended is only the starting value; the error handler overwrites it with the
                // job's actual state.
                JobState reported = JobState.Suspended;
                var errored = new ManualResetEvent(false);
                helper.JobStatusError += e => { reported = e.Job.State; e.Job.Cancel(); errored.Set(); };
                string path = Path.Combine(Path.GetTempPath(), "atp-missing-" + Guid.NewGuid().ToString("N") + ".exe");

                // CreateJob itself throws on the 404, yet the error event must still fire, and no
                // file may be left behind.
                Assert.Throws<InvalidOperationException>(() => helper.CreateJob("ActiveTraderPro", server.BaseUrl + "missing.exe", path));

                Assert.True(errored.WaitOne(20000), "no error was reported");
                Assert.Equal(JobState.Error, reported);
                Assert.False(File.Exists(path));
            }
        }
    }
}
