/*
 * Exports a mock alert scenario that sends a chosen list of alerts, built from XML templates, one
 * after another with a fixed pause between them. A dialog bound to the instance lets the user pick
 * one of 24 predefined alert lists, copy an account number, account type and Cusip onto its
 * alerts, or rebuild every list. Generate walks the selected list, stores each alert in
 * _currentAlert and calls ProcessAlert with the template file for that alert's type.
 * ModifyDocument, the override that fills a template, reads every alert value from _currentAlert
 * together with the current time. A list must be selected, normally through
 * GetScenarioInformation, before Generate runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.ComponentModel.Composition;

using Tellevex.Kali.CommonUI.PAL;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    /// <summary>
    /// MEF exports it as an IMockAlertScenario with shared creation, so one container hands out a
    /// single instance and its selection, edited values and lists persist between dialog openings.
    /// </summary>
    [Export(typeof(IMockAlertScenario))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IntradayTLAScenario : MockAlertScenario, INotifyPropertyChanged
    {
        /// <summary>
        /// Each event args object is created once and reused on every raise of its property; the
        /// name string must match the property name for bindings to refresh.
        /// </summary>
        private static PropertyChangedEventArgs SelectedScenarioChangedEventArgs = new PropertyChangedEventArgs("SelectedScenario");
        private static PropertyChangedEventArgs PredefinedAlertScenariosChangedEventArgs = new PropertyChangedEventArgs("PredefinedAlertScenarios");

        private AlertList _selectedScenario;
        /// <summary>
        /// Holds the alert being sent. Generate assigns it before each ProcessAlert call because
        /// ModifyDocument reads every value from this field rather than from a parameter.
        /// </summary>
        private MockAlert _currentAlert;
        private List<AlertList> _predefinedAlertScenarios;

        /// <summary>
        /// Raises a change notification on every assignment, even of the same list, which is how
        /// ResetScenarios gets bound views to pick up the rebuilt list.
        /// </summary>
        public List<AlertList> PredefinedAlertScenarios
        {
            get { return _predefinedAlertScenarios; }
            set
            {
                _predefinedAlertScenarios = value;
                RaisePropertyChanged(PredefinedAlertScenariosChangedEventArgs);
            }
        }

        /// <summary>
        /// Notifies only when the reference changes, so assigning the list already selected raises
        /// nothing.
        /// </summary>
        public AlertList SelectedScenario
        {
            get { return _selectedScenario; }
            set
            {
                if (_selectedScenario != value)
                {
                    _selectedScenario = value;
                    RaisePropertyChanged(SelectedScenarioChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Pause after each alert in Generate, in seconds; zero or a negative value means no pause,
        /// and the constructor default of 5 becomes a 5000 ms sleep.
        /// </summary>
        public int SecondsBetweenAlerts
        {
            get;
            set;
        }

        /// <summary>
        /// AccountNumber, Cusip and AccountType are dialog edit values and reach alerts only
        /// through SetValues.
        /// </summary>
        public string AccountNumber
        {
            get;
            set;
        }

        public string Cusip
        {
            get;
            set;
        }

        public string AccountType
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a new list on every read; these three strings are the only account types
        /// ModifyDocument maps to a code, and any other value is written as an empty code.
        /// </summary>
        public List<string> AvailableAccountTypes
        {
            get
            {
                return new List<string>() { "Cash", "Margin", "Short" };
            }
        }

        /// <summary>
        /// Both commands are assigned in the constructor and wrap methods that ignore their string
        /// argument.
        /// </summary>
        public ICommand SetValuesCommand
        {
            get;
            set;
        }

        public ICommand ResetScenariosCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Copies the three edit values onto every alert of the selected list. Alert objects are
        /// shared between predefined lists, so values set while one scenario is selected also
        /// appear in every other list holding the same alert until ResetScenarios rebuilds them.
        /// </summary>
        void SetValues(string dummyVal)
        {
            if (SelectedScenario == null)
            {
                return;
            }

            foreach (MockAlert alert in SelectedScenario.Alerts)
            {
                alert.AccountNumber = AccountNumber;
                alert.AccountType = AccountType;
                alert.Cusip = Cusip;
            }
        }

        /// <summary>
        /// Throws away all edits by building new alert objects and a new list.
        /// </summary>
        void ResetScenarios(string dummyVal)
        {
            // Clearing the selection first keeps it from pointing at a list that is no longer
            // offered.
            SelectedScenario = null;
            // Empties the old list object itself, so any other holder of that reference sees it
            // empty too; the change notification comes from the setter on the next line, since
            // List does not notify.
            PredefinedAlertScenarios.Clear();
            PredefinedAlertScenarios = InitializePredefinedAlertScenarios();
        }

        public IntradayTLAScenario()
        {
            Name = "Intraday TLA";

            // The lists are built before the commands and defaults; SelectedScenario stays null
            // until the user picks one.
            PredefinedAlertScenarios = InitializePredefinedAlertScenarios();

            SetValuesCommand = new RelayCommand<string>(SetValues);
            ResetScenariosCommand = new RelayCommand<string>(ResetScenarios);

            //Setting default values
            AccountNumber = "X12527050";
            Cusip = "00507V109";
            // These defaults reach alerts only when SetValuesCommand runs; AccountType Margin then
            // becomes code 2 in ModifyDocument.
            AccountType = "Margin";
            SecondsBetweenAlerts = 5;
        }

        /// <summary>
        /// Shows the setup dialog bound to this instance and reports through onClosed whether the
        /// user confirmed.
        /// </summary>
        public override void GetScenarioInformation(Action<bool> onClosed)
        {
            var dialog = new IntradayTLADialog();
            dialog.DataContext = this;

            // The handler is attached before ShowDialog so it is in place when the dialog closes,
            // and it captures dialog to read the result.
            dialog.Closed += (sender, eventArgs) =>    //using a lambda function to get access to the dialog scope
            {
                // DialogResult is a nullable bool; only true counts as confirmed, while false or
                // no result both pass false.
                onClosed(dialog.DialogResult == true);
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Sends the selected list in order and blocks the calling thread during pauses;
        /// SelectedScenario must not be null here. Example: a 4-alert list with
        /// SecondsBetweenAlerts 5 takes about 20 seconds, because a pause follows every alert,
        /// including the last.
        /// </summary>
        public override void Generate()
        {
            foreach (var alert in SelectedScenario.Alerts)
            {
                _currentAlert = alert;

                // Only these two types produce a message; an alert of any other type sends nothing
                // but still waits the pause.
                if ("CBUPD".Equals(_currentAlert.AlertType))
                {
                    ProcessAlert("CBUPDAlert.xml");
                }
                else if ("SPPOS".Equals(_currentAlert.AlertType))
                {
                    ProcessAlert("SPPOSAlert.xml");
                }

                if (this.SecondsBetweenAlerts > 0)
                {
                    System.Threading.Thread.Sleep(this.SecondsBetweenAlerts * 1000);
                }
            }
        }

        /// <summary>
        /// Fills a loaded template from _currentAlert. Both types get the same header, and their
        /// detail elements differ. Each named element must exist, since XElement.Element returns
        /// null for a missing one and the next access would throw.
        /// </summary>
        protected override void ModifyDocument(XDocument xd)
        {
            //Set message ID and timestamps
            DateTime currentTime = DateTime.Now;
            // The pattern gives a 24-hour year-month-day-hour.minute.second stamp with six
            // fractional-second digits; the message id and the publisher stamp share currentTime,
            // so they match.
            string messageID = string.Format("MF.SPPOS.{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);
            string alertPublisherTimeStamp = string.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);
            string inpiUpdateTimestamp = string.Empty;

            // A missing InpiTimestamp is written as an empty element instead of failing.
            if (_currentAlert.InpiTimestamp != null)
            {
                inpiUpdateTimestamp = string.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", _currentAlert.InpiTimestamp.Value);
            }
            // UpdateTimestamp is read without a check, so each alert reaching here needs one;
            // every typed predefined alert sets it.
            string updateTimestamp = string.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", _currentAlert.UpdateTimestamp.Value);

            //Set account type to its integer code
            string accountTypeValue = string.Empty;
            // Maps the account type by exact, case-sensitive match: Cash to 1, Margin to 2, Short
            // to 3; anything else, including no value or "cash", leaves the code empty.
            if ("Cash".Equals(_currentAlert.AccountType))
            {
                accountTypeValue = "1";
            }
            else if ("Margin".Equals(_currentAlert.AccountType))
            {
                accountTypeValue = "2";
            }
            else if ("Short".Equals(_currentAlert.AccountType))
            {
                accountTypeValue = "3";
            }

            if ("CBUPD".Equals(_currentAlert.AlertType))
            {
                //Set header elements
                XElement messageHeader = xd.Element("ALERT").Element("MSG_HDR");
                // Besides the shared fields, this type carries RecalcStatCode, both cost values
                // and both timestamps, and its quantity goes in TRANSACTION_AMOUNT_IN_SHARES.
                XElement messageDetail = xd.Element("ALERT").Element("MSG_DETAIL");
                messageHeader.Element("MSG_ID").Value = messageID;
                messageHeader.Element("ALERT_PUBLISHER_TMST").Value = alertPublisherTimeStamp;

                //Set detail elements
                messageDetail.Element("ACCOUNT_NUM").Value = _currentAlert.AccountNumber;
                messageDetail.Element("TRANSACTION_AMOUNT_IN_SHARES").Value = _currentAlert.Quantity.ToString();
                messageDetail.Element("CUSIP").Value = _currentAlert.Cusip;
                messageDetail.Element("ACCT_TY_C").Value = accountTypeValue;
                messageDetail.Element("RECALC_STAT_C").Value = _currentAlert.RecalcStatCode;
                // Invariant culture keeps a point as the decimal separator whatever the machine
                // locale, so 10.5 stays 10.5 rather than 10,5; both cost values must be set, as
                // every predefined alert of this type does.
                messageDetail.Element("COST_A").Value = _currentAlert.CostBasis.Value.ToString(CultureInfo.InvariantCulture);
                messageDetail.Element("COST_PER_SHR").Value = _currentAlert.CostPerShare.Value.ToString(CultureInfo.InvariantCulture);
                messageDetail.Element("INPI_UPDT_TMST").Value = inpiUpdateTimestamp;
                messageDetail.Element("UPDT_TIMESTMP").Value = updateTimestamp;
            }
            else if ("SPPOS".Equals(_currentAlert.AlertType))
            {
                //Set header elements
                XElement messageHeader = xd.Element("ALERT").Element("MSG_HDR");
                // This type writes a smaller detail set, with the quantity in TRADING_QTY and no
                // cost, status or Inpi values.
                XElement messageDetail = xd.Element("ALERT").Element("MSG_DETAIL");
                messageHeader.Element("MSG_ID").Value = messageID;
                messageHeader.Element("ALERT_PUBLISHER_TMST").Value = alertPublisherTimeStamp;

                //Set detail elements
                messageDetail.Element("ACCOUNT_NUM").Value = _currentAlert.AccountNumber;
                messageDetail.Element("CUSIP").Value = _currentAlert.Cusip;
                messageDetail.Element("ACCT_TY_C").Value = accountTypeValue;
                messageDetail.Element("UPDT_TIMESTMP").Value = updateTimestamp;
                messageDetail.Element("TRADING_QTY").Value = _currentAlert.Quantity.ToString();
            }
        }

        /// <summary>
        /// Builds a new set of 24 alert lists on every call; the constructor and ResetScenarios
        /// both rely on it.
        /// </summary>
        private List<AlertList> InitializePredefinedAlertScenarios()
        {
            List<AlertList> alertScenarios = new List<AlertList>();

            // Four times about one minute apart, each from its own clock read, so each gap is a
            // minute plus the short time between the reads.
            DateTime timestamp1 = DateTime.Now;
            DateTime timestamp2 = DateTime.Now.AddMinutes(1);
            DateTime timestamp3 = DateTime.Now.AddMinutes(2);
            DateTime timestamp4 = DateTime.Now.AddMinutes(3);

            // Each alert object here is reused in several lists below, so a change to one shows in
            // all lists holding it.
            MockAlert SPPOSAlert100 = new MockAlert() { AlertType = "SPPOS", Quantity = 100, UpdateTimestamp = timestamp1 };
            MockAlert SPPOSAlert200 = new MockAlert() { AlertType = "SPPOS", Quantity = 200, UpdateTimestamp = timestamp1 };
            MockAlert SPPOSAlert200T2 = new MockAlert() { AlertType = "SPPOS", Quantity = 200, UpdateTimestamp = timestamp2 };
            MockAlert SPPOSAlert200T3 = new MockAlert() { AlertType = "SPPOS", Quantity = 200, UpdateTimestamp = timestamp3 };
            MockAlert SPPOSAlert100T4 = new MockAlert() { AlertType = "SPPOS", Quantity = 100, UpdateTimestamp = timestamp4 };
            MockAlert SPPOSAlert300T3 = new MockAlert() { AlertType = "SPPOS", Quantity = 300, UpdateTimestamp = timestamp3 };
            MockAlert SPPOSAlert300T4 = new MockAlert() { AlertType = "SPPOS", Quantity = 300, UpdateTimestamp = timestamp4 };

            // CostBasis always equals Quantity times CostPerShare in these alerts, for example 200
            // shares at 10 give 2000.
            MockAlert CBUPD100R0T1T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 100, UpdateTimestamp = timestamp1, InpiTimestamp = timestamp1, CostBasis = 1000, CostPerShare = 10, RecalcStatCode = "0" };
            MockAlert CBUPD100R2T1T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 100, UpdateTimestamp = timestamp1, InpiTimestamp = timestamp1, CostBasis = 1000, CostPerShare = 10, RecalcStatCode = "2" };
            MockAlert CBUPD200R0T2T2 = new MockAlert() { AlertType = "CBUPD", Quantity = 200, UpdateTimestamp = timestamp2, InpiTimestamp = timestamp2, CostBasis = 2000, CostPerShare = 10, RecalcStatCode = "0" };
            MockAlert CBUPD200R2T2T2 = new MockAlert() { AlertType = "CBUPD", Quantity = 200, UpdateTimestamp = timestamp2, InpiTimestamp = timestamp2, CostBasis = 2000, CostPerShare = 10, RecalcStatCode = "2" };
            MockAlert CBUPD100R0T2T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 100, UpdateTimestamp = timestamp2, InpiTimestamp = timestamp1, CostBasis = 1000, CostPerShare = 10, RecalcStatCode = "0" };
            MockAlert CBUPD100R2T2T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 100, UpdateTimestamp = timestamp2, InpiTimestamp = timestamp1, CostBasis = 1000, CostPerShare = 10, RecalcStatCode = "2" };
            MockAlert CBUPD200R0T3T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 200, UpdateTimestamp = timestamp3, InpiTimestamp = timestamp1, CostBasis = 2000, CostPerShare = 10, RecalcStatCode = "0" };
            MockAlert CBUPD200R2T3T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 200, UpdateTimestamp = timestamp3, InpiTimestamp = timestamp1, CostBasis = 2000, CostPerShare = 10, RecalcStatCode = "2" };
            MockAlert CBUPD200R0T1T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 200, UpdateTimestamp = timestamp1, InpiTimestamp = timestamp1, CostBasis = 2000, CostPerShare = 10, RecalcStatCode = "0" };
            MockAlert CBUPD200R2T1T1 = new MockAlert() { AlertType = "CBUPD", Quantity = 200, UpdateTimestamp = timestamp1, InpiTimestamp = timestamp1, CostBasis = 2000, CostPerShare = 10, RecalcStatCode = "2" };
            MockAlert CBUPD300R0T4T3 = new MockAlert() { AlertType = "CBUPD", Quantity = 300, UpdateTimestamp = timestamp4, InpiTimestamp = timestamp3, CostBasis = 3000, CostPerShare = 10, RecalcStatCode = "0" };

            // The first six lists hold only default-constructed alerts, one to six of them.
            AlertList scenario1 = new AlertList() { Name = "1 empty alert", Alerts = new List<MockAlert>() { new MockAlert() } };
            AlertList scenario2 = new AlertList() { Name = "2 empty alerts", Alerts = new List<MockAlert>() { new MockAlert(), new MockAlert() } };
            AlertList scenario3 = new AlertList() { Name = "3 empty alerts", Alerts = new List<MockAlert>() { new MockAlert(), new MockAlert(), new MockAlert() } };
            AlertList scenario4 = new AlertList() { Name = "4 empty alerts", Alerts = new List<MockAlert>() { new MockAlert(), new MockAlert(), new MockAlert(), new MockAlert() } };
            AlertList scenario5 = new AlertList() { Name = "5 empty alerts", Alerts = new List<MockAlert>() { new MockAlert(), new MockAlert(), new MockAlert(), new MockAlert(), new MockAlert() } };
            AlertList scenario6 = new AlertList() { Name = "6 empty alerts", Alerts = new List<MockAlert>() { new MockAlert(), new MockAlert(), new MockAlert(), new MockAlert(), new MockAlert(), new MockAlert() } };
            // Order within a list is the order Generate sends the alerts; several lists hold the
            // same alerts in another order or with different timestamps.
            AlertList scenario7 = new AlertList() { Name = "Basic Scenario", Alerts = new List<MockAlert>() { SPPOSAlert100, CBUPD100R0T1T1 } };
            AlertList scenario8 = new AlertList() { Name = "CBUPD -> SPPOS", Alerts = new List<MockAlert>() { CBUPD100R0T1T1, SPPOSAlert100 } };
            AlertList scenario9 = new AlertList() { Name = "SPPOS -> CBUPD - Timestamp mismatch", Alerts = new List<MockAlert>() { SPPOSAlert100, CBUPD200R0T2T2 } };
            AlertList scenario10 = new AlertList() { Name = "One SPPOS", Alerts = new List<MockAlert>() { SPPOSAlert100 } };
            AlertList scenario11 = new AlertList() { Name = "Kim & Lee - Recalc = 2 or 3 - Scenario 1", Alerts = new List<MockAlert>() { SPPOSAlert100, CBUPD100R2T1T1, SPPOSAlert200T2, CBUPD200R2T2T2 } };
            AlertList scenario12 = new AlertList() { Name = "Kim & Lee - Recalc = 2 or 3 - Scenario 2", Alerts = new List<MockAlert>() { CBUPD100R2T1T1, SPPOSAlert100, SPPOSAlert200T2, CBUPD200R2T2T2 } };
            AlertList scenario13 = new AlertList() { Name = "Kim & Lee - Recalc = 2 or 3 - Scenario 3", Alerts = new List<MockAlert>() { CBUPD100R2T1T1, SPPOSAlert100T4 } };
            AlertList scenario14 = new AlertList() { Name = "Kim & Lee - Recalc = 2 or 3 - Scenario 4", Alerts = new List<MockAlert>() { SPPOSAlert100, CBUPD200R2T3T1, SPPOSAlert200T2, CBUPD100R2T2T1 } };
            AlertList scenario15 = new AlertList() { Name = "Kim & Lee - Recalc = 2 or 3 - Scenario 5", Alerts = new List<MockAlert>() { SPPOSAlert200, CBUPD100R2T2T1, CBUPD200R2T1T1, SPPOSAlert100T4 } };
            AlertList scenario16 = new AlertList() { Name = "Kim & Lee - Recalc = 2 or 3 - Scenario 6", Alerts = new List<MockAlert>() { CBUPD100R2T1T1, CBUPD200R2T2T2 } };
            AlertList scenario17 = new AlertList() { Name = "Kim & Lee - Recalc = 0 - Scenario 1", Alerts = new List<MockAlert>() { SPPOSAlert100, CBUPD100R0T1T1, SPPOSAlert200T2, CBUPD200R0T2T2 } };
            AlertList scenario18 = new AlertList() { Name = "Kim & Lee - Recalc = 0 - Scenario 2", Alerts = new List<MockAlert>() { CBUPD100R0T1T1, SPPOSAlert100, SPPOSAlert200T2, CBUPD200R0T2T2 } };
            AlertList scenario19 = new AlertList() { Name = "Kim & Lee - Recalc = 0 - Scenario 3", Alerts = new List<MockAlert>() { CBUPD100R0T1T1, SPPOSAlert100T4 } };
            AlertList scenario20 = new AlertList() { Name = "Kim & Lee - Recalc = 0 - Scenario 4", Alerts = new List<MockAlert>() { SPPOSAlert100, CBUPD200R0T3T1, SPPOSAlert200T2, CBUPD100R0T2T1 } };
            AlertList scenario21 = new AlertList() { Name = "Kim & Lee - Recalc = 0 - Scenario 5", Alerts = new List<MockAlert>() { SPPOSAlert200, CBUPD100R0T2T1, CBUPD200R0T1T1, SPPOSAlert100T4 } };
            AlertList scenario22 = new AlertList() { Name = "Kim & Lee - Recalc = 0 - Scenario 6", Alerts = new List<MockAlert>() { CBUPD100R0T1T1, CBUPD200R0T2T2 } };
            AlertList scenario23 = new AlertList() { Name = "Three SPPOS, one CBUPD", Alerts = new List<MockAlert>() { SPPOSAlert100, SPPOSAlert200T2, SPPOSAlert300T3, CBUPD300R0T4T3 } };
            AlertList scenario24 = new AlertList() { Name = "Three SPPOS, one CBUPD (out of order)", Alerts = new List<MockAlert>() { SPPOSAlert100, SPPOSAlert200T3, CBUPD300R0T4T3, SPPOSAlert300T4 } };

            alertScenarios.Add(scenario1);
            alertScenarios.Add(scenario2);
            alertScenarios.Add(scenario3);
            alertScenarios.Add(scenario4);
            alertScenarios.Add(scenario5);
            alertScenarios.Add(scenario6);
            alertScenarios.Add(scenario7);
            alertScenarios.Add(scenario8);
            alertScenarios.Add(scenario9);
            alertScenarios.Add(scenario10);
            alertScenarios.Add(scenario11);
            alertScenarios.Add(scenario12);
            alertScenarios.Add(scenario13);
            alertScenarios.Add(scenario14);
            alertScenarios.Add(scenario15);
            alertScenarios.Add(scenario16);
            alertScenarios.Add(scenario17);
            alertScenarios.Add(scenario18);
            alertScenarios.Add(scenario19);
            alertScenarios.Add(scenario20);
            alertScenarios.Add(scenario21);
            alertScenarios.Add(scenario22);
            alertScenarios.Add(scenario23);
            alertScenarios.Add(scenario24);

            // The order of the Add calls above is the order the lists appear in
            // PredefinedAlertScenarios.
            return alertScenarios;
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
            // Copying the delegate to a local before the null check means a handler removed by
            // another thread between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion Notifiable Properties
    }
}
