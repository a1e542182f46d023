/*
 * A bindable alert record built on ObservableObject, in which AccountNumber, Cusip and AccountType
 * raise a change notification only when the assigned value differs. The other data properties are
 * plain auto-properties that notify nothing. The Available lists supply fixed choice values, and
 * AlertList groups alerts under a name.
 */
using Tellevex.Kali.Common.PAL;
using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    public class MockAlert : ObservableObject
    {
        public string AlertType {get;set;}

        private string _accountNumber;
        public string AccountNumber
        {
            get
            {
                return _accountNumber;
            }
            set
            {
                // String inequality compares by value, so assigning an equal string or null over
                // null raises nothing.
                if (_accountNumber != value)
                {
                    _accountNumber = value;
                    RaisePropertyChanged("AccountNumber");
                }
            }
        }

        private string _cusip;
        public string Cusip
        {
            get
            {
                return _cusip;
            }
            set
            {
                if (_cusip != value)
                {
                    _cusip = value;
                    RaisePropertyChanged("Cusip");
                }
            }
        }

        private string _accountType;
        public string AccountType
        {
            get
            {
                return _accountType;
            }
            set
            {
                if (_accountType != value)
                {
                    _accountType = value;
                    RaisePropertyChanged("AccountType");
                }
            }
        }

        /// <summary>
        /// These auto-properties raise no change notification, so bindings won't see updates made
        /// to them in code.
        /// </summary>
        public int Quantity { get; set; }
        public DateTime? UpdateTimestamp { get; set; }
        public DateTime? InpiTimestamp { get; set; }
        public Double? CostBasis { get; set; }
        public Double? CostPerShare { get; set; }
        public string RecalcStatCode { get; set; }

        public List<string> AvailableAlertTypes
        {
            // Each read builds a new list, so edits to a returned list are lost and no two reads
            // share an instance.
            get { return new List<string> { "SPPOS", "CBUPD" }; }
        }

        public List<string> AvailableAccountTypes
        {
            get{return new List<string>{"Cash","Margin","Short"};}
        }

        public List<string> AvailableRecalcStatusCodes
        {
            // The codes are strings to match the type of RecalcStatCode.
            get { return new List<string> { "0", "1", "2", "3" }; }
        }

        public bool IsSelected { get; set; }
    }

    public class AlertList
    {
        public string Name {get;set;}
        public List<MockAlert> Alerts {get;set;}
    }
}
