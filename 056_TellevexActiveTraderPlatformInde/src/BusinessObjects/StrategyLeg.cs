using System;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// One leg of an option strategy as the option summary reports it: the contract (symbol,
    /// expiration, strike, call/put), its account type, the quantity held and its basis. Two legs
    /// are equal when they name the same contract in the same account type with the same quantity.
    /// </summary>
    public class StrategyLeg : ValidatingObservableObject
    {
        private string _symbol;
        private DateTime? _expirationDate;
        private string _strike;
        private string _accountType;
        private string _callPutIndicator;
        private long _quantity;
        private double? _evalPrice;
        private bool _positionNIGO;
        private string _cbaMatchCode;
        private int _legIndex;
        private string _selectedAction;

        public string Symbol
        {
            get { return _symbol; }
            set { if (_symbol != value) { _symbol = value; RaisePropertyChanged("Symbol"); } }
        }

        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set { if (_expirationDate != value) { _expirationDate = value; RaisePropertyChanged("ExpirationDate"); } }
        }

        public string Strike
        {
            get { return _strike; }
            set { if (_strike != value) { _strike = value; RaisePropertyChanged("Strike"); } }
        }

        public string AccountType
        {
            get { return _accountType; }
            set { if (_accountType != value) { _accountType = value; RaisePropertyChanged("AccountType"); } }
        }

        public string CallPutIndicator
        {
            get { return _callPutIndicator; }
            set { if (_callPutIndicator != value) { _callPutIndicator = value; RaisePropertyChanged("CallPutIndicator"); } }
        }

        public long Quantity
        {
            get { return _quantity; }
            set { if (_quantity != value) { _quantity = value; RaisePropertyChanged("Quantity"); } }
        }

        public double? EvalPrice
        {
            get { return _evalPrice; }
            set { if (_evalPrice != value) { _evalPrice = value; RaisePropertyChanged("EvalPrice"); } }
        }

        public bool PositionNIGO
        {
            get { return _positionNIGO; }
            set { if (_positionNIGO != value) { _positionNIGO = value; RaisePropertyChanged("PositionNIGO"); } }
        }

        public string CbaMatchCode
        {
            get { return _cbaMatchCode; }
            set { if (_cbaMatchCode != value) { _cbaMatchCode = value; RaisePropertyChanged("CbaMatchCode"); } }
        }

        /// <summary>
        /// The leg's place in its strategy.
        /// </summary>
        public int LegIndex
        {
            get { return _legIndex; }
            set { if (_legIndex != value) { _legIndex = value; RaisePropertyChanged("LegIndex"); } }
        }

        /// <summary>
        /// The trade action chosen for the leg ("Buy to Open", …).
        /// </summary>
        public string SelectedAction
        {
            get { return _selectedAction; }
            set { if (_selectedAction != value) { _selectedAction = value; RaisePropertyChanged("SelectedAction"); } }
        }

        /// <summary>
        /// Copies every value of the other leg into this one, so views bound to this leg update in
        /// place.
        /// </summary>
        public void CopyFrom(StrategyLeg other)
        {
            if (other == null)
            {
                return;
            }
            Symbol = other.Symbol;
            ExpirationDate = other.ExpirationDate;
            Strike = other.Strike;
            AccountType = other.AccountType;
            CallPutIndicator = other.CallPutIndicator;
            Quantity = other.Quantity;
            EvalPrice = other.EvalPrice;
            PositionNIGO = other.PositionNIGO;
            CbaMatchCode = other.CbaMatchCode;
            LegIndex = other.LegIndex;
            SelectedAction = other.SelectedAction;
        }

        private bool _isSimulated;
        private bool _isCallPutEnabled = true;
        private bool _isActionEnabled = true;
        private double _contractMultiplier;

        /// <summary>The eval price, or NaN when the leg has none.</summary>
        public double DisplayEvalPrice
        {
            get { return EvalPrice ?? double.NaN; }
        }

        /// <summary>The basis the position reported (its eval price); NaN for a simulated leg or a leg without one.</summary>
        public double DisplayBasis
        {
            get { return IsSimulated ? double.NaN : EvalPrice ?? double.NaN; }
        }

        public bool IsSimulated
        {
            get { return _isSimulated; }
            set { if (_isSimulated != value) { _isSimulated = value; RaisePropertyChanged("IsSimulated"); } }
        }

        /// <summary>A stock leg: it names no call or put.</summary>
        public bool IsEquityLeg
        {
            get { return string.IsNullOrEmpty(CallPutIndicator); }
        }

        public bool IsCallPutEnabled
        {
            get { return _isCallPutEnabled; }
            set { if (_isCallPutEnabled != value) { _isCallPutEnabled = value; RaisePropertyChanged("IsCallPutEnabled"); } }
        }

        public bool IsActionEnabled
        {
            get { return _isActionEnabled; }
            set { if (_isActionEnabled != value) { _isActionEnabled = value; RaisePropertyChanged("IsActionEnabled"); } }
        }

        public double ContractMultiplier
        {
            get { return _contractMultiplier; }
            set { if (_contractMultiplier != value) { _contractMultiplier = value; RaisePropertyChanged("ContractMultiplier"); } }
        }

        /// <summary>The strikes offered for the leg's expiration.</summary>
        public ObservableCollection<string> AvailableStrikes { get; } = new ObservableCollection<string>();

        /// <summary>Run when the quantity changes; false leaves the error it set on the leg.</summary>
        public Func<StrategyLeg, bool> ValidateQuantity { get; set; }

        public new void SetError(string propertyName, string error)
        {
            base.SetError(propertyName, error);
        }

        public new void ClearError(string propertyName)
        {
            base.ClearError(propertyName);
        }

        /// <summary>Checks that the simulated leg is filled in: action, quantity, and for an option its expiration, strike and call/put.</summary>
        public bool ValidateFields()
        {
            bool valid = true;
            valid &= Check("SelectedAction", !string.IsNullOrEmpty(SelectedAction), "Select an action");
            valid &= Check("Quantity", Quantity != 0, "Enter a quantity");
            if (valid && ValidateQuantity != null && !ValidateQuantity(this))
            {
                valid = false;
            }
            if (!IsEquityLeg)
            {
                valid &= Check("ExpirationDate", ExpirationDate.HasValue, "Select an expiration date");
                valid &= Check("Strike", !string.IsNullOrEmpty(Strike), "Select a strike");
            }
            return valid;
        }

        private bool Check(string propertyName, bool ok, string error)
        {
            if (ok) { ClearError(propertyName); } else { SetError(propertyName, error); }
            return ok;
        }

        /// <summary>Empties what the user entered for a simulated leg.</summary>
        public void ClearFields()
        {
            SelectedAction = null;
            Quantity = 0;
            EvalPrice = null;
            ExpirationDate = null;
            Strike = null;
            AvailableStrikes.Clear();
        }

        public override bool Equals(object obj)
        {
            StrategyLeg other = obj as StrategyLeg;
            if (other == null)
            {
                return false;
            }
            return string.Equals(Symbol, other.Symbol)
                && ExpirationDate == other.ExpirationDate
                && string.Equals(Strike, other.Strike)
                && string.Equals(AccountType, other.AccountType)
                && string.Equals(CallPutIndicator, other.CallPutIndicator)
                && Quantity == other.Quantity;
        }

        public override int GetHashCode()
        {
            return (Symbol ?? string.Empty).GetHashCode() ^ (Strike ?? string.Empty).GetHashCode()
                ^ ExpirationDate.GetHashCode() ^ Quantity.GetHashCode();
        }
    }
}
