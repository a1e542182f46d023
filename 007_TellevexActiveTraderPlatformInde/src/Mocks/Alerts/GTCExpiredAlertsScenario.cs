/*
 * Mock alert scenario for a GTC expired order, built from the OREXP.xml template with a default
 * order of 200 BAC at 85. GetScenarioInformation opens the modal GTCExpiredAlertsDialog bound to
 * this instance and reports whether it closed with a true result. Generate passes the template
 * name to the inherited ProcessAlert, and ModifyDocument fills the header and detail fields. As a
 * Shared export, one instance and its edited values are reused per MEF container.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    [Export(typeof(IMockAlertScenario))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class GTCExpiredAlertsScenario : MockAlertScenario
    {
        public string AccountNumber { get; set; }
        public string OrderNumber { get; set; }
        public string Symbol { get; set; }
        public double Quantity { get; set; }
        public Int32 Price { get; set; }
        /// <summary>
        /// Seeds the values shown in the dialog and written into the alert.
        /// </summary>
        public GTCExpiredAlertsScenario()
        {
            Name = "GTC Expired Alerts";
            AccountNumber = "X09867756";
            OrderNumber = "L01CVFHN";
            Symbol = "BAC";
            Quantity = 200;
            Price = 85;
        }
        public override void GetScenarioInformation(Action<bool> onClosed)
        {
            GTCExpiredAlertsDialog dialog = new GTCExpiredAlertsDialog();
            dialog.DataContext = this;
            // A null result (closed without OK or Cancel) is treated as false; the callback fires
            // only once the dialog has closed.
            dialog.Closed += (sender, eventArgs) => onClosed(dialog.DialogResult == true);

            dialog.ShowDialog();
        }

        public override void Generate()
        {
            ProcessAlert("OREXP.xml");
        }

        protected override void ModifyDocument(XDocument xmlDoc)
        {
            // Read once so MSG_ID and ALERT_PUBLISHER_TMST carry the same instant; the MF.OOBAL.
            // prefix is followed by a stamp ending in six-digit fractional seconds, such as
            // -09.30.00.000250.
            DateTime currentTime = DateTime.Now;
            var messageID = string.Format("MF.OOBAL.{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);
            var publishTime = string.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);
            xmlDoc.Element("ALERT").Element("MSG_HDR").Element("MSG_ID").Value = messageID;
            xmlDoc.Element("ALERT").Element("MSG_HDR").Element("ALERT_PUBLISHER_TMST").Value = publishTime;
            xmlDoc.Element("ALERT").Element("DISPLAY_DETAIL").Element("DISPLAY_SYMBOL").Value = Symbol;

            // Account and order numbers are copied verbatim; the template must already contain
            // these MSG_DETAIL children, or the assignment throws.
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("ACCOUNT_NUM").Value = AccountNumber;
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("ORDER_NUM").Value = OrderNumber;
            // Formatted with the invariant culture, as the server sends it.
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("ORIGINAL_QTY").Value = Quantity.ToString(CultureInfo.InvariantCulture);
            // Price is an integer formatted with the current culture, so 85 becomes the text 85.
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("PRICE").Value = Price.ToString();
        }
    }
}
