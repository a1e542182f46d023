using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    using System.ComponentModel;

    /// <summary>
    /// Scenario for OrderUp alerts.
    /// </summary>
    [Export(typeof(IMockAlertScenario))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OrderUpAlertsScenario : MockAlertScenario, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrderUpAlertsScenario" /> class.
        /// </summary>        
        public OrderUpAlertsScenario()
        {            
            Name = "OrderUp Alert";
            AccountNumber = "X12527050";
            // With an empty order number, ORDER_NUM is written empty unless the dialog sets a
            // value.
            OrderNumber = string.Empty;

            // The defaults send 20 bursts × 3 = 60 messages. Each burst pauses 3 × 100 + 2000 =
            // 2300 ms, about 46 seconds in all before send time.
            NumberAlerts = 3;
            NumberBursts = 20;
            MsBetweenAlerts = 100;
            MsBetweenBursts = 2000;                
        }

        /// <summary>
        /// Gets or sets AccountNumber.
        /// </summary>        
        public string AccountNumber { get; set; }

        /// <summary>
        /// Gets or sets OrderNumber.
        /// </summary>        
        public string OrderNumber { get; set; }

        /// <summary>
        /// Gets or sets NumberAlerts.
        /// </summary>        
        public int NumberAlerts { get; set; }

        /// <summary>
        /// Gets or sets NumberBursts.
        /// </summary>        
        public int NumberBursts { get; set; }

        /// <summary>
        /// Gets or sets MsBetweenAlerts.
        /// </summary>        
        public int MsBetweenAlerts { get; set; }

        /// <summary>
        /// Gets or sets MsBetweenBursts.
        /// </summary>        
        public int MsBetweenBursts { get; set; }

        /// <summary>
        /// Generates the mock alerts.
        /// </summary>
        public override void Generate()
        {
            // Blocks the calling thread. A zero or negative count sends nothing, and a zero or
            // negative delay is skipped.
            for (int i = 0; i < this.NumberBursts; i++)
            {
                for (int j = 0; j < this.NumberAlerts; j++)
                {
                    ProcessAlert("OrderUpAlert.xml");
                    
                    if (this.MsBetweenAlerts > 0)
                    {
                        Thread.Sleep(this.MsBetweenAlerts);
                    }
                }

                if (this.MsBetweenBursts > 0)
                {
                    // The pause between bursts also follows the last burst.
                    Thread.Sleep(this.MsBetweenBursts);
                }
            }
        }

        /// <summary>
        /// Gets scenario information.
        /// </summary>
        public override void GetScenarioInformation(Action<bool> onClosed)
        {
            OrderUpAlertsDialog dialog = new OrderUpAlertsDialog();
            dialog.DataContext = this;

            dialog.Closed += (sender, eventArgs) =>    //using a lambda function to get access to the dialog scope
            {
                onClosed(dialog.DialogResult == true);                    
            };
       
            dialog.ShowDialog();            
        }

        /// <summary>
        /// Modifies the XDocument.
        /// </summary>
        /// <param name="xd">XDocument to modify.</param>
        protected override void ModifyDocument(XDocument xd)
        {
            // Set message ID and timestamps
            DateTime currentTime = DateTime.Now;
            // The spaces in the prefix are part of the ID text. The ID and the publisher timestamp
            // share one instant.
            string messageID = string.Format("MF.EX   .{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);
            string alertPublisherTimeStamp = string.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime); 

            // Every message in a run carries the same account and order number, so only the ID and
            // the timestamp differ. With no delays, consecutive messages can get the same ID,
            // because DateTime.Now advances in steps coarser than a microsecond.
            xd.Element("ALERT").Element("MSG_HDR").Element("MSG_ID").Value = messageID;
            xd.Element("ALERT").Element("MSG_HDR").Element("ALERT_PUBLISHER_TMST").Value = alertPublisherTimeStamp;

            xd.Element("ALERT").Element("MSG_DETAIL").Element("ACCOUNT_NUM").Value = this.AccountNumber;
            xd.Element("ALERT").Element("MSG_DETAIL").Element("ORDER_NUM").Value = this.OrderNumber;
        }

        #region Notifiable Properties

        /// <summary>
        /// Notifies when a property on this object has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners of a property change.
        /// </summary>
        /// <param name="args">Arguments with changed property information.</param>
        private void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            // Copying the handler first keeps an unsubscribe between the null check and the call
            // from causing a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #region IncludeAvgPrice

        private static PropertyChangedEventArgs IncludeAvgPriceChangedEventArgs = new PropertyChangedEventArgs("IncludeAvgPrice");

        #endregion IncludeAvgPrice

        #endregion Notifiable Properties
    }
}
