/*
 * Tests how the program starts and stops: the bootstrapper composing the configured modules, and
 * SequenceRunner driving the startup sequence, the shell and the shutdown. The parts in each
 * scenario append to the static Ran list, and the tests compare its order. ClassFactory.Container
 * and the messaging service are static, so the runner tests share a collection that xUnit runs one
 * test at a time. Scenarios that need their own configuration, or must not hear another runner's
 * messages, run in a fresh domain through a MarshalByRefObject. That object returns its results as
 * plain arrays, which are copied back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Reflection;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Composite.BootStrapper;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Util;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Sequence;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Filters;
using System.Threading;
using Xunit;

namespace ActiveTraderPro.Tests.Start
{
    /// <summary>
    /// Exported so that, once the bootstrapper loads this assembly as its module, the container can
    /// create it.
    /// </summary>
    [Export]
    public class StartMarker
    {
    }

    /// <summary>
    /// Runs the program's bootstrapper inside a domain whose configuration file stands in for
    /// ActiveTraderPro.exe.config.
    /// </summary>
    public class BootstrapRunner : MarshalByRefObject
    {
        public bool[] Bootstrap()
        {
            new Bootstrapper();
            StartMarker marker = ClassFactory.CreateInstance<StartMarker>();
            // The second flag is true only when ClassFactory and ServiceManager resolve from one
            // container that shares the part, giving the same instance through both.
            return new[] { marker != null, ReferenceEquals(marker, ServiceManager.GetInstance<StartMarker>()) };
        }
    }

    public class BootstrapperTests
    {
        [Fact]
        public void TheConfiguredModulesAreComposedIntoOneContainerForBothLocators()
        {
            // The test assembly may run from a shadow copy; the domain and the module list use the
            // build folder, where its references are.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Key and value pairs: the module key names the Startup entry, whose value is this
            // assembly's path, so the bootstrapper loads it as its module.
            string config = ConfiguredDomain.WriteConfig(
                "AppModules.Key", "Startup",
                "AppModules.Startup", Path.Combine(folder, "ActiveTraderPro.Tests.dll"));
            // The new domain reads the temporary config as its own, and the bootstrapper's static
            // state stays out of the test domain.
            AppDomain domain = AppDomain.CreateDomain("start-" + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = config });

            var runner = (BootstrapRunner)domain.CreateInstanceAndUnwrap(typeof(BootstrapRunner).Assembly.FullName, typeof(BootstrapRunner).FullName);
            bool[] result = runner.Bootstrap();
            // Unloading is safe before the assertion because the bool array was already copied
            // back across the domain boundary.
            AppDomain.Unload(domain);

            Assert.Equal(new[] { true, true }, result);
        }
    }

    [Collection("Kali class factory")]
    public class SequenceRunnerTests
    {
        /// <summary>
        /// Static, so the parts the container creates record into the same list the test reads.
        /// </summary>
        private static readonly List<string> Ran = new List<string>();
        private static bool _loginSucceeds;
        private static bool _layoutConfirms;

        /// <summary>
        /// One part plays the login in the startup sequence and the logout in the shutdown; the
        /// Order metadata, 2500, places it among the sequence items.
        /// </summary>
        [Export(typeof(IStartupSequenceItem)), Export(typeof(IShutdownSequenceItem)), ExportMetadata("Order", 2500)]
        public class LoginStep : IStartupSequenceItem, IShutdownSequenceItem
        {
            bool IStartupSequenceItem.Invoke() { Ran.Add("login"); return _loginSucceeds; }
            public bool Confirm() { Ran.Add("confirm logout"); return true; }
            void IShutdownSequenceItem.Invoke() { Ran.Add("logout"); }
        }

        [Export(typeof(IInitializeDataService))]
        public class QuoteFeed : IInitializeDataService
        {
            /// <summary>
            /// Receives the configuration section that CreateRunner stores under QuoteFeed, so
            /// interval 5 shows as "start feed 5".
            /// </summary>
            public bool Initialize(ConfigurationDictionary properties) { Ran.Add("start feed " + properties["interval"]); return true; }
            public void FinalizeService() { Ran.Add("stop feed"); }
        }

        /// <summary>
        /// Not exported: it stands for the shell's layout and is handed to Close directly.
        /// </summary>
        public class Layout : IShutdownSequenceItem
        {
            public bool Confirm() { Ran.Add("confirm layout"); return _layoutConfirms; }
            public void Invoke() { Ran.Add("layout"); }
        }

        /// <summary>
        /// An instance field, so each test gets a new container, since xUnit makes a new class
        /// instance per test; this matters because a completed shutdown disposes the container.
        /// </summary>
        private readonly CompositionContainer _container = new CompositionContainer(new TypeCatalog(typeof(StartupSequence),
            typeof(ShutdownSequence), typeof(SimpleConfiguration), typeof(RecordingLog), typeof(LoginStep), typeof(QuoteFeed)), true);

        private SequenceRunner CreateRunner()
        {
            Ran.Clear();
            ClassFactory.Container = _container;
            // Written through a fresh SimpleConfiguration, which the composed one then sees,
            // because the configuration store is shared between instances.
            new SimpleConfiguration().SetDictionary("QuoteFeed", new ConfigurationDictionary { { "interval", "5" } });
            // The first callback shows the shell; the second ends the program.
            return new SequenceRunner(() => Ran.Add("show shell"), () => Ran.Add("shut down"));
        }

        /// <summary>
        /// The login item's login service, and its login window's view model, which neither the
        /// logout nor the re-login creates (Mono can't load it).
        /// </summary>
        private static void AddLoginItemImports(CompositionContainer container)
        {
            // The inert proxy fills the login item's login-service import. The view-model export
            // pairs the contract name with ExportTypeIdentity metadata, which MEF compares with an
            // import's required type, so an import of that type is met with null without ever
            // loading the type.
            container.ComposeExportedValue(InertProxy<ILoginService>.Create());
            const string loginViewModel = "Tellevex.ActiveTrader.WPF.ATP.Modules.Login.ViewModels.LoginViewModel";
            var batch = new CompositionBatch();
            batch.AddExport(new Export(loginViewModel, new Dictionary<string, object> { { "ExportTypeIdentity", loginViewModel } }, () => null));
            container.Compose(batch);
        }

        [Fact]
        public void AFailedStartupSequenceEndsTheProgramWithoutTheShell()
        {
            _loginSucceeds = false;
            CreateRunner().Start();

            // A failed login skips the data services and the shell and goes straight to the end.
            Assert.Equal(new[] { "login", "shut down" }, Ran);
        }

        [Fact]
        public void AfterLoginTheShellShowsAndClosingItShutsEverythingDown()
        {
            _loginSucceeds = true;
            _layoutConfirms = true;
            SequenceRunner runner = CreateRunner();

            runner.Start();
            // Data services are initialized after the login and before the shell.
            Assert.Equal(new[] { "login", "start feed 5", "show shell" }, Ran);

            Ran.Clear();
            // Every shutdown item confirms before any is invoked, the layout first, and the logout
            // runs before the layout.
            Assert.True(runner.Close(new Layout()));
            Assert.Equal(new[] { "confirm layout", "confirm logout", "logout", "layout" }, Ran);
            // The container is still alive because the shutdown waits for the logout's answer.
            Assert.NotNull(ClassFactory.CreateInstance<IConfiguration>());

            // the logout has answered
            MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.ShutdownCompleted);
            // Only after ShutdownCompleted do the data services stop, the program end and the
            // container get disposed.
            Assert.Equal(new[] { "confirm layout", "confirm logout", "logout", "layout", "stop feed", "shut down" }, Ran);
            Assert.Throws<ObjectDisposedException>(() => _container.GetExportedValue<IConfiguration>());
        }

        [Fact]
        public void ClosingSendsTheLogoutBeforeTheContainerGoes()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<ok/>" }))
            {
                // Real login item and logout service; the configuration below points the logout
                // endpoint at the local server with a GET.
                var container = new CompositionContainer(new TypeCatalog(typeof(ShutdownSequence), typeof(SimpleConfiguration), typeof(RecordingLog),
                    typeof(LoginSequenceItem), typeof(LogoutService), typeof(SessionModel), typeof(SimpleTemplateEngine), typeof(CookieFilter)), true);
                AddLoginItemImports(container);
                ClassFactory.Container = container;
                var configuration = new SimpleConfiguration();
                configuration.SetDictionary("LogoutService", new ConfigurationDictionary { { "endpoints", "LogoutEndpoint" } });
                configuration.SetDictionary("LogoutEndpoint", new ConfigurationDictionary { { "url", server.BaseUrl + "atp/logout" }, { "method", "GET" } });
                var exited = new ManualResetEvent(false);
                var runner = new SequenceRunner(() => { }, () => exited.Set());

                // With no layout, only the sequence's own items are asked to confirm.
                Assert.True(runner.Close(null));

                // Waits up to 20 s for the end callback to set the event, and only then checks the
                // call and the disposal.
                Assert.True(exited.WaitOne(20000), "the program never exited");
                Assert.Equal("/atp/logout", Assert.Single(server.Calls).Path);
                Assert.Throws<ObjectDisposedException>(() => container.GetExportedValue<IConfiguration>());
            }
        }

        /// <summary>
        /// A startup sequence that is already done: Invoke succeeds at once with no current item,
        /// so the runner goes straight on to the data services and the shell.
        /// </summary>
        [Export(typeof(IStartupSequence))]
        public class LoggedIn : IStartupSequence
        {
            public bool Invoke() { return true; }
            public IStartupSequenceItem CurrentItem { get { return null; } }
        }

        /// <summary>
        /// The UI thread while the user cancels the login window: the window (which Mono can't
        /// show) is not run, so the login answers false.
        /// </summary>
        private sealed class CancelledLoginWindow : SynchronizationContext
        {
            /// <summary>
            /// Records the call and drops the callback without running it, so the login window
            /// never shows and the re-login answers false.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { Ran.Add("login window cancelled"); }
        }

        /// <summary>
        /// The program after its login, in a domain of its own, so that no other test's runner
        /// hears its session expire.
        /// </summary>
        public class ExpiringSession : MarshalByRefObject
        {
            public string[] CancelRelogin()
            {
                // This domain has its own ClassFactory, messaging service and Ran, so its session
                // expiry reaches only this runner.
                var container = new CompositionContainer(new TypeCatalog(typeof(LoggedIn), typeof(SimpleConfiguration), typeof(RecordingLog),
                    typeof(LoginSequenceItem), typeof(SessionModel), typeof(QuoteFeed)), true);
                AddLoginItemImports(container);
                container.ComposeExportedValue(InertProxy<ILogoutService>.Create());
                ClassFactory.Container = container;
                new SimpleConfiguration().SetDictionary("QuoteFeed", new ConfigurationDictionary { { "interval", "5" } });
                // Records when ApplicationExit is published, so its place in the order can be
                // checked.
                MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject => { if (subject == ApplicationStateSubject.ApplicationExit) Ran.Add("exit published"); });
                var ended = new ManualResetEvent(false);
                // Declared before the lambda so that the end callback can call Close on the runner
                // it belongs to.
                SequenceRunner runner = null;
                runner = new SequenceRunner(() => Ran.Add("show shell"), () =>
                {
                    // Ending the program closes the shell, whose close asks the runner.
                    try { Ran.Add("shut down, shell closes: " + runner.Close(null)); }
                    catch (Exception e) { Ran.Add("shut down, shell close fails: " + e.GetType().Name); }
                    ended.Set();
                });
                // Replaces UISync's private static context by reflection, so the login item's Send
                // to the UI thread lands in CancelledLoginWindow.
                typeof(UISync).GetField("syncContext", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new CancelledLoginWindow());
                runner.Start();

                // The expiring session asks for a new login, which gets cancelled. The wait result
                // is not asserted; a timeout shows up as a shorter list.
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.LoginRequired);
                ended.WaitOne(20000);
                try { container.GetExportedValue<IConfiguration>(); }
                catch (ObjectDisposedException) { Ran.Add("container disposed"); }
                return Ran.ToArray();
            }
        }

        [Fact]
        public void ACancelledReloginEndsTheProgram()
        {
            string[] ran = ConfiguredDomain.Create<ExpiringSession>(ConfiguredDomain.WriteConfig()).CancelRelogin();

            // The feed stops before exit is published. The shell's close, called from inside the
            // end callback, answers true, and the container is disposed by the time the method
            // returns.
            Assert.Equal(new[] { "start feed 5", "show shell", "login window cancelled", "stop feed", "exit published", "shut down, shell closes: True", "container disposed" }, ran);
        }

        [Fact]
        public void ALayoutThatDeclinesKeepsTheProgramRunning()
        {
            _loginSucceeds = true;
            _layoutConfirms = false;
            SequenceRunner runner = CreateRunner();
            runner.Start();

            Ran.Clear();
            // A declining layout stops the close at once: no other item is asked, nothing is
            // invoked and the container stays.
            Assert.False(runner.Close(new Layout()));
            Assert.Equal(new[] { "confirm layout" }, Ran);
            Assert.NotNull(ClassFactory.CreateInstance<IConfiguration>());
        }
    }
}
