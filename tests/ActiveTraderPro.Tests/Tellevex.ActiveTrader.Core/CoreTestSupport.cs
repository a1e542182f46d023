/*
 * Shared support for the core service tests. LinesLog keeps every logged line so a test can search
 * it. CoreServiceSetup builds the composition container and the in-memory configuration that a
 * data service is constructed with. The constructor must run before anything else because it
 * installs its container as the process-wide ClassFactory.Container. After that, Endpoints writes
 * the endpoint sections and the service's endpoint list, and Complete runs one request to its end
 * on the calling thread.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;

namespace ActiveTraderPro.Tests.Core
{
    /// <summary>
    /// Records every line the code logs, whatever its level.
    /// </summary>
    public class LinesLog : RecordingLog, ILog
    {
        /// <summary>
        /// Logging can arrive from request threads, so every access in this class locks on the list
        /// itself. Code reading the public field directly gets no such guard.
        /// </summary>
        public readonly List<string> Lines = new List<string>();

        /// <summary>
        /// A null message is stored as an empty string, so Has never meets a null entry.
        /// </summary>
        private void Add(object message) { lock (Lines) Lines.Add(message == null ? "" : message.ToString()); }

        void ILog.Trace(object message) { Add(message); }
        void ILog.Debug(object message) { Add(message); }
        void ILog.Info(object message) { Add(message); }
        void ILog.Warn(object message) { Add(message); }
        /// <summary>
        /// Error lines are recorded here and also passed on to the base RecordingLog's Error
        /// methods, so whatever that base keeps for errors still sees them.
        /// </summary>
        void ILog.Error(object message) { Add(message); Error(message); }
        void ILog.Error(object message, Exception exception) { Add(message); Error(message, exception); }

        public bool Has(string text)
        {
            // This is an ordinal, case-sensitive substring match over all lines. An empty text
            // matches as soon as any line exists.
            lock (Lines) return Lines.Exists(l => l.Contains(text));
        }
    }

    /// <summary>
    /// The configuration and class factory an HTTP data service runs with: the service's section
    /// names its endpoints, each endpoint points at the test's server on 127.0.0.1 and binds the
    /// reply as XML.
    /// </summary>
    public class CoreServiceSetup
    {
        public readonly LinesLog Log = new LinesLog();
        public readonly SimpleConfiguration Configuration = new SimpleConfiguration();
        public readonly CompositionContainer Container;

        public CoreServiceSetup(params Type[] parts)
        {
            // The two fixed parts come first, followed by the caller's types. For example, one
            // extra type gives a three-element catalog.
            var types = new Type[parts.Length + 2];
            types[0] = typeof(SimpleTemplateEngine);
            types[1] = typeof(XMLBindingFilter);
            parts.CopyTo(types, 2);
            Container = new CompositionContainer(new TypeCatalog(types), true);
            // The container exports the same log and configuration instances the test holds, so
            // composed parts write to LinesLog and read the sections set through Set.
            Container.ComposeExportedValue<ILog>(Log);
            Container.ComposeExportedValue<IConfiguration>(Configuration);
            // This replaces whatever container an earlier setup installed, which is why the test
            // classes share one xUnit collection.
            ClassFactory.Container = Container;
            // This defines the filter section that Endpoints names as every endpoint's
            // responseFilters. Its typeName matches the filter type placed in the catalog.
            Set("CoreXmlBinding", "typeName", "Tellevex.Kali.Filters.XMLBindingFilter");
        }

        public void Set(string section, params string[] keyValues)
        {
            var values = new ConfigurationDictionary();
            // Arguments are read in key/value pairs. A repeated key keeps its last value, and an
            // odd count throws when it reads past the end.
            for (int i = 0; i < keyValues.Length; i += 2)
                values[keyValues[i]] = keyValues[i + 1];
            Configuration.SetDictionary(section, values);
        }

        /// <summary>Names the service's endpoints and points each at the server.</summary>
        public void Endpoints(string service, LocalServer server, params string[] endpointsAndPaths)
        {
            string names = "";
            // Calling Endpoints with ("WatchListEndpoint", "watchlists",
            // "WatchListModifyEndpoint", "watchlists/modify") gives names
            // "WatchListEndpoint,WatchListModifyEndpoint". Each endpoint's url is BaseUrl followed
            // by its path, with no separator added.
            for (int i = 0; i < endpointsAndPaths.Length; i += 2)
            {
                names += (i == 0 ? "" : ",") + endpointsAndPaths[i];
                // Every endpoint posts with the XMLDATA template. Tests strip the "XMLDATA="
                // prefix to read the body the service sent.
                Set(endpointsAndPaths[i], "url", server.BaseUrl + endpointsAndPaths[i + 1], "method", "POST",
                    "template", "XMLDATA=@XMLDATA@", "responseFilters", "CoreXmlBinding");
            }
            Set(service, "endpoints", names);
        }

        /// <summary>Sends the request to the service and waits for its answer.</summary>
        public static TResult Complete<TParams, TResult>(IService<TParams, TResult> service, TParams parameters)
        {
            TResult result = default(TResult);
            var done = new ManualResetEvent(false);
            // The callback hands the result out through the closure and releases the wait. The
            // same pattern appears in DataServiceTests.Call and the runner's login.
            new Request<TParams, TResult>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
            // After 20 seconds without a reply the assertion fails the test, so default(TResult)
            // is never returned as a silent result.
            Xunit.Assert.True(done.WaitOne(20000), "the service never answered");
            return result;
        }
    }
}
