/*
 * Builds one bindable row for an options positions grid, for a multi-leg strategy with child leg
 * rows, a single unpaired leg, or a summary row. Each constructor records its source, builds the
 * leg rows where there are any, and computes totals by summing leg values, where one NaN leg makes
 * the total NaN. A display description is assembled from the legs' expirations and strikes,
 * formatted per strategy name. Most setters notify only on a real change, and a NetBid or NetAsk
 * change recomputes unrealized gain/loss. CopyFrom and UpdateSimulatedPositionLegs refresh an
 * existing row in place and then re-run the total calculations.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{

    public class StrategyPositionItemData : BaseOptionPositionItemData
    {
        /// <summary>
        /// Used both as the Description and as the StrategyName of a row that has no strategy.
        /// </summary>
        private const string StockDescription = "Unpaired Position";
        private const string SummaryDescription = "Summary";

        private Strategy _strategy;
        private StrategyLeg _unpairedLeg;
        private string _description;
        private ObservableCollection<StrategyLegPositionItemData> _strategyLegs;

        #region Constructors

        /// <summary>
        /// Leaves the strategy, the unpaired leg and the legs null, so the description is "Summary"
        /// when the flag is true and "Unpaired Position" otherwise. IsSummaryData must be set
        /// before GetDescription, which reads it.
        /// </summary>
        public StrategyPositionItemData(bool isSummaryData = false)
        {
            IsSummaryData = isSummaryData;
            _description = GetDescription();
        }

        /// <summary>
        /// A null strategy leaves StrategyLegs null and gives the unpaired description. The leg
        /// rows are built before the totals because SetTotalBasis and SetTotalEvalPrice iterate
        /// StrategyLegs.
        /// </summary>
        public StrategyPositionItemData(Strategy strategy)
        {
            _strategy = strategy;

            if (_strategy != null)
            {
                _strategyLegs = new ObservableCollection<StrategyLegPositionItemData>();
                PopulateLegItems();
                SetTotalBasis();
                SetTotalEvalPrice();
            }
            _description = GetDescription();
        }

        /// <summary>
        /// StrategyLegs stays null here, so both total methods take their branch for the unpaired
        /// leg.
        /// </summary>
        public StrategyPositionItemData(StrategyLeg unpairedLeg)
        {
            _unpairedLeg = unpairedLeg;
            _description = GetDescription();
            SetTotalBasis();
            SetTotalEvalPrice();
        }

        /// <summary>
        /// Leg rows are copied one by one through the leg row's copy constructor, while Strategy
        /// and UnpairedLeg are taken over as the same references.
        /// </summary>
        public StrategyPositionItemData(StrategyPositionItemData itemData)
        {
            if (itemData.StrategyLegs != null)
            {
                _strategyLegs = new ObservableCollection<StrategyLegPositionItemData>();
                foreach (StrategyLegPositionItemData leg in itemData.StrategyLegs)
                {
                    _strategyLegs.Add(new StrategyLegPositionItemData(leg));
                }
            }
            _strategy = itemData.Strategy;
            _unpairedLeg = itemData.UnpairedLeg;
            IsSelected = itemData.IsSelected;
            IsExpanded = itemData.IsExpanded;
            IsSimulatedPosition = itemData.IsSimulatedPosition;
            ID = itemData.ID;
        }
        #endregion

        #region Properties

        public long? ID { get; set; }

        private double _bindableHorizontalOffset;
        public double BindableHorizontalOffset 
        {
            get
            {
                return _bindableHorizontalOffset;
            }
            set
            {
                _bindableHorizontalOffset = value;
                RaisePropertyChanged(BindableHorizontalOffsetChangedEventArgs);
            }
        }        

        public override StrategyLeg UnpairedLeg { get { return _unpairedLeg; } }

        public override string Description { get { return _description; } }

        public int DescriptionSortingField { get; set; }

        public override Strategy Strategy { get { return _strategy; } }

        /// <summary>
        /// Returns null for summary rows and for strategies with more than one leg, so those rows
        /// show no quantity. Single-leg strategies and unpaired rows show TotalQuantity.
        /// </summary>
        public long? DisplayTotalQuantity
        {
            get
            {
                if ((IsStrategy && StrategyLegs != null && StrategyLegs.Count > 1) || IsSummaryData)
                    return null;
                return TotalQuantity;
            }
        }

        public long TotalQuantity
        {
            get
            {
                // With leg rows, sums their signed leg quantities, so legs of +2 and -2 give 0.
                // Without leg rows, uses the unpaired leg's quantity, or 0 when there is none.
                return StrategyLegs == null ? _unpairedLeg == null ? 0 : _unpairedLeg.Quantity : StrategyLegs.Sum(legData => legData.Leg.Quantity);
            }
        }

        private double? _totalEvalPrice;
        public double? TotalEvalPrice
        {
            get
            {
                return _totalEvalPrice;
            }
            set
            {
                // Notifies only on an actual change. Nullable comparison treats null and a number
                // as different.
                if (_totalEvalPrice != value)
                {
                    _totalEvalPrice = value;
                    RaisePropertyChanged(TotalEvalPriceChangedEventArgs);
                }
            }
        }


        private double _totalBasis;

        public double TotalBasis
        {
            get
            {
                return _totalBasis;
            }
            set
            {
                if (_totalBasis != value)
                {
                    _totalBasis = value;
                    RaisePropertyChanged(TotalBasisChangedEventArgs);
                }
            }
        }

        private double? _netBid;
        private double? _netAsk;
        private double? _netEvalPrice;

        public double? NetEvalPrice
        {
            get
            {
                return _netEvalPrice;
            }
            set
            {
                if (_netEvalPrice != value)
                {
                    _netEvalPrice = value;
                    RaisePropertyChanged(NetEvalPriceChangedEventArgs);
                }
            }
        }

        public double? NetBid
        {
            get
            {
                return _netBid;
            }
            set
            {
                if (_netBid != value)
                {
                    _netBid = value;
                    RaisePropertyChanged(NetBidChangedEventArgs);
                    // A bid change refreshes the unrealized gain/loss and then tells bindings that
                    // StrategyValue may have changed.
                    SetTotalUnrealizedGainLoss();
                    RaisePropertyChanged(StrategyValueChangedEventArgs);
                }
            }
        }

        public double? NetAsk
        {
            get
            {
                return _netAsk;
            }
            set
            {
                if (_netAsk != value)
                {
                    _netAsk = value;
                    RaisePropertyChanged(NetAskChangedEventArgs);
                    SetTotalUnrealizedGainLoss();
                    RaisePropertyChanged(StrategyValueChangedEventArgs);
                }
            }
        }

        public override bool IsLegData { get { return false; } }

        double _unrealizedGL;

        public override double UnrealizedGainLoss
        {
            get
            {
                return _unrealizedGL;
            }
            set
            {
                if (_unrealizedGL != value)
                {
                    _unrealizedGL = value;
                    RaisePropertyChanged(UnrealizedGainLossChangedEventArgs);
                }
            }
        }

        public override ObservableCollection<StrategyLegPositionItemData> StrategyLegs { get { return _strategyLegs; } }
        /// <summary>
        /// Requires both a strategy and its own IsStrategy flag, so a non-null strategy can still
        /// count as a non-strategy row.
        /// </summary>
        public override bool IsStrategy { get { return _strategy != null && _strategy.IsStrategy; } }

        public string StrategyName
        {
            get
            {
                if (_strategy == null)
                    return StockDescription;
                return _strategy.Name;
            }
        }

        bool _isExpanded;
        public override bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    // Raised by name, unlike the other properties, which pass the cached static
                    // event args.
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }
		
		public override bool IsExpandable
		{
			get
			{
				// Uses the same test that makes DisplayTotalQuantity null, apart from the summary
				// case: only strategies with two or more leg rows expand.
				return IsStrategy && StrategyLegs != null && StrategyLegs.Count > 1;
			}
		}

        public string LegSymbols { get; set; }

        public string LegQuantities { get; set; }

        public double LastPrice { get; set; }

        string _strategyValue;

        public string StrategyValue
        {
            get
            {
                return _strategyValue;
            }
            set
            {
                if (_strategyValue != value)
                {
                    _strategyValue = value;
                    RaisePropertyChanged(StrategyValueChangedEventArgs);
                }
            }
        }

        public override bool IsMLOTradable
        {
            get
            {
                // False for summary rows, for blank names and for names in the exclusion list. An
                // unpaired row is named "Unpaired Position", which is not listed, so it passes.
                return !IsSummaryData && !string.IsNullOrWhiteSpace(StrategyName) && !_nonMLOStrategies.Contains(StrategyName);
            }
        }

        /// <summary>
        /// Matched by exact, case-sensitive string equality against StrategyName.
        /// </summary>
        List<string> _nonMLOStrategies = new List<string>() { "Conversion", "Convertible Hedge", "Reverse Conversion", "Short vs Box", "Covered Put", "Protective Put", "Hedge Call"};

        public override bool IsSLO
        {
            // True only for a strategy that has exactly one leg row.
            get { return IsStrategy && StrategyLegs != null && StrategyLegs.Count == 1; }
        }

        public override bool HasEvalPrice
        {
            get
            {
                // A null eval price is treated as 0, so only an explicit NaN makes this false.
                return !double.IsNaN(TotalEvalPrice ?? 0);
            }
        }

        public int SortIndx { get; set; }

        public override bool IsSummaryData { get; set; }

        #endregion

        #region Methods

        private void PopulateLegItems()
        {
            // Sets each leg's LegIndex to its position, 0 to n-1, on the StrategyLeg objects
            // themselves. UpdateSimulatedPositionLegs later uses that index to map legs back to
            // rows. The caller must have created _strategyLegs and checked _strategy for null.
            _strategyLegs.Clear();
            List<string> symbols = new List<string>();
            List<string> legQuantities = new List<string>();
            int index = 0;
            StrategyLegPositionItemData strategyData;
            foreach (StrategyLeg leg in _strategy.Legs)
            {
                strategyData = new StrategyLegPositionItemData(leg);
                strategyData.Leg.LegIndex = index++;
                _strategyLegs.Add(strategyData);
                symbols.Add(leg.Symbol);
                legQuantities.Add(leg.Quantity.ToString());
            }
            // Pipe-joined in leg order. For example, two legs give symbols "A|B" and quantities
            // "1|-1".
            LegSymbols = string.Join("|", symbols.ToArray());
            LegQuantities = string.Join("|", legQuantities.ToArray());
            RaisePropertyChanged(StrategyLegsChangedEventArgs);
        }

        private string GetDescription()
        {
            string description = string.Empty;
            if (IsSummaryData)
                description = SummaryDescription;
            else if (_strategy == null)
                description = StockDescription;
            else
            {
                StringBuilder strikes = new StringBuilder();
                StringBuilder expirations = new StringBuilder();
                string callPut = string.Empty;
                string strikeDescription = string.Empty;
                string expDescription = string.Empty;
                string exp;
                foreach (StrategyLeg leg in _strategy.Legs)
                {
                    // Legs without an expiration add neither a strike nor an expiration to the
                    // text.
                    if (leg.ExpirationDate.HasValue)
                    {
                        exp = (leg.ExpirationDate.Value).ToString("MMM dd yyyy");
                        // Overwritten on every dated leg, so the last dated leg decides the value.
                        // A "C" prefix gives Call, any other non-null value gives Put, and null
                        // gives empty.
                        callPut = leg.CallPutIndicator != null ? leg.CallPutIndicator.StartsWith("C") ? "Call" : "Put" : string.Empty;
                        // Expirations are deduplicated by a substring test on the text built so
                        // far, while strikes are not. Two legs sharing one expiration with strikes
                        // 100 and 105 give a single expiration and "100/105".
                        if (!expirations.ToString().Contains(exp))
                            expirations.Append(string.Format("{0}/", exp));
                        strikes.Append(string.Format("{0}/", leg.Strike ?? string.Empty));
                    }
                }
                // Drops the trailing "/" left by the last Append.
                if (expirations.Length > 0)
                    expDescription = expirations.ToString().Remove(expirations.ToString().Length - 1, 1);
                if (strikes.Length > 0)
                    strikeDescription = strikes.ToString().Remove(strikes.ToString().Length - 1, 1);

                // A name not listed here leaves the description as an empty string.
                switch (_strategy.Name)
                {
                    case "Custom":
                    case "Condor":
                        // Call or Put is appended only when every leg, dated or not, carries the
                        // same type. A leg with a null indicator makes both All checks fail.
                        if (_strategy.Legs.All(l => l.CallPutIndicator != null && l.CallPutIndicator.StartsWith("C")) ||
                            _strategy.Legs.All(l => l.CallPutIndicator != null && l.CallPutIndicator.StartsWith("P")))
                            description = string.Format("{0}: {1} {2} {3}", _strategy.Name, expDescription, strikeDescription, callPut);
                        else
                            description = string.Format("{0}: {1} {2}", _strategy.Name, expDescription, strikeDescription);
                        break;
                    case "Collar":
                    case "Combo":
                    case "Straddle":
                    case "Conversion":
                    case "Hedge Call":
                    case "Long Box Spread":
                    case "Naked Call":
                    case "Naked Put":
                    case "Protective Put":
                    case "Reverse Conversion":
                    case "Short Box Spread":
                    case "Long Call":
                    case "Long Put":
                    case "Cash Covered Put":
                        description = string.Format("{0}: {1} {2}", _strategy.Name, expDescription, strikeDescription);
                        break;
                    case "Buy Write":
                    case "Spread":
                    case "Credit Spread":
                    case "Debit Spread":
                        description = string.Format("{0}: {1} {2} {3}", _strategy.Name, expDescription, strikeDescription, callPut);
                        break;
                    case "Calls & Puts":
                        // The only format that leaves out the strategy name.
                        description = string.Format("{0} {1} {2}", expDescription, strikeDescription, callPut);
                        break;
                    case "Butterfly":
                        description = string.Format("{0}: {1} {2} {3}", "Bfly", expDescription, strikeDescription, callPut);
                        break;
                    case "Convertible Hedge":
                        description = string.Format("{0}: {1} {2} {3}", "Conv Hedge", expDescription, strikeDescription, callPut);
                        break;
                    case "Covered Call":
                        description = string.Format("{0}: {1} {2}", "Cov Call", expDescription, strikeDescription);
                        break;
                    case "Covered Put":
                        description = string.Format("{0}: {1} {2}", "Cov Put", expDescription, strikeDescription);
                        break;
                    case "Long Butterfly Spread":
                        description = string.Format("{0}: {1} {2} {3}", "Long Bfly Spread", expDescription, strikeDescription, callPut);
                        break;
                    case "Long Calendar Butterfly Spread":
                        description = string.Format("{0}: {1} {2} {3}", "Long Cal Bfly Spread", expDescription, strikeDescription, callPut);
                        break;
                    case "Long Calendar Condor Spread":
                        description = string.Format("{0}: {1} {2}", "Long Cal Cndr Spread", expDescription, strikeDescription);
                        break;
                    case "Long Condor Spread":
                        description = string.Format("{0}: {1} {2} {3}", "Long Cndr Spread", expDescription, strikeDescription, callPut);
                        break;
                    case "Short Butterfly Spread":
                        description = string.Format("{0}: {1} {2} {3}", "Short Bfly Spread", expDescription, strikeDescription, callPut);
                        break;
                    case "Short Iron Butterfly Spread":
                        description = string.Format("{0}: {1} {2}", "Short Iron Bfly Spread", expDescription, strikeDescription);
                        break;
                    case "Short Calendar Iron Butterfly Spread":
                        description = string.Format("{0}: {1} {2}", "Short Cal Iron Bfly Spread", expDescription, strikeDescription);
                        break;
                    case "Short Calendar Iron Condor Spread":
                        description = string.Format("{0}: {1} {2}", "Short Cal Iron Cndr Spread", expDescription, strikeDescription);
                        break;
                    case "Short Iron Condor Spread":
                        description = string.Format("{0}: {1} {2}", "Short Iron Cndr Spread", expDescription, strikeDescription);
                        break;
                    case "Short vs Box":
                    case "Stock":
                        // These names show no expiration or strike details.
                        description = _strategy.Name;
                        break;
                }
            }
            return description;
        }

        /// <summary>
        /// Replaces the strategy and unpaired-leg references. Leg rows are copied element by
        /// element only when both rows have the same number of legs; otherwise the existing rows
        /// stay as they are. The description is not rebuilt. The eval price is recomputed before
        /// unrealized gain/loss because the branch without legs reads TotalEvalPrice.
        /// </summary>
        public void CopyFrom(StrategyPositionItemData item)
        {
            _strategy = item.Strategy;
            _unpairedLeg = item._unpairedLeg;
            if (IsStrategy && StrategyLegs != null && StrategyLegs.Count == item.StrategyLegs.Count)
            {
                for (int i = 0; i < StrategyLegs.Count; ++i)
                {
                    StrategyLegs[i].CopyFrom(item.StrategyLegs[i]);
                }
            }
            LegQuantities = item.LegQuantities;
            LegSymbols = item.LegSymbols;
            DescriptionSortingField = item.DescriptionSortingField;
            IsSimulatedPosition = item.IsSimulatedPosition;

            RaisePropertyChanged(DisplayTotalQuantityChangedEventArgs);
            SetTotalEvalPrice();
            SetTotalUnrealizedGainLoss();
            SetTotalBasis();
        }

        /// <summary>
        /// Needs a non-null strategy and leg rows. Replaces the strategy's legs with the legs of
        /// the given rows and marks each one simulated.
        /// </summary>
        public void UpdateSimulatedPositionLegs(ObservableCollection<StrategyLegPositionItemData> updatedStrategyLegs)
        {
            _strategy.Legs.Clear();
            foreach (StrategyLegPositionItemData legData in updatedStrategyLegs)
            {
                legData.Leg.IsSimulated = true;
                // Negates the quantity of a sell leg on the passed leg object itself, so every
                // call flips the sign again.
                if (!String.IsNullOrWhiteSpace(legData.Leg.SelectedAction) && (legData.Leg.SelectedAction == "Sell to Open" || legData.Leg.SelectedAction == "Sell Short"))
                    legData.Leg.Quantity = legData.Leg.Quantity * -1;
                _strategy.Legs.Add(legData.Leg);
            }
            List<string> symbols = new List<string>();
            List<string> legQuantities = new List<string>();
            // Drops surplus rows from the end until the row count matches the new leg count.
            if (StrategyLegs.Count > _strategy.Legs.Count)
            {
                while (StrategyLegs.Count != _strategy.Legs.Count)
                {
                    StrategyLegs.RemoveAt(StrategyLegs.Count - 1);
                }
            }
            StrategyLegPositionItemData sld;
            foreach (StrategyLeg leg in _strategy.Legs)
            {
                // Reuses the row at the leg's LegIndex and appends a new row when the index is
                // past the end. QuoteData is cleared so the row keeps no quote from the leg it
                // held before.
                if (StrategyLegs.Count > leg.LegIndex)
                {
                    sld = StrategyLegs[leg.LegIndex];
                    sld.Leg = leg;
                    sld.QuoteData = null;
                }
                else
                {
                    sld = new StrategyLegPositionItemData(leg);
                    StrategyLegs.Add(sld);
                }
                symbols.Add(leg.Symbol);
                legQuantities.Add(leg.Quantity.ToString());
            }
            LegSymbols = string.Join("|", symbols.ToArray());
            LegQuantities = string.Join("|", legQuantities.ToArray());
            // After the legs change, quantity, totals, leg list and basis are all refreshed. The
            // description is rebuilt because the expirations and strikes may differ.
            RaisePropertyChanged(DisplayTotalQuantityChangedEventArgs);
            SetTotalEvalPrice();
            SetTotalUnrealizedGainLoss();
            RaisePropertyChanged(StrategyLegsChangedEventArgs);
            SetTotalBasis();
            _description = GetDescription();
            RaisePropertyChanged(DescriptionChangedEventArgs);
        }

        /// <summary>
        /// Sums DisplayBasis over the leg rows and skips rows with a null Leg. Any NaN makes the
        /// total NaN. For example, 150 and -40 give 110. With no legs and no unpaired leg the total
        /// is 0.
        /// </summary>
        public void SetTotalBasis()
        {
            double basis = 0;
            if (StrategyLegs != null)
            {
                foreach (StrategyLegPositionItemData sld in StrategyLegs)
                {
                    if (sld.Leg != null)
                    {
                        if (double.IsNaN(sld.Leg.DisplayBasis))
                        {
                            basis = double.NaN;
                            break;
                        }
                        basis += sld.Leg.DisplayBasis;
                    }
                }
            }
            else if (_unpairedLeg != null)
            {
                if (double.IsNaN(_unpairedLeg.DisplayBasis))
                {
                    basis = double.NaN;
                }
                else
                {
                    basis = _unpairedLeg.DisplayBasis;
                }
            }
            TotalBasis = basis;
        }

        /// <summary>
        /// With leg rows, sums each row's UnrealizedGainLoss, but the NaN check looks at the leg's
        /// DisplayEvalPrice. Otherwise it computes (LastPrice - TotalEvalPrice) * TotalQuantity,
        /// and only when the eval price is non-null and non-zero. For example, LastPrice 12, eval
        /// 10 and quantity 100 give 200.
        /// </summary>
        public void SetTotalUnrealizedGainLoss()
        {
            double unRealized = 0;
            if (StrategyLegs != null)
            {
                foreach (StrategyLegPositionItemData sld in StrategyLegs)
                {
                    if (double.IsNaN(sld.Leg.DisplayEvalPrice))
                    {
                        unRealized = double.NaN;
                        break;
                    }
                    unRealized += sld.UnrealizedGainLoss;
                }
            }
            else
            {
                if (TotalEvalPrice != null && TotalEvalPrice != 0)
                {
                    unRealized = (LastPrice - TotalEvalPrice.Value) * TotalQuantity;
                }
            }
            UnrealizedGainLoss = unRealized;
        }

        /// <summary>
        /// Summary rows keep their value. Each leg adds its eval price, negated for short
        /// quantities. Option legs are also multiplied by BuyRatio, and equity legs are not. For
        /// example, a long leg at 3.00 and a short leg at 1.20, both with ratio 1, give 1.80.
        /// </summary>
        public void SetTotalEvalPrice()
        {
            if (IsSummaryData)
                return;
            double evalPrice = 0;
            if (StrategyLegs != null)
            {
                foreach (StrategyLegPositionItemData sld in StrategyLegs)
                {
                    if (double.IsNaN(sld.Leg.DisplayEvalPrice))
                    {
                        evalPrice = double.NaN;
                        break;
                    }
                    if (sld.Leg.IsEquityLeg)
                        evalPrice += sld.Leg.Quantity < 0 ? sld.Leg.DisplayEvalPrice * -1 : sld.Leg.DisplayEvalPrice;
                    else
                        evalPrice += sld.Leg.Quantity < 0 ? sld.Leg.DisplayEvalPrice * sld.BuyRatio * -1 : sld.Leg.DisplayEvalPrice * sld.BuyRatio;
                }
            }
            else if (StrategyLegs == null && _unpairedLeg != null)
            {
                if (double.IsNaN(_unpairedLeg.DisplayEvalPrice))
                {
                    evalPrice = double.NaN;
                }
                else
                {
                    evalPrice = _unpairedLeg.DisplayEvalPrice;
                }
            }
            // Math.Abs drops the sign, so reversed legs giving -1.80 still show 1.80. A NaN stays
            // NaN.
            TotalEvalPrice = Math.Abs(evalPrice);
        }

        /// <summary>
        /// Checks in order: two summary rows are equal, then rows that both have an ID compare IDs,
        /// then both strategies, then both unpaired legs. If none of these pairs applies, the
        /// result is false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            var item = obj as StrategyPositionItemData;
            if (item != null)
            {
                if (item.IsSummaryData && IsSummaryData)
                {
                    result = true;
                }
                else if (item.ID != null && ID != null)
                {
                    result = item.ID == ID;
                }
                else if (item.Strategy != null && Strategy != null)
                {
                    result = Strategy.Equals(item.Strategy);
                }
                else if (item.UnpairedLeg != null && UnpairedLeg != null)
                {
                    result = UnpairedLeg.Equals(item.UnpairedLeg);
                }
            }
            return result;
        }

        /// <summary>
        /// Hashes by Strategy when there is one and falls back to the base hash otherwise.
        /// </summary>
        public override int GetHashCode()
        {
            if (Strategy != null)
                return Strategy.GetHashCode();
            return base.GetHashCode();
        }
        #endregion

        #region PropertyChangedEventArgs
        /// <summary>
        /// Shared static instances, reused for every notification of that property.
        /// </summary>
        private static readonly PropertyChangedEventArgs StrategyValueChangedEventArgs = new PropertyChangedEventArgs("StrategyValue");
        private static readonly PropertyChangedEventArgs NetEvalPriceChangedEventArgs = new PropertyChangedEventArgs("NetEvalPrice");
        private static readonly PropertyChangedEventArgs DisplayTotalQuantityChangedEventArgs = new PropertyChangedEventArgs("DisplayTotalQuantity");
        private static readonly PropertyChangedEventArgs TotalEvalPriceChangedEventArgs = new PropertyChangedEventArgs("TotalEvalPrice");
        private static readonly PropertyChangedEventArgs TotalBasisChangedEventArgs = new PropertyChangedEventArgs("TotalBasis");
        private static readonly PropertyChangedEventArgs UnrealizedGainLossChangedEventArgs = new PropertyChangedEventArgs("UnrealizedGainLoss");
        private static readonly PropertyChangedEventArgs DescriptionChangedEventArgs = new PropertyChangedEventArgs("Description");
        private static readonly PropertyChangedEventArgs StrategyLegsChangedEventArgs = new PropertyChangedEventArgs("StrategyLegs");
        private static readonly PropertyChangedEventArgs NetBidChangedEventArgs = new PropertyChangedEventArgs("NetBid");
        private static readonly PropertyChangedEventArgs NetAskChangedEventArgs = new PropertyChangedEventArgs("NetAsk");
        private static readonly PropertyChangedEventArgs BindableHorizontalOffsetChangedEventArgs = new PropertyChangedEventArgs("BindableHorizontalOffset");
    #endregion
    }
}
