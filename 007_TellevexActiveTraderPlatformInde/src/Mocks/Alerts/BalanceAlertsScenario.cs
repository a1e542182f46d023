/*
 * Mock scenario that collects an account number and three buying power amounts through a dialog
 * and sends them as a balance alert. The base Execute calls GetScenarioInformation to show the
 * dialog. On confirmation, Generate loads the OOBALAlert.xml template through ProcessAlert, and
 * ModifyDocument stamps a time-based message id and publish time and writes the entered values
 * into it.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    using System;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// With the Shared creation policy the composition container supplies a single instance, so
    /// values entered in the dialog remain for the next run.
    /// </summary>
    [Export(typeof(IMockAlertScenario))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class BalanceAlertsScenario : MockAlertScenario
    {
        public string AccountNumber { get; set; }

        public double CashBuyingPower { get; set; }

        public double CashMarginBuyingPower { get; set; }

        public double NonMarginBuyingPower { get; set; }

        public BalanceAlertsScenario()
        {
            this.Name = "Balance Alert";
            this.AccountNumber = "X12345678";
        }

        public override void GetScenarioInformation(Action<bool> onClosed)
        {
            var dialog = new BalanceAlertsDialog();
            // The dialog binds to this scenario's own properties, so edits made there are what
            // ModifyDocument writes.
            dialog.DataContext = this;
            // DialogResult is null when the dialog closes without a result, which is treated
            // as false.
            dialog.Closed += (sender, eventArgs) => onClosed(dialog.DialogResult == true);

            dialog.ShowDialog();
        }

        public override void Generate()
        {
            this.ProcessAlert("OOBALAlert.xml");
        }

        protected override void ModifyDocument(XDocument xmlDoc)
        {
            var date = DateTime.Now;
            // The message id is "MF.OOBAL." followed by the local time with six fractional-second
            // digits, and the publish time uses the same timestamp without the prefix.
            var messageID = String.Format("MF.OOBAL.{0:yyyy-MM-dd-HH.mm.ss.ffffff}", date);
            var publishTime = String.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", date);

            // These chained Element calls require the template to contain every element named. A
            // missing one makes Element return null and the next access throw, which Execute's
            // worker thread reports through an error window.
            xmlDoc.Element("ALERT").Element("MSG_HDR").Element("MSG_ID").Value = messageID;
            xmlDoc.Element("ALERT").Element("MSG_HDR").Element("ALERT_PUBLISHER_TMST").Value = publishTime;

            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("ACCOUNT_NUM").Value = this.AccountNumber;
            // Amounts are written with the invariant culture, as the server sends them.
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("CASH_BUYING_POWER").Value = this.CashBuyingPower.ToString(CultureInfo.InvariantCulture);
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("CASH_MARGIN_BUY_POWER").Value = this.CashMarginBuyingPower.ToString(CultureInfo.InvariantCulture);
            xmlDoc.Element("ALERT").Element("MSG_DETAIL").Element("NON_MARGIN_BUY_POWER").Value = this.NonMarginBuyingPower.ToString(CultureInfo.InvariantCulture);
        }
    }
}
