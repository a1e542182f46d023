using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// The tickets' Trade holds WPF collection views (PresentationFramework), which Mono lacks: a
    /// test through it runs on Windows' .NET Framework and is skipped under Mono.
    /// </summary>
    public sealed class PresentationFrameworkFactAttribute : FactAttribute
    {
        public PresentationFrameworkFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "needs PresentationFramework, which Mono does not have";
        }
    }

    /// <summary>
    /// Runs a service in a domain of its own whose UI thread, the one UISync hands the replies to,
    /// is the thread that hands them over: Mono has no dispatcher, and no test pumps one. The
    /// domain keeps this from the other tests.
    /// </summary>
    public abstract class UIThreadRunner : MarshalByRefObject
    {
        private sealed class SameThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        protected UIThreadRunner()
        {
            RuntimeHelpers.RunClassConstructor(typeof(UISync).TypeHandle);
            typeof(UISync).GetField("syncContext", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new SameThreadContext());
        }

        public static T Create<T>() where T : UIThreadRunner
        {
            return ConfiguredDomain.Create<T>(ConfiguredDomain.WriteConfig());
        }

        protected static TResult Complete<TParams, TResult>(IService<TParams, TResult> service, TParams parameters)
        {
            TResult result = default(TResult);
            var done = new ManualResetEvent(false);
            new Request<TParams, TResult>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
            if (!done.WaitOne(20000))
                throw new TimeoutException("the service never answered");
            return result;
        }
    }
}
