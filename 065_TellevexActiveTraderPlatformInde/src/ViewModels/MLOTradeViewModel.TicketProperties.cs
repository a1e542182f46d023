/*
 * Holds the bindable ticket state that the other part of the view model fills: expiration dates,
 * call/put choices, net bid, ask and amount, the dialog result and the Trade being edited. The leg
 * limit here also gates AddLeg and the add command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The state of the multi-leg ticket that its other parts read and the view binds to: the legs'
    /// order, the net prices, the symbol and the choices offered.
    /// </summary>
    public partial class MLOTradeViewModel
    {
        /// <summary>
        /// OnOptionChainReceived adds one entry for each expiration in the chain, in ascending
        /// order.
        /// </summary>
        private readonly ObservableCollection<DateTime?> _expirationDates = new ObservableCollection<DateTime?>();
        /// <summary>
        /// These match the CallValue and PutValue strings that SeedTicket maps "C" and "P" to.
        /// </summary>
        private readonly List<string> _callPuts = new List<string> { "Call", "Put" };
        private string _symbolWithNoExchangeCode;
        private double? _netAsk;
        private double? _netBid;
        private double? _netAmount;
        private bool _dialogResult;
        private Trade _tradeItem;

        /// <summary>The most legs an order takes (ACTION_1 to ACTION_4 of the request).</summary>
        private const int MaxLegs = 4;

        /// <summary>
        /// False at four legs, which disables AddLegsCommand.
        /// </summary>
        public bool CanAddLegs
        {
            get { return TradeLegs != null && TradeLegs.Count < MaxLegs; }
        }

        public ICommand RemoveLegsCommand { get; private set; }

        public ICommand AddLegsCommand { get; private set; }

        public ObservableCollection<DateTime?> ExpirationDates
        {
            get { return _expirationDates; }
        }

        public List<string> CallPuts
        {
            get { return _callPuts; }
        }

        public string SymbolWithNoExchangeCode
        {
            get { return _symbolWithNoExchangeCode; }
            set
            {
                _symbolWithNoExchangeCode = value;
                RaisePropertyChanged("SymbolWithNoExchangeCode");
            }
        }


        /// <summary>
        /// Setters do not compare values, so every assignment notifies; Mid is re-raised from these
        /// changes.
        /// </summary>
        public double? NetAsk
        {
            get { return _netAsk; }
            set
            {
                _netAsk = value;
                RaisePropertyChanged("NetAsk");
            }
        }

        public double? NetBid
        {
            get { return _netBid; }
            set
            {
                _netBid = value;
                RaisePropertyChanged("NetBid");
            }
        }

        public double? NetAmount
        {
            get { return _netAmount; }
            set
            {
                _netAmount = value;
                RaisePropertyChanged("NetAmount");
            }
        }

        public bool DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        /// <summary>
        /// The constructor's TradeItem_PropertyChanged subscription is on the Trade it created;
        /// this setter does not subscribe a Trade assigned here.
        /// </summary>
        public Trade TradeItem
        {
            get { return _tradeItem; }
            set
            {
                _tradeItem = value;
                RaisePropertyChanged("TradeItem");
            }
        }
    }
}
