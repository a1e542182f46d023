using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// One leg of a multi-leg option order: action, quantity, call or put, expiration and strike
    /// (with the strikes offered for the chosen expiration), and the option contract they pick.
    /// An equity leg (covered call) has no option contract.
    /// </summary>
    public class MLOTradeLeg : ValidatingObservableObject
    {
        private readonly ObservableCollection<string> _availableStrikes = new ObservableCollection<string>();

        public ObservableCollection<string> AvailableStrikes
        {
            get { return _availableStrikes; }
        }

        private Trade.TradeActionItem _action;
        public Trade.TradeActionItem Action { get { return _action; } set { if (_action != value) { _action = value; RaisePropertyChanged("Action"); } } }

        private int _quantity;
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                var changed = _quantity != value;
                _quantity = value;
                // The ticket hands in its quantity rule; a leg whose quantity it rejects shows the error.
                if (ValidateQuantity != null && !ValidateQuantity(this))
                {
                    SetError("Quantity", QuantityErrorText);
                }
                else
                {
                    ClearError("Quantity");
                }
                if (changed)
                {
                    RaisePropertyChanged("Quantity");
                }
            }
        }

        private const string QuantityErrorText = "Please enter a valid quantity";

        private string _callPut;
        public string CallPut { get { return _callPut; } set { if (_callPut != value) { _callPut = value; RaisePropertyChanged("CallPut"); } } }

        private DateTime? _expirationDate;
        public DateTime? ExpirationDate { get { return _expirationDate; } set { if (_expirationDate != value) { _expirationDate = value; RaisePropertyChanged("ExpirationDate"); } } }

        private string _strike;
        public string Strike { get { return _strike; } set { if (_strike != value) { _strike = value; RaisePropertyChanged("Strike"); } } }

        private OptionLeg _optionLeg;
        public OptionLeg OptionLeg { get { return _optionLeg; } set { if (_optionLeg != value) { _optionLeg = value; RaisePropertyChanged("OptionLeg"); } } }

        private List<Trade.TradeActionItem> _tradeActions;
        public List<Trade.TradeActionItem> TradeActions { get { return _tradeActions; } set { if (_tradeActions != value) { _tradeActions = value; RaisePropertyChanged("TradeActions"); } } }

        public Func<MLOTradeLeg, bool> ValidateQuantity { get; set; }

        private string _symbol;
        public string Symbol { get { return _symbol; } set { if (_symbol != value) { _symbol = value; RaisePropertyChanged("Symbol"); } } }

        /// <summary>A leg is complete once it has an action, a quantity and (unless it is the equity leg) its contract.</summary>
        public bool IsCompleteLeg
        {
            get { return Action != null && Quantity > 0 && (IsEquityLeg || OptionLeg != null); }
        }

        /// <summary>Raises the leg's choices again, so the ticket re-reads a leg it has reset.</summary>
        public void UdpateLegInfo()
        {
            foreach (var name in new[] { "Action", "Quantity", "CallPut", "ExpirationDate", "Strike", "OptionLeg" })
            {
                RaisePropertyChanged(name);
            }
        }

        private int _legIndex;
        public int LegIndex { get { return _legIndex; } set { if (_legIndex != value) { _legIndex = value; RaisePropertyChanged("LegIndex"); } } }

        private bool _canChangeCallPut;
        public bool CanChangeCallPut { get { return _canChangeCallPut; } set { if (_canChangeCallPut != value) { _canChangeCallPut = value; RaisePropertyChanged("CanChangeCallPut"); } } }

        private bool _isEquityLeg;
        public bool IsEquityLeg { get { return _isEquityLeg; } set { if (_isEquityLeg != value) { _isEquityLeg = value; RaisePropertyChanged("IsEquityLeg"); } } }

        private string _cusip;
        public string Cusip { get { return _cusip; } set { if (_cusip != value) { _cusip = value; RaisePropertyChanged("Cusip"); } } }
    }
}
