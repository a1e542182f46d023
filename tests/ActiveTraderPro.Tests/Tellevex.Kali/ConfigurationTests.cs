/*
 * Runs configuration and bootstrap code inside a separate application domain whose config file the
 * test writes. ConfiguredRunner is created in that domain and returns plain string arrays across
 * it. One path reads the file's settings, fetches the server's appSettings from a local server,
 * and reads the settings again once merged. The other bootstraps the configured modules and
 * resolves exports through ClassFactory, with KaliGreeting as the export to find by contract name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Kali
{
    public interface IKaliGreeting
    {
        string Text { get; }
    }

    /// <summary>
    /// Exported under a contract name, so ClassFactory has to be asked with that exact name.
    /// </summary>
    [Export("Kali.Tests.Greeting", typeof(IKaliGreeting))]
    public class KaliGreeting : IKaliGreeting
    {
        public string Text { get { return "composed"; } }
    }

    /// <summary>
    /// Runs inside a domain whose configuration file stands in for ActiveTraderPro.exe.config.
    /// </summary>
    public class ConfiguredRunner : MarshalByRefObject
    {
        private class Bootstrapper : MefBootstrapper
        {
            public Bootstrapper()
            {
                Init();
            }
        }

        public string[] FetchServerConfiguration()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(SimpleConfiguration), typeof(SimpleConfigurationParser),
                typeof(SimpleTemplateEngine), typeof(XMLBindingFilter), typeof(ConfigurationService), typeof(RecordingLog)), true);
            // ClassFactory.Container is static, so this container serves every later
            // CreateInstance in this domain.
            ClassFactory.Container = container;
            var configuration = new SimpleConfiguration();
            ConfigurationDictionary login = configuration.GetDictionary("LoginEndpoint");
            // Read before the server is asked, so this gives the file's own value for comparison.
            string fileUrl = login["url"];

            var service = ClassFactory.CreateInstance<IConfigurationService>();
            var done = new ManualResetEvent(false);
            Dictionary<string, ConfigurationDictionary> received = null;
            // Invokes the configuration service with no parameters. The callback stores the
            // server's sections and releases the wait; if 20 seconds pass first, received stays
            // null and "no result" is returned.
            new Request<object, Dictionary<string, ConfigurationDictionary>>(null, response => { received = response.Result; done.Set(); }).Invoke(service);
            done.WaitOne(20000);

            // A fresh SimpleConfiguration sees the merged settings: the server's url replaces the
            // file's, the file's template stays, and the dotted server key fills the
            // GlobalSettings.Windows section.
            var later = new SimpleConfiguration();
            return new[]
            {
                fileUrl,
                later.GetDictionary("LoginEndpoint")["url"],
                later.GetDictionary("LoginEndpoint")["template"],
                later.GetDictionary("GlobalSettings.Windows")["DefaultMarketUpdateFrequency"],
                received == null ? "no result" : received.Count.ToString()
            };
        }

        public string[] BootstrapAndResolve()
        {
            new Bootstrapper();
            string text = ClassFactory.CreateInstance<IKaliGreeting>("Kali.Tests.Greeting").Text;
            string missing = "resolved";
            try
            {
                ClassFactory.CreateInstance<IKaliGreeting>("Kali.Tests.Missing");
            }
            catch (ImportCardinalityMismatchException)
            {
                missing = "thrown";
            }
            // The cast assumes ILog resolves to RecordingLog, and its error count is the third
            // value returned.
            var log = (RecordingLog)ClassFactory.CreateInstance<ILog>();
            return new[] { text, missing, log.Errors.Count.ToString() };
        }
    }

    public class ConfigurationTests
    {
        [Fact]
        public void TheExeConfigurationIsMergedWithTheServerAppSettings()
        {
            const string serverConfiguration = "<atpconfiguration><appSettings>" +
                "<add key=\"LoginEndpoint.url\" value=\"https://server.example/login\"/>" +
                "<add key=\"GlobalSettings.Windows.DefaultMarketUpdateFrequency\" value=\"5\"/>" +
                "</appSettings></atpconfiguration>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = serverConfiguration }))
            {
                string config = ConfiguredDomain.WriteConfig(
                    "LoginEndpoint.url", "https://local.example/login",
                    "LoginEndpoint.template", "ID=@ID@&PIN=@PIN@",
                    "ConfigurationService.endpoints", "ConfigurationEndpoint",
                    "ConfigurationEndpoint.url", server.BaseUrl + "config",
                    "ConfigurationEndpoint.ParserType", "Tellevex.Kali.Common.Util.SimpleConfigurationParser",
                    "ConfigurationEndpoint.responseFilters", "XmlBinding",
                    "XmlBinding.typeName", "Tellevex.Kali.Filters.XMLBindingFilter");

                string[] result = ConfiguredDomain.Create<ConfiguredRunner>(config).FetchServerConfiguration();

                // Two server keys in two sections give a received count of 2, and the fetch has to
                // go to /config.
                Assert.Equal(new[] { "https://local.example/login", "https://server.example/login", "ID=@ID@&PIN=@PIN@", "5", "2" }, result);
                Assert.Equal("/config", server.Calls[0].Path);
            }
        }

        [Fact]
        public void TheBootstrapperComposesTheConfiguredModulesForTheClassFactory()
        {
            // Core lists a library that isn't there before this test assembly, and Later names
            // another. The expected result shows the greeting still composes, an unknown contract
            // throws, and one error is logged.
            string config = ConfiguredDomain.WriteConfig(
                "AppModules.Key", "Core, Later",
                "AppModules.Core", "//NotInstalled.dll, " + typeof(KaliGreeting).Assembly.Location,
                "AppModules.Later", "Later.dll");

            string[] result = ConfiguredDomain.Create<ConfiguredRunner>(config).BootstrapAndResolve();

            Assert.Equal(new[] { "composed", "thrown", "1" }, result);
        }
    }
}
