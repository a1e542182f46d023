/*
 * Holds the values a probability bar binds to: two prices, three nullable percentages and six
 * price stops. Each property follows one pattern, storing the new value and raising
 * PropertyChanged with its own name only when the value differs, so bindings refresh on real
 * changes alone. Nothing here computes the values; whoever owns the view model sets them.
 */
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public class OptionAnalyticsProbabilityBarViewModel : ObservableObject
    {
        #region Data

        /// <summary>
        /// Being nullable, the percentages can hold no value at all, whereas the prices and stops
        /// start at 0.
        /// </summary>
        private double _price1;
        private double _price2;
        private double? _abovePct;
        private double? _betweenPct;
        private double? _belowPct;
        private double _priceStopA;
        private double _priceStopB;
        private double _priceStopC;
        private double _priceStopD;
        private double _priceStopE;
        private double _priceStopF;

        #endregion

        #region Properties

        public double Price1
        {
            get
            {
                return this._price1;
            }
            set
            {
                // Plain != on double: assigning NaN again still counts as a change, because NaN
                // never equals itself, so the event is raised each time.
                if (this._price1 != value)
                {
                    _price1 = value;
                    // The name string must match the property name exactly, or bound controls will
                    // not refresh.
                    base.RaisePropertyChanged("Price1");
                }
            }
        }

        public double Price2
        {
            get
            {
                return this._price2;
            }
            set
            {
                if (this._price2 != value)
                {
                    _price2 = value;
                    base.RaisePropertyChanged("Price2");
                }
            }
        }

        public double? AbovePct
        {
            get
            {
                return this._abovePct;
            }
            set
            {
                // Lifted comparison on double?: null to null raises nothing, while null to a
                // number or a number to null raises the event.
                if (this._abovePct != value)
                {
                    _abovePct = value;
                    base.RaisePropertyChanged("AbovePct");
                }
            }
        }

        /// <summary>
        /// Setting one percentage does not adjust the other two; no setter keeps the three summing
        /// to any total.
        /// </summary>
        public double? BetweenPct
        {
            get
            {
                return this._betweenPct;
            }
            set
            {
                if (this._betweenPct != value)
                {
                    _betweenPct = value;
                    base.RaisePropertyChanged("BetweenPct");
                }
            }
        }

        public double? BelowPct
        {
            get
            {
                return this._belowPct;
            }
            set
            {
                if (this._belowPct != value)
                {
                    _belowPct = value;
                    base.RaisePropertyChanged("BelowPct");
                }
            }
        }

        /// <summary>
        /// The six stops A to F are independent; no setter orders them or checks one against
        /// another, so any consistency between them is up to the caller.
        /// </summary>
        public double PriceStopA
        {
            get
            {
                return this._priceStopA;
            }
            set
            {
                if (this._priceStopA != value)
                {
                    _priceStopA = value;
                    base.RaisePropertyChanged("PriceStopA");
                }
            }
        }

        public double PriceStopB
        {
            get
            {
                return this._priceStopB;
            }
            set
            {
                if (this._priceStopB != value)
                {
                    _priceStopB = value;
                    base.RaisePropertyChanged("PriceStopB");
                }
            }
        }

        public double PriceStopC
        {
            get
            {
                return this._priceStopC;
            }
            set
            {
                if (this._priceStopC != value)
                {
                    _priceStopC = value;
                    base.RaisePropertyChanged("PriceStopC");
                }
            }
        }

        public double PriceStopD
        {
            get
            {
                return this._priceStopD;
            }
            set
            {
                if (this._priceStopD != value)
                {
                    _priceStopD = value;
                    base.RaisePropertyChanged("PriceStopD");
                }
            }
        }

        public double PriceStopE
        {
            get
            {
                return this._priceStopE;
            }
            set
            {
                if (this._priceStopE != value)
                {
                    _priceStopE = value;
                    base.RaisePropertyChanged("PriceStopE");
                }
            }
        }

        public double PriceStopF
        {
            get
            {
                return this._priceStopF;
            }
            set
            {
                if (this._priceStopF != value)
                {
                    _priceStopF = value;
                    base.RaisePropertyChanged("PriceStopF");
                }
            }
        }

        
        #endregion
    }
}
