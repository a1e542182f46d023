/*
 * Checks how the preferences cache turns stored records into preference objects. Each test builds
 * the stored XML with Serialize, passes records to ReadAllPreferences and reads the results back
 * through GetPreferences. ErrorCountingLogger shows how many read failures the cache reported. One
 * test covers a well-formed system record; the other mixes an unparsable record, an unknown name
 * and a valid chart record, and checks that the one failure does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Preferences.Model;
using Preferences.Services;
using Solvenor.Commons.Enums;
using Solvenor.Infrastructure.BusinessObject;
using Solvenor.Infrastructure.Logger;
using Solvenor.Infrastructure.Preferences;
using Xunit;

namespace ActiveTraderPro.Tests.Solvenor
{
    public class PreferencesCacheTests
    {
        /// <summary>
        /// Counts calls to both Error overloads so tests can assert how many read failures were
        /// reported; every other logging call is discarded.
        /// </summary>
        private class ErrorCountingLogger : ILogger
        {
            public int Errors;
            public int SetTraceMask(TraceMask level) { return 0; }
            public int GetTraceMask() { return 0; }
            public void Debug(MethodBase info, string message) { }
            public void Info(MethodBase info, string message) { }
            public void Warn(MethodBase info, string message) { }
            public void Error(MethodBase info, string message) { Errors++; }
            public void Error(MethodBase info, Exception exception) { Errors++; }
            public void Fatal(MethodBase info, string message) { }
            public void Fatal(MethodBase info, Exception exception) { }
            public void Log(TraceMask level, MethodBase info, string message) { }
        }

        /// <summary>
        /// Writes the XML a DataContractSerializer produces for the object, using its runtime type
        /// so a derived preferences object keeps its own contract.
        /// </summary>
        private static string Serialize(object preferences)
        {
            var writer = new StringWriter();
            using (var xml = System.Xml.XmlWriter.Create(writer))
                new DataContractSerializer(preferences.GetType()).WriteObject(xml, preferences);
            return writer.ToString();
        }

        [Fact]
        public void OldSystemPreferencesAreReadAsTheMigrationReadsThem()
        {
            var saved = new SystemPreferences { Color = "Light", Scale = 1.5M, Ticker = false, InactiveInterval = 30 };
            var cache = new PreferencesCache(new ErrorCountingLogger());

            cache.ReadAllPreferences(new[] { new Preference { Name = "SYSTEM", Version = "2", Value = Serialize(saved) } });

            var system = (ISystemPreferences)cache.GetPreferences("SYSTEM", false);
            Assert.Equal("Light", system.Color);
            Assert.Equal(1.5M, system.Scale);
            Assert.False(system.Ticker);
            Assert.Equal(30, system.InactiveInterval);
            // Version and Name are checked against the record, not the serialized object: the
            // record's "2" becomes 2.0.
            Assert.Equal(2.0, system.Version);
            Assert.Equal("SYSTEM", system.Name);
        }

        [Fact]
        public void UnreadableSettingIsLoggedAndTheOthersAreStillRead()
        {
            var logger = new ErrorCountingLogger();
            var cache = new PreferencesCache(logger);
            var chart = new ChartPreferences();

            cache.ReadAllPreferences(new List<Preference>
            {
                new Preference { Name = "SYSTEM", Version = "1", Value = "<not-a-preference/>" },
                new Preference { Name = "UNKNOWN", Version = "1", Value = "<x/>" },
                new Preference { Name = "CHART", Version = "3", Value = Serialize(chart) }
            });

            // Exactly one error: the unparsable SYSTEM value is logged, while the UNKNOWN name
            // adds no error.
            Assert.Equal(1, logger.Errors);
            // The system entry that could not be read still comes back, with "Dark" as its color.
            Assert.Equal("Dark", ((ISystemPreferences)cache.GetPreferences("SYSTEM")).Color);
            Assert.Equal(3.0, cache.GetPreferences("CHART").Version);
            Assert.Null(cache.GetPreferences("UNKNOWN"));
        }
    }
}
