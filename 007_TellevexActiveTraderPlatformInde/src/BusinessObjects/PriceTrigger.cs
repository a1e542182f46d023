/*
 * Observable model of one price alert trigger, created either empty or from an
 * AlertSubscriptionConfirmation. A static map turns the confirmation's type code into a
 * PriceTriggerOperators value, and unknown codes leave the operator null. Every setter returns
 * early when the new value equals the current one, so notifications fire only on real changes. The
 * confirmation constructor writes the backing fields directly and never sets Currency or Status.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;

    using Tellevex.Kali.Common.PAL;

    public class PriceTrigger : ObservableObject
    {
        private const string PropertyNamePrice = "Price";

        private const string PropertyNameSymbol = "Symbol";

        private const string PropertyNameCurrency = "Currency";

        private const string PropertyNameTriggerId = "TriggerId";

        private const string PropertyNameStatus = "Status";

        private const string PropertyNamePriceTriggerOperator = "PriceTriggerOperator";

        private double _price;

        private string _symbol;

        private PriceTriggerOperators? _priceTriggerOperator;

        private string _currency;

        private string _triggerId;

        private string _status;

        /// <summary>
        /// Filled once by the static constructor and shared by all instances. Its keys are the same
        /// codes listed in SetAlertHelper. Matching uses the default string comparer, so it is
        /// case-sensitive: "GT" finds nothing.
        /// </summary>
        private static IDictionary<string, PriceTriggerOperators> _typeToOperatorMap;

        static PriceTrigger()
        {
            _typeToOperatorMap = new Dictionary<string, PriceTriggerOperators>
            {
                                {
                                    "gt", PriceTriggerOperators.GreaterThan
                                }, {
                                    "lt", PriceTriggerOperators.LessThan
                                }, {
                                    "gt_perc", PriceTriggerOperators.GreaterThanPercent
                                }, {
                                    "lt_perc", PriceTriggerOperators.LessThanPercent
                                }, {
                                    "trgr_52wk_hi_lo", PriceTriggerOperators.FiftyTwoWeekHighLow
                                }, {
                                    "trgr_20mva_prc", PriceTriggerOperators.TwentyDayMovingAverage
                                }, {
                                    "trgr_50mva_prc", PriceTriggerOperators.FiftyDayMovingAverage
                                }, {
                                    "trgr_200mva_prc", PriceTriggerOperators.TwoHundredDayMovingAverage
                                }
                            };
        }

        public PriceTrigger()
        {
        }

        public PriceTrigger(AlertSubscriptionConfirmation confirmation)
        {
            // The NaN start value never survives. TryParse always writes its out argument, storing
            // 0 when parsing fails. A Value of null or "abc" therefore gives Price 0.
            var parsed = double.NaN;

            // The parse uses the current culture, so the decimal separator the text expects
            // depends on the machine's settings.
            double.TryParse(confirmation.Value, out parsed);

            // A null Type makes the dictionary lookup throw ArgumentNullException. A code absent
            // from the map leaves the operator null.
            if (_typeToOperatorMap.TryGetValue(confirmation.Type, out var mappedOperator))
            {
                _priceTriggerOperator = mappedOperator;
            }

            // Assigning the fields instead of the properties means no PropertyChanged events fire
            // during construction.
            _price = parsed;
            _symbol = confirmation.Symbol;
            _triggerId = confirmation.Id;
        }

        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                // Values that differ by no more than double.Epsilon count as equal and are
                // ignored. Going from 10.0 to 10.5 notifies, while 10.0 to 10.0 does not. Any
                // comparison with NaN is false, so assigning NaN, or assigning anything while the
                // price is NaN, is also ignored.
                if (!(Math.Abs(_price - value) > double.Epsilon))
                {
                    return;
                }

                _price = value;
                RaisePropertyChanged(PropertyNamePrice);
            }
        }

        public string Symbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                // String == compares by text, so assigning an equal string raises no event. A null
                // compared with null also counts as equal.
                if (_symbol == value)
                {
                    return;
                }

                _symbol = value;
                RaisePropertyChanged(PropertyNameSymbol);
            }
        }

        public PriceTriggerOperators? PriceTriggerOperator
        {
            get
            {
                return this._priceTriggerOperator;
            }

            set
            {
                // Lifted nullable equality treats null and null as equal, so clearing an
                // already-null operator raises nothing.
                if (this._priceTriggerOperator == value)
                {
                    return;
                }

                this._priceTriggerOperator = value;
                this.RaisePropertyChanged(PropertyNamePriceTriggerOperator);
            }
        }

        public string Currency
        {
            get
            {
                return _currency;
            }
            set
            {
                if (_currency == value)
                {
                    return;
                }

                _currency = value;
                RaisePropertyChanged(PropertyNameCurrency);
            }
        }

        public string TriggerId
        {
            get
            {
                return _triggerId;
            }
            set
            {
                if (_triggerId == value)
                {
                    return;
                }

                _triggerId = value;
                RaisePropertyChanged(PropertyNameTriggerId);
            }
        }

        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(PropertyNameStatus);
            }
        }
    }
}
