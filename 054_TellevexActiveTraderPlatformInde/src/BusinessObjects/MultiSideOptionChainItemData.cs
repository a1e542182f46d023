/*
 * Extends the base chain row with a second side, so one row can hold a call side and a put side.
 * AddLeg sends each leg to a side by its subtype. The first leg on the put side supplies
 * SecondaryQuote, and changes on that quote are passed on as the matching Secondary*
 * property-change notifications. If that leg later raises OptionQuote, the handler moves to the
 * new quote. The Secondary* string properties format SecondaryQuote fields through
 * ValidateQuoteField. The histogram maxima set through SetSecondaryHistogramFields are the
 * denominators for the secondary volume and open-interest percentages. The Clear* overrides detach
 * the handlers that AddLeg and the quote swap attach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.Kali.Common.PAL;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class MultiSideOptionChainItemData : BaseOptionChainItemData, IDisposable
    {
        /// <summary>
        /// Per-expiration maximum used as the denominator for SecondaryVolumePercentage. It can
        /// only be written through the setter below.
        /// </summary>
        private long _secondaryMaxVolWithinExp;

        private int _secondaryMaxOpenIntWithinExp;

        private bool _secondaryInTheMoney;

        public MultiSideOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
            : base(currentStrategy, underlyingQuote)
        {
            // The second side is built from the same underlying quote as the primary side and
            // starts with no legs. AddLeg fills it with the "Put" legs.
            OptionSecondSide = new OptionChainItemSideData(false, underlyingQuote);
        }

        public override OptionChainItemSideData OptionSecondSide { get; protected set; }

        public override OptionLeg FirstLegSecondSide
        {
            // Returns null while the second side has no legs. The percentage, filter and
            // in-the-money calculations all read this first leg only.
            get
            {
                return OptionSecondSide.Legs.Count > 0
                    ? OptionSecondSide.Legs[0]
                    : null;
            }
            // Replaces the whole leg list with a one-element list, so any earlier legs are
            // dropped. Unlike AddLeg, it attaches no quote or leg handlers.
            set
            {
                OptionSecondSide.Legs = new List<OptionLeg>();
                OptionSecondSide.Legs.Add(value);
            }
        }

        #region Opintvol + histogram fields

        /// <summary>
        /// Setter only used when setting max value to 1 when undefined to avoid divide by zero.
        /// Those cases are filtered out from view.
        /// </summary>
        public long SecondaryMaxVolWithinExp
        {
            set
            {
                // The maximum has no getter, so the change notification goes to the percentage
                // that depends on it. Setting the same value again raises nothing.
                if (_secondaryMaxVolWithinExp != value)
                {
                    _secondaryMaxVolWithinExp = value;

                    RaisePropertyChanged("SecondaryVolumePercentage");
                }
            }
        }

        public double SecondaryVolumePercentage
        {
            get
            {
                // Only the first leg of the second side counts. The base helper divides its volume
                // by the stored maximum.
                return CalculatePercentageVolume(FirstLegSecondSide,
                                                 _secondaryMaxVolWithinExp);
            }
        }

        public int SecondaryMaxOpenIntWithinExp
        {
            // Same pattern as the volume maximum: the value is stored only when it differs, and
            // the dependent open-interest percentage is notified.
            set
            {
                if (_secondaryMaxOpenIntWithinExp != value)
                {
                    _secondaryMaxOpenIntWithinExp = value;

                    RaisePropertyChanged("SecondaryOpenIntPercentage");
                }
            }
        }

        public double SecondaryOpenIntPercentage
        {
            get
            {
                return CalculatePercentageOpenInt(FirstLegSecondSide,
                                                  _secondaryMaxOpenIntWithinExp);
            }
        }

        public bool SecondaryInTheMoney
        {
            get { return _secondaryInTheMoney; }
            set
            {
                // Raises SecondaryInTheMoney only on a real transition, so repeated price ticks
                // that keep the same state cause no UI refresh.
                if (_secondaryInTheMoney != value)
                {
                    _secondaryInTheMoney = value;
                    RaisePropertyChanged("SecondaryInTheMoney");
                }
            }
        }

        public bool IsSecondaryOptionFiltered
        {
            get { return CalculateIsOptionFiltered(FirstLegSecondSide); }
        }

        public override bool IsStrikeFiltered
        {
            // A strike is hidden only when both sides are filtered. If only the put side is
            // filtered, the row stays visible for the call side.
            get { return IsPrimaryOptionFiltered && IsSecondaryOptionFiltered; }
        }

        #endregion


        #region Get Call + Put Sides

        // Useful for polymorphism/passing this class to the layout update.
        public override OptionChainItemSideData GetCallSide()
        {
            // Whichever side reports IsCallSide is the call side, and the other side is returned
            // otherwise. For example, if OptionSide.IsCallSide is false, GetCallSide returns
            // OptionSecondSide and GetPutSide returns OptionSide.
            return OptionSide.IsCallSide ? OptionSide : OptionSecondSide;
        }

        public override OptionChainItemSideData GetPutSide()
        {
            return !OptionSide.IsCallSide ? OptionSide : OptionSecondSide;
        }

        #endregion

        #region Update ITM

        protected override void SetSecondaryInTheMoney(double underlyingLastPrice)
        {
            // Recomputed against the latest underlying price for the second side. The setter then
            // decides whether to notify.
            SecondaryInTheMoney = IsInTheMoney(OptionSecondSide, underlyingLastPrice);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Mirrors the subscriptions made in AddLeg and SecondaryOptionLeg_OnPropertyChanged. The
        /// given handler comes off every second-side leg quote, and the leg handler comes off every
        /// leg.
        /// </summary>
        protected override void ClearSecondaryQuoteEventHandlers(PropertyChangedEventHandler handler)
        {
            // Unsubscribe from event handlers to avoid memory leaks
            foreach (var leg in OptionSecondSide.Legs)
            {
                if (leg.OptionQuote != null)
                {
                    leg.OptionQuote.PropertyChanged -= handler;
                }
                leg.PropertyChanged -= SecondaryOptionLeg_OnPropertyChanged;
            }

            // SecondaryQuote can be null when the first put leg had no quote yet, so it is checked
            // before unsubscribing.
            if (SecondaryQuote != null)
            {
                SecondaryQuote.PropertyChanged -= SecondaryOptionQuote_OnPropertyChanged;
            }

            // After this, every Secondary* field is evaluated by ValidateQuoteField against a null
            // quote.
            SecondaryQuote = null;
        }

        protected override void ClearOptionSecondSideQuoteEventHandlers()
        {
            OptionSecondSide.UnsubscribeFromLegQuoteUpdates();
        }

        protected override void RaiseOptionSideFilteredChangedEvents()
        {
            // The base raises the primary-side notifications first. The secondary flag is added so
            // bindings on both sides refresh.
            base.RaiseOptionSideFilteredChangedEvents();
            RaisePropertyChanged("IsSecondaryOptionFiltered");
        }

        private void SecondaryOptionQuote_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Translates a quote property name into the cached event args of the matching
            // Secondary* property; some names differ, for example "ChangePercent" raises
            // SecondaryPercentChange and "DayHigh" raises SecondaryDayHighPrice. Names not listed
            // are ignored.
            switch (e.PropertyName)
            {
                case "LastPrice":
                    RaisePropertyChanged(SecondaryLastPricePropertyEventArgs);

                    break;

                case "ChangePercent":
                    RaisePropertyChanged(SecondaryPercentChangePropertyEventArgs);

                    break;

                case "BidPrice":
                    RaisePropertyChanged(SecondaryBidPricePropertyEventArgs);

                    break;

                case "AskPrice":
                    RaisePropertyChanged(SecondaryAskPricePropertyEventArgs);

                    break;

                case "Volume":
                    RaisePropertyChanged(SecondaryVolumePropertyEventArgs);

                    break;

                case "OpenInterest":
                    RaisePropertyChanged(SecondaryOpenInterestPropertyEventArgs);

                    break;

                case "Change":
                    RaisePropertyChanged(SecondaryChangePropertyEventArgs);

                    break;

                case "BidSize":
                    RaisePropertyChanged(SecondaryBidSizePropertyEventArgs);

                    break;

                case "AskSize":
                    RaisePropertyChanged(SecondaryAskSizePropertyEventArgs);

                    break;

                case "OpenPrice":
                    RaisePropertyChanged(SecondaryOpenPricePropertyEventArgs);

                    break;

                case "DayHigh":
                    RaisePropertyChanged(SecondaryDayHighPricePropertyEventArgs);

                    break;

                case "DayLow":
                    RaisePropertyChanged(SecondaryDayLowPricePropertyEventArgs);

                    break;

                case "ContractLow":
                    RaisePropertyChanged(SecondaryContractLowPricePropertyEventArgs);

                    break;
                case "ContractHigh":
                    RaisePropertyChanged(SecondaryContractHighPricePropertyEventArgs);

                    break;

                case "Delta":
                    RaisePropertyChanged(SecondaryDeltaPropertyEventArgs);

                    break;

                case "Gamma":
                    RaisePropertyChanged(SecondaryGammaPropertyEventArgs);

                    break;

                case "Vega":
                    RaisePropertyChanged(SecondaryVegaPropertyEventArgs);

                    break;

                case "Theta":
                    RaisePropertyChanged(SecondaryThetaPropertyEventArgs);

                    break;

                case "Rho":
                    RaisePropertyChanged(SecondaryRhoPropertyEventArgs);

                    break;

                case "IVBid":
                    RaisePropertyChanged(SecondaryIVBidPropertyEventArgs);

                    break;

                case "IVAsk":
                    RaisePropertyChanged(SecondaryIVAskPropertyEventArgs);

                    break;

                case "IVMid":
                    RaisePropertyChanged(SecondaryIVMidPropertyEventArgs);

                    break;

                case "IntrinsicValue":
                    RaisePropertyChanged(SecondaryIntrinsicValuePropertyEventArgs);

                    break;

                case "TimeValue":
                    RaisePropertyChanged(SecondaryTimeValuePropertyEventArgs);

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Determine if the option leg belongs on the option call/put side.
        /// </summary>
        public override void AddLeg(OptionLeg leg, string subType)
        {
            // "Call" and "Call/Put" legs go to the primary side and "Put" legs go to the second
            // side. Any other subtype is silently dropped.
            switch (subType)
            {
                case "Call":
                case "Call/Put":
                    OptionSide.Legs.Add(leg);
                    // Only the first leg added to a side supplies its quote and gets handlers.
                    // Later legs are stored but not observed here.
                    if (OptionSide.Legs.Count == 1)
                    {
                        PrimaryQuote = leg.OptionQuote;
                        if (PrimaryQuote != null)
                        {
                            PrimaryQuote.PropertyChanged += OptionQuote_OnPropertyChanged;
                        }
                        // The leg handler is attached even when the quote is null. That way, a
                        // quote assigned to the leg later still gets wired up.
                        leg.PropertyChanged += OptionLeg_OnPropertyChanged;
                    }

                    break;

                case "Put":
                    OptionSecondSide.Legs.Add(leg);
                    // Same rule for the second side: the first "Put" leg decides SecondaryQuote.
                    if (OptionSecondSide.Legs.Count == 1)
                    {
                        // The quote-field handler is attached now and moved to a new quote when
                        // the leg raises OptionQuote.
                        SecondaryQuote = leg.OptionQuote;
                        if (SecondaryQuote != null)
                        {
                            SecondaryQuote.PropertyChanged += SecondaryOptionQuote_OnPropertyChanged;
                        }
                        leg.PropertyChanged += SecondaryOptionLeg_OnPropertyChanged;
                    }

                    break;

                default:
                    break;
            }
        }

        protected void SecondaryOptionLeg_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is expected to be an OptionLeg, the only kind of object this handler is
            // attached to in AddLeg.
            var leg = sender as OptionLeg;
            switch (e.PropertyName)
            {
                case "OptionQuote":
                    // A leg whose quote becomes null keeps the old SecondaryQuote and its
                    // subscription.
                    if (leg.OptionQuote != null)
                    {
                        // The handler is detached from the previous quote before it is attached to
                        // the new one. Otherwise the old quote would keep raising Secondary*
                        // notifications, and a repeated subscription would raise them twice.
                        if (SecondaryQuote != null)
                        {
                            SecondaryQuote.PropertyChanged -=
                                SecondaryOptionQuote_OnPropertyChanged;
                        }

                        SecondaryQuote = leg.OptionQuote;
                        SecondaryQuote.PropertyChanged += SecondaryOptionQuote_OnPropertyChanged;
                    }

                    break;

                default:
                    break;
            }
        }

        #endregion

        #region Overridden Secondary Quote Fields

        public override string SecondaryLastPrice
        {
            // Every secondary field reads SecondaryQuote, the quote of the first put leg, through
            // ValidateQuoteField, and only the format differs between fields.
            get { return ValidateQuoteField(SecondaryQuote, q => q.LastPrice.ToString(NUMFORM_CS_2DP)); }
        }

        public override string SecondaryPercentChange
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.ChangePercent.ToString(NUMFORM_CS_2DP)); }
        }

        public override string SecondaryBidPrice
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.DisplayBid); }
        }

        public override string SecondaryAskPrice
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.DisplayAsk); }
        }

        public override string SecondaryVolume
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.Volume.ToString()); }
        }

        public override string SecondaryOpenInterest
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.OpenInterest.ToString()); }
        }

        public override string SecondaryChange
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.Change.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryBidSize
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.BidSize.ToString()); }
        }

        public override string SecondaryAskSize
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.AskSize.ToString()); }
        }

        public override string SecondaryOpenPrice
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.OpenPrice.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryDayHighPrice
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.DayHigh.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryDayLowPrice
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.DayLow.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryContractLowPrice
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.ContractLow.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryContractHighPrice
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.ContractHigh.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryDelta
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.Delta.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryGamma
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.Gamma.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryVega
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.Vega.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryTheta
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.Theta.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryRho
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.Rho.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryIVBid
        {
            // The "p" format multiplies by 100 and adds a percent sign. For example, 0.25 shows as
            // "25.00 %" under the invariant culture.
            get { return ValidateQuoteField(SecondaryQuote, q => q.IVBid.ToString("p")); }
        }

        public override string SecondaryIVAsk
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.IVAsk.ToString("p")); }
        }

        public override string SecondaryIVMid
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.IVMid.ToString("p")); }
        }

        public override string SecondaryIntrinsicValue
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.IntrinsicValue.ToString(NUMFORM_CS_2_4DP)); }
        }

        public override string SecondaryTimeValue
        {
            get { return ValidateQuoteField(SecondaryQuote, q => q.TimeValue.ToString(NUMFORM_CS_2_4DP)); }
        }

        #endregion

        /// <summary>
        /// Updates the legs' quotes based on the list of quotes sent in from processqueue.
        /// </summary>
        /// <param name="quotes"></param>
        public override void UpdateLegQuotes(List<Quote> quotes)
        {
            // Both sides get the same quote list and the current strategy. Each side picks out the
            // quotes for its own legs.
            OptionSide.UpdateLegQuotes(quotes, CurrentStrategy);
            OptionSecondSide.UpdateLegQuotes(quotes, CurrentStrategy);
        }

        /// <summary>
        /// We need a generic interface for updating both primary and secondary histogram fields.
        /// </summary>
        public override void SetSecondaryHistogramFields(long maxVolume, int maxOpenInterest)
        {
            // Goes through the setters, so each percentage is notified only if its maximum
            // actually changed.
            SecondaryMaxVolWithinExp = maxVolume;
            SecondaryMaxOpenIntWithinExp = maxOpenInterest;
        }

        public override List<string> GetContractList()
        {
            // The base contracts come first and the second side's contracts follow in leg order.
            // Duplicates are kept.
            return base.GetContractList().Concat(OptionSecondSide.Legs.Select(leg => leg.Contract)).ToList();
        }
    }
}
