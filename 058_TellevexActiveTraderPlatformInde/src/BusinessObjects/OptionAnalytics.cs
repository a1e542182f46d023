/*
 * Holds the figures returned for one option contract as bindable properties: greeks, implied
 * volatility, theoretical price and P/L, and probability of profit. Every property except Quantity
 * raises a change notification through the inherited RaisePropertyChanged. Each of those setters
 * returns early when the new value equals the stored one, so assigning an identical result again
 * raises nothing.
 */
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class OptionAnalytics : ObservableObject
    {
        private string _contract;
        private double _delta;
        private double _gamma;
        private double _theta;
        private double _vega;
        private double _rho;
        /// <summary>
        /// Nullable, so a missing figure can be held as null; under the lifted == operator null
        /// equals null, so assigning null repeatedly raises no notification.
        /// </summary>
        private double? _impliedVolatility;
        private double _theoPrice;
        private double? _probProfit;
        private double _theoPL;

        public string Contract
        {
            get { return this._contract; }
            set
            {
                if (_contract == value) { return; }
                _contract = value;
                RaisePropertyChanged("Contract");
            }
        }
        public double Delta
        {
            get { return this._delta; }
            set
            {
                // Under ==, NaN never equals NaN, so assigning NaN again still raises Delta; the
                // same holds for every double setter in this class.
                if (_delta == value) { return; }
                _delta = value;
                RaisePropertyChanged("Delta");
            }
        }
        public double Gamma
        {
            get { return this._gamma; }
            set
            {
                if (_gamma == value) { return; }
                _gamma = value;
                RaisePropertyChanged("Gamma");
            }
        }
        public double Theta
        {
            get { return this._theta; }
            set
            {
                if (_theta == value) { return; }
                _theta = value;
                RaisePropertyChanged("Theta");
            }
        }
        public double Vega
        {
            get { return this._vega; }
            set
            {
                if (_vega == value) { return; }
                _vega = value;
                RaisePropertyChanged("Vega");
            }
        }
        public double Rho
        {
            get { return this._rho; }
            set
            {
                if (_rho == value) { return; }
                _rho = value;
                RaisePropertyChanged("Rho");
            }
        }
        public double? ImpliedVolatility
        {
            get { return this._impliedVolatility; }
            set
            {
                if (_impliedVolatility == value) { return; }
                _impliedVolatility = value;
                RaisePropertyChanged("ImpliedVolatility");
            }
        }
        public double TheoPrice
        {
            get { return this._theoPrice; }
            set
            {
                if (_theoPrice == value) { return; }
                _theoPrice = value;
                RaisePropertyChanged("TheoPrice");
            }
        }
        public double TheoPL
        {
            get { return this._theoPL; }
            set
            {
                if (_theoPL == value) { return; }
                _theoPL = value;
                RaisePropertyChanged("TheoPL");
            }
        }
        public double? ProbProfit
        {
            get { return this._probProfit; }
            set
            {
                if (_probProfit == value) { return; }
                _probProfit = value;
                RaisePropertyChanged("ProbProfit");
            }
        }

        /// <summary>
        /// Plain auto-property, so changing it raises no notification and bound views are not told
        /// about the new value.
        /// </summary>
        public string Quantity { get; set; }
    }
}
