using System;
using System.Reflection;
using System.Threading;
using Tellevex.Kali.Common.Util;

namespace ActiveTraderPro.Tests.Kali
{
    /// <summary>
    /// While in use, the work the code hands to the UI thread through UISync runs at once on the
    /// calling thread: Mono has no WPF dispatcher, and in a test none is pumped. Disposing puts
    /// the former context back.
    /// </summary>
    public class ImmediateUIThread : SynchronizationContext, IDisposable
    {
        private static readonly FieldInfo UISyncContext = typeof(UISync).GetField("syncContext", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object _former;

        public ImmediateUIThread()
        {
            _former = UISyncContext.GetValue(null);
            UISyncContext.SetValue(null, this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            d(state);
        }

        public void Dispose()
        {
            UISyncContext.SetValue(null, _former);
        }
    }
}
