/*
 * Checks that trace masks saved by one LogService instance are read back by the next, and that an
 * enabled mask lets a trace line into the log file. ConfigureNLog points NLog at a fresh temporary
 * file. The test then installs a container and saves the masks, and builds a second LogService
 * that reads them back. It configures that service to the file and writes enabled, disabled and
 * plain lines. The finally block restores the previously saved masks and detaches NLog, so later
 * tests see the original settings.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Xunit;

namespace ActiveTraderPro.Tests.Core
{
    /// <summary>
    /// This joins the collection that serializes tests replacing ClassFactory.Container, so no
    /// other such test runs at the same time.
    /// </summary>
    [Collection("Kali class factory")]
    public class LogServiceTests
    {
        /// <summary>
        /// The NLog configuration the program ships: the Atp.log file target with its archive,
        /// information and above.
        /// </summary>
        internal static string ConfigureNLog()
        {
            // A new GUID folder per call keeps runs from reading each other's log files.
            string dir = Path.Combine(Path.GetTempPath(), "atp-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var config = new LoggingConfiguration();
            var file = new FileTarget
            {
                FileName = Path.Combine(dir, "Atp.log"),
                ArchiveFileName = Path.Combine(dir, "Atp.{#}.log"),
                ArchiveAboveSize = 1000000,
                Layout = "${level:uppercase=true} ${message}"
            };
            config.AddTarget("File", file);
            // The rule covers every logger at Info and above, writing to the single file target.
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, file));
            LogManager.Configuration = config;
            return Path.Combine(dir, "Atp.log");
        }

        [Fact]
        public void ATraceMaskSavedInTheRegistryLetsItsLinesIntoTheLogFile()
        {
            string logFile = ConfigureNLog();
            // as at start: the container is there before the log service is composed
            var container = new CompositionContainer(new TypeCatalog(typeof(SessionModel)), true);
            container.ComposeExportedValue<IConfiguration>(new SimpleConfiguration());
            ClassFactory.Container = container;
            var before = new LogService();
            // The masks held before the test are kept so the finally block can put them back. When
            // there were none, INFO is restored instead.
            TraceMasks? saved = before.Masks;
            try
            {
                // The masks are saved through the first instance, and a second instance is then
                // built to show they persist across construction.
                before.SaveTraceMasks(TraceMasks.INFO | TraceMasks.DATALOG);

                // the next start reads the masks back from the registry
                var log = new LogService();
                Assert.Equal(TraceMasks.INFO | TraceMasks.DATALOG, log.Masks);
                // the log folder as the logger dialog sets it
                log.Configure(logFile, log.Masks, log.ConflationRates);
                // The configured service is exported to the container only after Configure has
                // run.
                container.ComposeExportedValue<IConfigLog>(log);
                // DATALOG is among the saved masks, so this line is expected in the file.
                // ALERTDETAIL is not, so the next line is expected to be absent.
                log.Trace(new CustomLog(TraceMasks.DATALOG) { Message = "<ALERT>one</ALERT>" });
                log.Trace(new CustomLog(TraceMasks.ALERTDETAIL) { Message = "not enabled" });
                log.Info("plain info");
                // NLog may buffer writes, so flushing comes before reading the file.
                LogManager.Flush();

                Assert.Equal(logFile, log.Location);
                string text = File.ReadAllText(logFile);
                Assert.Contains("TRACE DATALOG : <ALERT>one</ALERT>", text);
                Assert.Contains("INFO plain info", text);
                Assert.DoesNotContain("not enabled", text);
            }
            finally
            {
                before.SaveTraceMasks(saved ?? TraceMasks.INFO);
                // Clearing the configuration detaches the temporary file target from NLog for
                // later tests.
                LogManager.Configuration = null;
            }
        }
    }
}
