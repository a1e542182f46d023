using System;
using System.Linq;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Platform specific version of OrderExecution.
    /// </summary>
    public class OrderExecution : ObservableObject
    {
        #region Public Properties

        private string _symbol;
        /// <summary>
        /// Gets or sets the symbol for the the execution.
        /// </summary>
        /// <value>The symbol for the order.</value>
        public string Symbol
        {
            get
            {
                return _symbol;
            }

            set
            {
                // Setters raise change notifications only on an actual change, so assigning the
                // same value does not refresh bindings. String setters use ordinal comparison.
                if (_symbol != value)
                {
                    _symbol = value;
                    RaisePropertyChanged("Symbol");
                }
            }
        }

        private DateTime _executionDateTime;
        /// <summary>
        /// Gets or sets the date and time at which the order execution took place.
        /// </summary>
        /// <value>The execution date time.</value>
        /// <summary>The execution's status, id, market and the exchange's liquidity-provider id, as the order details send them.</summary>
        public string ExecutionStatus { get; set; }

        public string ExecutionId { get; set; }

        public string ExecutionMarketCode { get; set; }

        public string ExecutionExchangeLPid { get; set; }

        public DateTime ExecutionDateTime
        {
            get
            {
                return _executionDateTime;
            }

            set
            {
                if (_executionDateTime != value)
                {
                    _executionDateTime = value;
                    RaisePropertyChanged("ExecutionDateTime");
                }
            }
        }

        private double _price;
        /// <summary>
        /// Gets or sets the price at which this instrument was executed.
        /// </summary>
        /// <value>The price.</value>
        /// <remarks>Unit and scale the prices at which the instrument was executed.</remarks>
        public double Price
        {
            get
            {
                return _price;
            }

            set
            {
                // double inequality: assigning NaN over NaN raises the notification each time,
                // because NaN != NaN is always true.
                if (_price != value)
                {
                    _price = value;
                    RaisePropertyChanged("Price");
                }
            }
        }

        private double _quantity;
        /// <summary>
        /// Gets or sets the quantity specifying the amount of the instrument executed.
        /// </summary>
        /// <value>The quantity.</value>
        public double Quantity
        {
            get
            {
                return _quantity;
            }

            set
            {
                if (_quantity != value)
                {
                    _quantity = value;
                    RaisePropertyChanged("Quantity");
                }
            }
        }

        private double _total;
        /// <summary>
        /// Gets or sets the total cash paid or received for the instrument executed.
        /// </summary>
        /// <value>The total.</value>
        public double Total
        {
            get
            {
                return _total;
            }

            set
            {
                if (_total != value)
                {
                    _total = value;
                    RaisePropertyChanged("Total");
                }
            }
        }


        private double _exchangeRate;
        /// <summary>
        /// Gets or sets the exchange rate.
        /// </summary>
        /// <value>The exchange rate.</value>
        public double ExchangeRate
        {
            get
            {
                return _exchangeRate;
            }

            set
            {
                if (_exchangeRate != value)
                {
                    _exchangeRate = value;
                    RaisePropertyChanged("ExchangeRate");
                }
            }
        }

        private double _exchangeFrom;
        /// <summary>
        /// Gets or sets the exchange from value.
        /// </summary>
        /// <value>
        /// The exchange from value.
        /// </value>
        public double ExchangeFrom
        {
            get
            {
                return _exchangeFrom;
            }

            set
            {
                if (_exchangeFrom != value)
                {
                    _exchangeFrom = value;
                    RaisePropertyChanged("ExchangeFrom");
                }
            }
        }

        private double _exchangeTo;
        /// <summary>
        /// Gets or sets the exchange to value.
        /// </summary>
        /// <value>The exchange to value.</value>
        public double ExchangeTo
        {
            get
            {
                return _exchangeTo;
            }

            set
            {
                if (_exchangeTo != value)
                {
                    _exchangeTo = value;
                    RaisePropertyChanged("ExchangeTo");
                }
            }
        }

        private string _priceCurrencyCode;
        /// <summary>
        /// Also drives the two price display flags, which is why its setter raises three
        /// notifications.
        /// </summary>
        public string PriceCurrencyCode
        {
            get
            {
                return _priceCurrencyCode;
            }

            set
            {
                if (_priceCurrencyCode != value)
                {
                    _priceCurrencyCode = value;
                    RaisePropertyChanged("PriceCurrencyCode");
                    // DisplayPriceCurrencySymbol and DisplayPriceCurrencyCode are computed from
                    // PriceCurrencyCode and have no setters, so they must be raised here or bound
                    // views keep showing stale values.
                    RaisePropertyChanged("DisplayPriceCurrencySymbol");
                    RaisePropertyChanged("DisplayPriceCurrencyCode");
                }
            }
        }

        private string _fromCurrencyUnicode;
        public string FromCurrencyUnicode
        {
            get
            {
                return _fromCurrencyUnicode;
            }

            set
            {
                if (_fromCurrencyUnicode != value)
                {
                    _fromCurrencyUnicode = value;
                    RaisePropertyChanged("FromCurrencyUnicode");
                }
            }
        }

        private string _fromCurrencyCode;
        /// <summary>
        /// Also drives DisplayTotalCurrencyCode, which is why its setter raises two notifications.
        /// </summary>
        public string FromCurrencyCode
        {
            get
            {
                return _fromCurrencyCode;
            }

            set
            {
                if (_fromCurrencyCode != value)
                {
                    _fromCurrencyCode = value;
                    RaisePropertyChanged("FromCurrencyCode");
                    // DisplayTotalCurrencyCode depends only on FromCurrencyCode, so it is raised
                    // here; ToCurrencyCode changes do not affect it.
                    RaisePropertyChanged("DisplayTotalCurrencyCode");
                }
            }
        }

        private string _toCurrencyUnicode;
        public string ToCurrencyUnicode
        {
            get
            {
                return _toCurrencyUnicode;
            }

            set
            {
                if (_toCurrencyUnicode != value)
                {
                    _toCurrencyUnicode = value;
                    RaisePropertyChanged("ToCurrencyUnicode");
                }
            }
        }

        private string _toCurrencyCode;
        public string ToCurrencyCode
        {
            get
            {
                return _toCurrencyCode;
            }

            set
            {
                if (_toCurrencyCode != value)
                {
                    _toCurrencyCode = value;
                    RaisePropertyChanged("ToCurrencyCode");
                }
            }
        }

        private int _executionCount;
        /// <summary>
        /// Gets or sets the number of executions.
        /// </summary>
        /// <value>If this value is positive then the executions were bought. If it is negative then they were sold.</value>
        public int ExecutionCount
        {
            get
            {
                return _executionCount;
            }

            set
            {
                // The sign carries direction, positive for bought and negative for sold, so the
                // value is not a plain count and zero has no direction.
                if (_executionCount != value)
                {
                    _executionCount = value;
                    RaisePropertyChanged("ExecutionCount");
                }
            }
        }

        #endregion

        #region Display Properties

        public bool DisplayPriceCurrencySymbol
        {
            get
            {
                // True only for codes listed in minorCurrencies, matched case-sensitively, so
                // "GBp" qualifies but "GBP" does not. A null PriceCurrencyCode yields false rather
                // than throwing.
                return minorCurrencies.Contains(PriceCurrencyCode);
            }
        }
        /// <summary>
        /// Gets a value indicating whether the price currency code is displayed.
        /// </summary>
        /// <value><c>true</c> if a price currency code is set; otherwise <c>false</c>.</value>
        public bool DisplayPriceCurrencyCode
        {
            get
            {
                // Null, empty or whitespace-only codes all hide the price currency code.
                return !string.IsNullOrWhiteSpace(PriceCurrencyCode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the total currency code is displayed.
        /// </summary>
        /// <value><c>true</c> if a from currency code is set; otherwise <c>false</c>.</value>
        public bool DisplayTotalCurrencyCode
        {
            get
            {
                // Driven by FromCurrencyCode, not ToCurrencyCode; null, empty or whitespace-only
                // hides the total currency code.
                return !string.IsNullOrWhiteSpace(FromCurrencyCode);
            }
        }
        #endregion

        /// <summary>
        /// Codes treated as minor units by DisplayPriceCurrencySymbol. Matching is ordinal and
        /// case-sensitive, so the casing of each entry matters.
        /// </summary>
        private string[] minorCurrencies = { "GBp" };

        /// <summary>
        /// Returns true when two executions hold the same data. Doubles are compared with Equals,
        /// so two NaN values count as equal, while values differing by rounding do not.
        /// </summary>
        public static bool Compare(OrderExecution orderExecution1, OrderExecution orderExecution2)
        {
            if (orderExecution1 == null || orderExecution2 == null)
            {
                return false;
            }

            // Reached only when both are non-null; the same instance is equal without inspecting
            // its fields.
            if (ReferenceEquals(orderExecution1, orderExecution2))
            {
                return true;
            }

            // Null instances return false, even when both are null, so Compare(null, null) is
            // false. Every string property is trimmed before comparing; two null fields count as
            // equal, while a null field against a non-null one counts as a mismatch.
            // Whitespace-only differences compare as equal.
            return TrimmedEquals(orderExecution1.Symbol, orderExecution2.Symbol)
        && orderExecution1.ExecutionDateTime.Equals(orderExecution2.ExecutionDateTime) 
        && orderExecution1.Price.Equals(orderExecution2.Price) 
        && orderExecution1.Quantity.Equals(orderExecution2.Quantity) 
        && orderExecution1.Total.Equals(orderExecution2.Total) 
        && orderExecution1.ExchangeRate.Equals(orderExecution2.ExchangeRate) 
        && orderExecution1.ExchangeFrom.Equals(orderExecution2.ExchangeFrom) 
        && orderExecution1.ExchangeTo.Equals(orderExecution2.ExchangeTo) 
        && TrimmedEquals(orderExecution1.PriceCurrencyCode, orderExecution2.PriceCurrencyCode) 
        && TrimmedEquals(orderExecution1.FromCurrencyUnicode, orderExecution2.FromCurrencyUnicode) 
        && TrimmedEquals(orderExecution1.FromCurrencyCode, orderExecution2.FromCurrencyCode) 
        && TrimmedEquals(orderExecution1.ToCurrencyUnicode, orderExecution2.ToCurrencyUnicode) 
        && TrimmedEquals(orderExecution1.ToCurrencyCode, orderExecution2.ToCurrencyCode);
        }

        private static bool TrimmedEquals(string value1, string value2)
        {
            if (value1 == null || value2 == null)
            {
                return value1 == value2;
            }

            return value1.Trim().Equals(value2.Trim());
        }
    }
}
