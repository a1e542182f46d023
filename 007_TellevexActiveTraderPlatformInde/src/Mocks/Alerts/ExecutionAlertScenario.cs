/*
 * Produces a run of mock execution alerts for one order, each an XML message giving how much of
 * the order has filled so far. Generate builds the shared _sequenceNumbers list, then calls
 * ProcessAlert with the ExecutionAlert.xml template once per execution, pausing Delay milliseconds
 * after each call. ModifyDocument overrides the base document hook: it stamps the order fields
 * into the message and consumes the head of that list. The list must therefore be built before
 * ModifyDocument runs, and it holds one entry per message still to be filled.
 * GetScenarioInformation lets a user edit these properties through a dialog bound to this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;

using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    /// <summary>
    /// The Shared creation policy gives one instance per MEF container, so edited property values
    /// carry over from one run to the next.
    /// </summary>
    [Export(typeof(IMockAlertScenario))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class ExecutionAlertScenario : MockAlertScenario, INotifyPropertyChanged
    {
        #region Public Data

        public string AccountNumber { get; set; }
        public string OrderNumber { get; set; }
        public string Symbol { get; set; }
        /// <summary>
        /// ORIGINAL_QTY is NumberExecutions times this value; with the defaults that is 5 * 20 =
        /// 100.
        /// </summary>
        public double QuantityPerExecution { get; set; }
        public int NumberExecutions { get; set; }
        public bool OutOfOrder { get; set; }
        /// <summary>
        /// Milliseconds passed to Thread.Sleep; the constructor does not set it, so it starts at 0.
        /// </summary>
        public int Delay { get; set; }
        public bool FullRequestIndicator { get; set; }

        private bool _includeAvgPrice;
        private static PropertyChangedEventArgs IncludeAvgPriceChangedEventArgs = new PropertyChangedEventArgs("IncludeAvgPrice");

        /// <summary>
        /// Among these properties, only this setter calls RaisePropertyChanged, and it does so even
        /// when the value is unchanged.
        /// </summary>
        public bool IncludeAvgPrice
        {
            get { return _includeAvgPrice; }
            set 
            {
                _includeAvgPrice = value; 

                // Notify other objects that a change was made
               RaisePropertyChanged(IncludeAvgPriceChangedEventArgs);
            }
        }

        /// <summary>
        /// Written to AVG_PRICE only when IncludeAvgPrice is true.
        /// </summary>
        public double AveragePrice { get; set; }

        #endregion

        #region Private Data

        /// <summary>
        /// Null until Generate runs; each ModifyDocument call removes one entry, so a call with the
        /// list null or empty throws.
        /// </summary>
        List<int> _sequenceNumbers;

        #endregion

        #region Constructors...
        public ExecutionAlertScenario()
        {
            Name = "Execution Alert";
            AccountNumber = "X12527050";
            OrderNumber = "J12BBGSB";
            Symbol = "F";
            QuantityPerExecution = 20;
            NumberExecutions = 5;
            OutOfOrder = true;
            IncludeAvgPrice = false;
            AveragePrice = 0;
        }
        #endregion

        #region MockAlertScenario Implementation Members...
        /// <summary>
        /// The list is rebuilt on every run so a new run never reuses numbers left over from an
        /// earlier one; a NumberExecutions of 0 sends nothing.
        /// </summary>
        public override void Generate()
        {
            _sequenceNumbers = CreateSequenceList();

            for (int i = 0; i < NumberExecutions; ++i)
            {
                ProcessAlert("ExecutionAlert.xml");
                // This blocks the calling thread, and it also runs after the last alert.
                Thread.Sleep(Delay);
            }
        }

        public override void GetScenarioInformation(Action<bool> onClosed)
        {
            ExecutionAlertDialog Dialog = new ExecutionAlertDialog();
            Dialog.DataContext = this;
            // The callback receives true only when DialogResult is exactly true; false or null
            // both count as cancelled.
            Dialog.Closed += (sender, eventArgs) => { onClosed(Dialog.DialogResult == true); };
            Dialog.ShowDialog();
        }

        #endregion

        #region Overrides...
        /// <summary>
        /// The head value n means n executions have filled: with a head of 3 and a quantity of 20,
        /// EXECUTED_QTY is 60 of 100 and the status is open. XContainer.Element returns null for a
        /// missing element, so the template must contain every element named here.
        /// </summary>
        protected override void ModifyDocument(XDocument xd)
        {
            // A new GUID makes every message ID unique.
            string messageId = string.Format("MF.EX   .{0}", Guid.NewGuid());
            DateTime currentTime = DateTime.Now;
            string timeStamp = string.Format("{0:yyyy-MM-dd-HH.mm.ss.ffffff}", currentTime);

            xd.Element("ALERT").Element("MSG_HDR").Element("MSG_ID").Value = messageId;
            xd.Element("ALERT").Element("MSG_HDR").Element("ALERT_PUBLISHER_TMST").Value = timeStamp;
            xd.Element("ALERT").Element("MSG_DETAIL").Element("ACCOUNT_NUM").Value = AccountNumber;
            xd.Element("ALERT").Element("MSG_DETAIL").Element("ORDER_NUM").Value = OrderNumber;
            xd.Element("ALERT").Element("MSG_DETAIL").Element("DISP_MSG_SYMBOL").Value = Symbol;
            // Formatting with InvariantCulture keeps '.' as the decimal separator whatever the
            // machine's locale.
            xd.Element("ALERT").Element("MSG_DETAIL").Element("ORIGINAL_QTY").Value = (NumberExecutions * QuantityPerExecution).ToString(CultureInfo.InvariantCulture);
            xd.Element("ALERT").Element("MSG_DETAIL").Element("EXECUTED_QTY").Value = (_sequenceNumbers[0] * QuantityPerExecution).ToString(CultureInfo.InvariantCulture);

            if (IncludeAvgPrice)
            {
                xd.Element("ALERT").Element("MSG_DETAIL").Element("AVG_PRICE").Value = AveragePrice.ToString(CultureInfo.InvariantCulture);
            }            

            // The complete status goes only on the message whose number equals the execution
            // count; out of order, that message is not sent last.
            if (_sequenceNumbers[0] == NumberExecutions)
            {
                xd.Element("ALERT").Element("MSG_DETAIL").Element("ORDER_STATUS").Value = "1"; // Complete
            }
            else
            {
                xd.Element("ALERT").Element("MSG_DETAIL").Element("ORDER_STATUS").Value = "4"; // Open
            }

            if (FullRequestIndicator)
            {
                xd.Element("ALERT").Element("MSG_DETAIL").Element("FULL_REQ_IND").Value = "Y"; // Full
            }
            else
            {
                xd.Element("ALERT").Element("MSG_DETAIL").Element("FULL_REQ_IND").Value = " "; // Not full
            }

            xd.Element("ALERT").Element("MSG_DETAIL").Element("EXEC_SEQ_NUM").Value = _sequenceNumbers[0].ToString();

            // This must come last because every earlier line reads element 0; removing it moves
            // the next number to the head.
            _sequenceNumbers.RemoveAt(0);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// In order, the list is 1..N. Out of order, random draws are retried until each of 1..N
        /// has been added once, which gives a permutation.
        /// </summary>
        private List<int> CreateSequenceList()
        {
            List<int> list = new List<int>();
            Random random = new Random();

            if (OutOfOrder)
            {
                for (var i = 0; i < NumberExecutions; i++)
                {
                    bool added = false;

                    while (!added)
                    {
                        // The upper bound of Random.Next is exclusive, so the draw covers 1..N.
                        int value = random.Next(1, NumberExecutions + 1);

                        if (!list.Contains(value))
                        {
                            list.Add(value);
                            added = true;
                        }
                    }
                }

                // If the permutation ends with N, the last two entries are swapped so the filling
                // execution is not last; [2,4,1,3,5] becomes [2,4,1,5,3]. A single execution stays
                // [1].
                if (NumberExecutions > 1 && list[NumberExecutions - 1] == NumberExecutions)
                {
                    int lastValue = list[NumberExecutions - 1];
                    list[NumberExecutions - 1] = list[NumberExecutions - 2];
                    list[NumberExecutions - 2] = lastValue;
                }
            }
            else
            {
                for (var i = 0; i < NumberExecutions; i++)
                {
                    list.Add(i + 1);
                }
            }

            return list;        
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;  

        private void RaisePropertyChanged(PropertyChangedEventArgs args)  
        {  
            // Take a copy to prevent thread issues  
            PropertyChangedEventHandler handler = PropertyChanged;  
  
            if (handler != null)  
                handler(this, args);  
        }  

    }
}
