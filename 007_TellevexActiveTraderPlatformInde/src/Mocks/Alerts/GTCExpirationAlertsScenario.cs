/*
 * Mock alert scenario that builds a GTC expiration alert from the ORNXP.xml template.
 * GetScenarioInformation shows a modal dialog whose DataContext is this object. Generate passes
 * the template name to the inherited ProcessAlert. The ModifyDocument override stamps the header
 * with the current time and fills the detail section from the five properties. Because the export
 * is Shared, MEF reuses one instance per container, so property values persist between uses.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    [Export(typeof(IMockAlertScenario))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class GTCExpirationAlertsScenario : MockAlertScenario
    {
        /// <summary>
        /// Defaults are set in the constructor, and ModifyDocument copies each value into the alert
        /// as text.
        /// </summary>
        public string AccountNumber { get; set; }
        public string OrderNumber { get; set; }
        public string Symbol { get; set; }
        public double Quantity { get; set; }
        public Int32 Price { get; set; }
        public GTCExpirationAlertsScenario()
        {
            Name = "GTC Expiration Alerts";
            AccountNumber = "X09867756";
            OrderNumber = "K01CVFHN";
            Symbol = "IBM";
            Quantity = 10;
            Price = 175;
        }
        public override void GetScenarioInformation(Action<bool> onClosed)
        {
            GTCExpiredAlertsDialog dialog = new GTCExpiredAlertsDialog();
            // Any bindings in the dialog read and write this scenario's properties.
            dialog.DataContext = this;
            // A null DialogResult (closed without OK or Cancel) is treated as false; onClosed
            // runs after ShowDialog's modal loop ends.
            dialog.Closed += (sender, eventArgs) => onClosed(dialog.DialogResult == true);

            dialog.ShowDialog();
        }

        public override void Generate()
        {
            ProcessAlert("ORNXP.xml");
        }

        protected override void ModifyDocument(XDocument xmlDoc)
        {
            // One timestamp feeds both header values so the ID and the publish time match; a time
            // of 14:05:09.123456 yields MF.ORNXP., then the date, then -14.05.09.123456.
            DateTime currentTime = DateTime.Now;
            var messageID = string.Format("MF.ORNXP.{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);
            var publishTime = string.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);
            // Each chain expects its path to exist in the template; a missing element makes
            // Element return null, and the Value assignment then throws.
            xmlDoc.Element("ALERT").Element("MSG_HDR").Element("MSG_ID").Value = messageID;
            xmlDoc.Element("ALERT").Element("MSG_HDR").Element("ALERT_PUBLISHER_TMST").Value = publishTime;
            xmlDoc.Element("ALERT").Element("DISPLAY_DETAIL").Element("DISPLAY_SYMBOL").Value = Symbol;

            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("ACCOUNT_NUM").Value = AccountNumber;
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("ORDER_NUM").Value = OrderNumber;
            // Uses the invariant culture, as the server does, so fractional quantities have a dot.
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("ORIGINAL_QTY").Value = Quantity.ToString(CultureInfo.InvariantCulture);
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("PRICE").Value = Price.ToString();
        }
    }
}
