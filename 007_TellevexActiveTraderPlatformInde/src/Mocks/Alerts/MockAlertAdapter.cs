/*
 * Pushes hand-written alert XML into an AlertsQueue as though it were a received message. MEF
 * exports one shared instance and injects Logger. Initialize must run before SendAlert, which
 * otherwise drops the text silently.
 */
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    [Export(typeof(IMockAlertAdapter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MockAlertAdapter :  IMockAlertAdapter
    {
        [Import]
        public ILog Logger { get; set; }


        private AlertsQueue _alertQueue;

        public MockAlertAdapter()
        {
        }

        public void Initialize(ObservableCollection<Alert> alertCollection, ReadOnlyObservableCollection<Account> accounts)
        {
            // MEF sets imported properties after construction, so building the queue here lets it
            // get the Logger. Calling Initialize again replaces the queue.
            _alertQueue = new AlertsQueue(Logger, alertCollection, accounts);
        }

        public void SendAlert(string xmlText)
        {
            if(_alertQueue != null)
            {
                ATPMessage atp = new ATPMessage(System.Int64.MaxValue, xmlText, false);
                _alertQueue.ReceivedAlert(atp);
            }
        }

    }
}
