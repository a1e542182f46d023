/*
 * Handles the multi-leg option ticket's legs: rebuilding them when the strategy changes,
 * persisting each leg edit, reseeding a saved ticket, and building profit/loss requests. A
 * strategy change goes through UpdateLegsOnStrategyChange, which can add or remove the equity leg
 * used by BuyWrite and reset leg fields. Leg edits arrive through OnMLOTradeLegPropertyChanged,
 * which writes each value into a per-leg Context list under "PersistedTicketKey".
 * SeedExpirationStrike reads those saved values back into a leg. The shared
 * _ignoreMLONotifications flag lets internal resets change legs without that persistence and
 * propagation running. GetProfitLossData turns the completed legs into a chart request sent to
 * OptionChainService.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    #region using directives
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel;
    using System.Linq;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.Kali.Common.Abstractions;
    #endregion

    public partial class MLOTradeViewModel : BaseQuoteViewModel, IMLOTradeViewModel
    {
        #region Editing Ticket

        /// <summary>
        /// Rebuilds and resets TradeLegs after CurrentStrategy has already changed, given the
        /// strategy it changed from; entering or leaving BuyWrite changes the leg count, while
        /// other switches only clear or realign leg fields.
        /// </summary>
        private void UpdateLegsOnStrategyChange(OptionStrategy previousStrategy)
        {
            // Entering BuyWrite keeps the current first leg as the option leg and puts a new
            // equity leg in front of it, so the ticket ends with the equity leg at index 0 and the
            // option leg at index 1.
            if (CurrentStrategy == OptionStrategy.BuyWrite && previousStrategy != OptionStrategy.BuyWrite)
            {
                //Adding 2 legs for firstLeg Equity leg; Sencond leg leg is option leg...
                var secondLeg = TradeLegs.First();
                // Clearing first lets AddLeg create its leg at index 0; the saved option leg is
                // then given LegIndex 1 (the count after AddLeg) and appended after it.
                TradeLegs.Clear();
                AddLeg();
                TradeLegs[0].IsEquityLeg = true;
                secondLeg.LegIndex = TradeLegs.Count();
                TradeLegs.Add(secondLeg);
                if (QuoteItem != null && QuoteItem.Quote != null)
                {
                    // The equity leg follows the underlying quote, so BuyWrite subscribes here;
                    // the matching unsubscribe is on the way out of BuyWrite, and the two must
                    // stay paired so the handler is never attached twice.
                    QuoteItem.Quote.PropertyChanged += OnUnderlyingQuotePropertyChanged;
                }
            }
            else
            {
                //clearing equity leg
                if (previousStrategy == OptionStrategy.BuyWrite && CurrentStrategy != OptionStrategy.BuyWrite)
                {
                    // Leaving BuyWrite drops the equity leg at index 0, so the remaining legs are
                    // renumbered to match their new positions before another leg is added.
                    TradeLegs.RemoveAt(0);
                    foreach (var leg in TradeLegs)
                    {
                        leg.LegIndex = TradeLegs.IndexOf(leg);
                    }

                    AddLeg();
                    foreach (var leg in TradeLegs)
                    {
                        // Every leg, the new one included, may choose call or put again once the
                        // equity leg is gone.
                        leg.CanChangeCallPut = true;
                    }

                    if (QuoteItem != null && QuoteItem.Quote != null)
                    {
                        QuoteItem.Quote.PropertyChanged -= OnUnderlyingQuotePropertyChanged;
                    }

                    // For CoveredCall, leg 0 is reset to no quantity and no call/put, and leg 1
                    // copies leg 0's expiration.
                    if (CurrentStrategy == OptionStrategy.CoveredCall)
                    {
                        TradeLegs[0].Quantity = 0;
                        TradeLegs[0].CallPut = null;

                        // to be matched with the option leg.
                        TradeLegs[1].ExpirationDate = TradeLegs[0].ExpirationDate;
                    }

                    // Refreshes leg 0 after all the changes above have been applied to it.
                    TradeLegs[0].UdpateLegInfo();
                }
            }

            if (CurrentStrategy == OptionStrategy.BuyWrite)
            {
                // The flag makes OnMLOTradeLegPropertyChanged return at once, so these resets are
                // neither persisted nor propagated to other legs.
                _ignoreMLONotifications = true;
                // Validation is detached while the quantity is forced to 0 and then reattached, so
                // the reset value is never checked by ValidateLegQuantity.
                TradeLegs[1].ValidateQuantity = null;
                TradeLegs[1].Quantity = 0;
                TradeLegs[1].ValidateQuantity = ValidateLegQuantity;
                TradeLegs[1].Action = null;
                // In BuyWrite the option leg is always a call.
                TradeLegs[1].CallPut = "Call";
                _ignoreMLONotifications = false;
                //ignore BW - command no calculation so far
                ClearProfitLossData();
                UpdateOptionLeg(TradeLegs[1]);
            }
            else
            {
                if (CurrentStrategy != OptionStrategy.Custom)
                {
                    // Runs only when switching into SellRoll or BuyRoll from a different strategy.
                    if ((CurrentStrategy == OptionStrategy.SellRoll || CurrentStrategy == OptionStrategy.BuyRoll)
                        && previousStrategy != CurrentStrategy)
                    {
                        PartialClearLegInformation();
                        foreach (var leg in TradeLegs)
                        {
                            var selectedExpirationDate = leg.ExpirationDate;
                            // Because the outer test admits only SellRoll and BuyRoll, this match
                            // is only found for BuyRoll. The loop stops at the first leg whose
                            // expiration is in _strikesByExpDate, copies that date to the first
                            // leg and refreshes the first two legs.
                            if (selectedExpirationDate != null
                                && (CurrentStrategy != OptionStrategy.SellRoll && _strikesByExpDate.ContainsKey(selectedExpirationDate)))
                            {
                                TradeLegs.FirstOrDefault().ExpirationDate = leg.ExpirationDate;
                                UpdateOptionLeg(TradeLegs.FirstOrDefault());
                                UpdateOptionLeg(TradeLegs[1]);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Any other switch to a different non-Custom, non-roll strategy wipes
                        // action, call/put and quantity on every leg. _ignoreMLONotifications is
                        // not set here, unlike the BuyWrite reset above.
                        if (CurrentStrategy != OptionStrategy.Custom && CurrentStrategy != OptionStrategy.SellRoll &&
                            CurrentStrategy != OptionStrategy.BuyRoll && (previousStrategy != CurrentStrategy))
                        {
                            //When changing from Buy/Write/Sell/Roll/Custom Strategy to single leg or spread then clear the items
                            foreach (var leg in TradeLegs)
                            {
                                leg.Action = null;
                                leg.CallPut = null;
                                leg.Quantity = 0;
                            }

                            // Expirations are realigned from the first leg, and only then are
                            // errors cleared, so errors raised by these resets do not remain on
                            // the legs.
                            UpdateExpirationForLegs(TradeLegs.First());
                            foreach (var tradeleg in TradeLegs)
                            {
                                tradeleg.ClearAllErrors();
                            }
                        }
                    }
                }
            }
        }

        #endregion 

        #region LegsContext for Persist and Seed.
            
        /// <summary>
        /// LEgs context.
        /// </summary>
        private List<Context> GetLegsContext()
        {
            // Creates the tool context and the per-leg list on first use, so callers always get a
            // list back.
            if (ToolLayoutProperties.ToolContext == null)
            {
                ToolLayoutProperties.ToolContext = new Context();
            }

            if (!ToolLayoutProperties.ToolContext.ContainsKey("PersistedTicketKey"))
            {
                ToolLayoutProperties.ToolContext["PersistedTicketKey"] = new List<Context>();
            }

            return ToolLayoutProperties.ToolContext["PersistedTicketKey"] as List<Context>;
        }

        /// <summary>
        /// Persists each leg edit into the layout context and pushes it to the other legs. Returns
        /// at once while _ignoreMLONotifications is set, and also sets _canAutoUpdateAmount.
        /// </summary>
        public void OnMLOTradeLegPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_ignoreMLONotifications)
            {
                return;
            }

            _canAutoUpdateAmount = true;

            var currentWorkingLeg = sender as MLOTradeLeg;
            // LegIndex is used directly as the position in the persisted list, so it must match
            // the leg's position in TradeLegs.
            var currentIndex = currentWorkingLeg.LegIndex;
            var legs = GetLegsContext();
            // The list is padded with empty contexts until it has at least as many entries as
            // TradeLegs, so legs[currentIndex] is valid; it is never shortened when legs are
            // removed.
            if (TradeLegs.Count != legs.Count)
            {
                while (TradeLegs.Count > legs.Count)
	            {
		            legs.Add(new Context());
	            }
                ToolLayoutProperties.ToolContext["PersistedTicketKey"] = legs;
            }
            switch (e.PropertyName)
            {
                case "ExpirationDate":
                    // With no strikes loaded there is nothing to refresh, so the expiration is not
                    // even persisted.
                    if (!_strikesByExpDate.Any())
                    {
                        break;
                    }

                    var strike = currentWorkingLeg.Strike;
                    var expDate1 = currentWorkingLeg.ExpirationDate;
                    // A cleared expiration is stored as DateTime.MinValue rather than null.
                    legs[currentIndex]["MLOExpiration"] = expDate1 ?? DateTime.MinValue;

                    if (expDate1.HasValue && _strikesByExpDate.ContainsKey(expDate1))
                    {
                        // Reloads the leg's strike choices for the new expiration and keeps the
                        // old strike only if it still exists, e.g. 50 stays selected when the new
                        // date also lists 50.
                        currentWorkingLeg.AvailableStrikes.Clear();
                        foreach (var strikeValue in _strikesByExpDate[expDate1])
                        {
                            currentWorkingLeg.AvailableStrikes.Add(strikeValue);
                        }

                        if (strike != null && currentWorkingLeg.AvailableStrikes.Contains(strike))
                        {
                            currentWorkingLeg.Strike = strike;
                        }

                        UpdateExpirationForLegs(currentWorkingLeg);
                        UpdateOptionLeg(currentWorkingLeg);
                    }
                    break;

                case CallPutPropertyName:
                    // A null call/put is saved as an empty string.
                    legs[currentIndex][CallPutPropertyName] = currentWorkingLeg.CallPut??string.Empty;
                    UpdateCallPutForLegs(currentWorkingLeg);
                    UpdateOptionLeg(currentWorkingLeg);
                    break;

                case ActionPropertyName:
                    // Saves the action's Code as text, or an empty string when no action is
                    // chosen.
                    legs[currentIndex]["MLOAction"] = currentWorkingLeg.Action != null ? currentWorkingLeg.Action.Code.ToString() : string.Empty;
                    UpdateActionForLegs(currentWorkingLeg);
                    SetTradeTypeVisibility();
                    break;

                case QuantityPropertyName:
                    // Zero or negative quantities are saved as 0.
                    legs[currentIndex]["MLOQuantity"] = currentWorkingLeg.Quantity > 0? currentWorkingLeg.Quantity: 0;
                    UpdateQuantityForLegs(currentWorkingLeg);
                    break;

                case "Strike":
                    // A missing strike is saved as "0".
                    legs[currentIndex]["MLOStrike"] = currentWorkingLeg.Strike ?? "0";
                    UpdateOptionLeg(currentWorkingLeg);
                    break;
            }
            // Any persisted edit marks the ticket as no longer a freshly seeded one.
            ToolLayoutProperties.ToolContext["IsSeededPersistedTicket"] = false;
        }

        #endregion
        /// <summary>
        /// Restores one saved leg's expiration and strike from the context into TradeLegs[i], using
        /// the given key names. The index i may be remapped for some strategies.
        /// </summary>
        private void SeedExpirationStrike(OptionStrategy seededStrategy, Dictionary<string, object> context, List<string> listOfActions, int i, string callPut, string expiration, string strike)//MLOCallPut1
        {
            // With an option chain loaded, the saved values must already exist in the chain's
            // lookup; with none loaded, saved dates and strikes are added to the lookup so the leg
            // can show them.
            var coTraderMode = true;
            if (_optionChain == null || _optionChain.Count == 0)
            {
                coTraderMode = false;
            }

            // Does nothing when the expiration key is missing, null or empty; a non-empty value
            // that DateTime.Parse cannot read throws.
            if (context.ContainsKey(expiration) && context[expiration] != null && !(string.Empty.Equals(context[expiration])))//MLOExpiration1
            {
                DateTime expDate = DateTime.Parse(context[expiration].ToString());
                if (!coTraderMode && expDate != DateTime.MinValue && !_strikesByExpDate.ContainsKey(expDate))
                {
                    _strikesByExpDate.Add(expDate, new List<string>());
                    ExpirationDates.Add(expDate);
                }

                // A seeded Collar with no saved actions puts its call on leg 2.
                if (listOfActions == null && OptionStrategy.Collar.Equals(seededStrategy) && callPut.Equals("Call"))
                {
                    i = 2;
                }
                else
                {
                    // When the current strategy is Straddle and the saved one is Straddle or
                    // Strangle, the put goes to leg 1 and the call to leg 0.
                    if (OptionStrategy.Straddle.Equals(CurrentStrategy))
                    {
                        if (OptionStrategy.Straddle.Equals(seededStrategy) || OptionStrategy.Strangle.Equals(seededStrategy))
                        {
                            i = callPut.Equals("Put") ? 1 : 0;
                        }
                    }
                }

                var strikeString = string.Empty;
                if (context.ContainsKey(strike) && !string.IsNullOrEmpty(context[strike].ToString()))//MLOStrike1
                {
                    strikeString = context[strike].ToString();
                    // A strike is added both to the shared lookup and to this leg's choices, and
                    // only when it was not already listed for that date.
                    if (!coTraderMode && _strikesByExpDate.ContainsKey(expDate) && (!_strikesByExpDate[expDate].Contains(strikeString)))
                    {
                        _strikesByExpDate[expDate].Add(strikeString);
                        TradeLegs[i].AvailableStrikes.Add(strikeString);
                    }
                }

                TradeLegs[i].ExpirationDate = expDate;
                // An empty saved strike leaves the leg's current strike unchanged.
                if (!string.IsNullOrEmpty(strikeString))
                {
                    TradeLegs[i].Strike = strikeString;
                }
            }
        }

        /// <summary>
        /// Checks if current strategy is Call Spread
        /// </summary>
        private bool IsCallSpread()
        {
            // All holds for an empty leg list, so no legs also counts as a call spread; the same
            // applies to IsPutSpread.
            return TradeLegs.All(leg => leg.IsCompleteLeg && leg.CallPut != null && leg.CallPut.Equals("Call"));
        }

        /// <summary>
        /// Checks if current strategy is Put Spread
        /// </summary>
        private bool IsPutSpread()
        {
            return TradeLegs.All(leg => leg.IsCompleteLeg && (leg.CallPut != null && leg.CallPut.Equals("Put")));
        }

        /// <summary>
        /// Returns the per-leg ratio from MLOTradeHelper, or an empty list when there are no legs
        /// or neither set of conditions is met.
        /// </summary>
        private List<int> CalculateBuyRatio()
        {
            var buyRatioList = new List<int>();
            if (TradeLegs != null && TradeLegs.Count > 0)
            {
                var legsQty = new List<int>();
                var legsAction = new List<Trade.TradeActionItem>();

                foreach (var leg in TradeLegs)
                {
                    legsAction.Add(leg.Action);
                    legsQty.Add(leg.Quantity);
                }

                // SellRoll and Spread need every leg complete, and Custom needs at least two
                // complete legs; these take their ratio from the legs' quantities and actions.
                if (((this._currentStrategy.Equals(OptionStrategy.SellRoll) ||
                      this._currentStrategy.Equals(OptionStrategy.Spread)) &&
                     CanCalculateBuyRatioForSpread()) ||
                    (this._currentStrategy.Equals(OptionStrategy.Custom) && CanCalculateBuyRatioForCustom()))
                {
                    buyRatioList = MLOTradeHelper.GetBuyRatioByStrategy(this._currentStrategy, legsQty, legsAction);
                }
                else if (CanCalculateBuyRatio() || CanCalculateBuyRatioForBuyWrite())
                {
                    // Any other strategy uses a fixed ratio for the strategy and contract type
                    // once every leg has an option and an action, or once the BuyWrite layout is
                    // filled in.
                    buyRatioList = MLOTradeHelper.GetQuantityRatioForStrategy(this._currentStrategy, this.CurrentContractType);
                }
            }

            return buyRatioList;
        }

        private bool CanCalculateBuyRatioForSpread()
        {
            return TradeLegs.All(leg => leg.IsCompleteLeg);
        }

        private bool CanCalculateBuyRatioForCustom()
        {
            //wee need at least 2 correct legs to calculate the BuyRatio kind of spread
            int numberOfCorrectLegs = TradeLegs.Where(leg => leg.IsCompleteLeg).Count();
            if (numberOfCorrectLegs < 2)
            {
                return false;
            }
            return true;
        }

        private bool CanCalculateBuyRatio()
        {
            return TradeLegs.All(leg => leg.OptionLeg != null && leg.Action != null);
        }

        private bool CanCalculateBuyRatioForBuyWrite()
        {
            // Requires exactly two legs: an equity leg 0 with an action, and leg 1 with an option
            // and an action.
            return TradeLegs != null && TradeLegs.Count == 2 && TradeLegs[0].IsEquityLeg && TradeLegs[0].Action != null && TradeLegs[1].OptionLeg != null && TradeLegs[1].Action != null;
        }

        /// <summary>
        /// Clear Method to clear the full content of the ticket
        /// </summary>
        /// <param name="clearOptionChain">Specifies whether the option chain should be cleared</param>
        /// <param name="clearDisplaySymbol">Specifies whether the symbol should be cleared</param>
        /// <param name="ignoreLegNotification">Specifies whether leg notifications are ignored while clearing</param>
        private void ClearWholeTradeTicket(bool clearOptionChain, bool clearDisplaySymbol, bool ignoreLegNotification = false)
        {
            // _calcPNLData is false for the whole clear and is set back to true at the end,
            // whatever its value was before.
            _calcPNLData = false;

            if (clearOptionChain)
            {
                ClearOptionChain();
            }

            NetBid = null;
            NetAsk = null;
            AbsNetAmount = string.Empty;
            ClearProfitLossData();

            TradeItem.OrderType = null;
            TradeItem.TIF = null;
            TradeItem.Condition = null;

            // When asked, leg changes made while clearing skip OnMLOTradeLegPropertyChanged and so
            // are not persisted.
            if (ignoreLegNotification)
            {
                _ignoreMLONotifications = true;
                ClearLegInformation();
                _ignoreMLONotifications = false;
            }
            else
            {
                ClearLegInformation();
            }

            if (clearDisplaySymbol)
            {
                Symbol = null;
            }

            _calcPNLData = true;
            // Raised after everything is cleared so bindings read the final state.
            RaisePropertyChanged("ShowPreview");
            RaisePropertyChanged("ShowPlace");
        }

        /// <summary>
        /// Get ProfitLoss Data from the Service. 
        /// </summary>
        private void GetProfitLossData()
        {
            _logger.Debug($"PnL : GetProfitLossData, _isSeedingPersistedTicket={_isSeedingPersistedTicket}");
            // P/L is not requested while a persisted ticket is being seeded.
            if (_isSeedingPersistedTicket)
            {
                return;
            }
            if (CanCalculateProfitLoss())
            {
                var numberOfLegs = 0;
                var contractList = new List<string>();
                var buyRatioList = new List<string>();
                var tradePriceList = new List<string>();

                foreach (var leg in TradeLegs)
                {
                    // Custom counts only complete legs; every other strategy takes all legs.
                    if (CurrentStrategy != OptionStrategy.Custom || (CurrentStrategy == OptionStrategy.Custom && leg.IsCompleteLeg))
                    {
                        numberOfLegs++;
                        if (leg.IsEquityLeg)
                        {
                            contractList.Add(DisplaySymbol);
                        }
                        else
                        {
                            if (leg.OptionLeg != null)
                            {
                                // Any leading '-' is trimmed from the option contract before it is
                                // sent.
                                contractList.Add(leg.OptionLeg.Contract.TrimStart('-'));
                            }
                        }



                        // Buys give a positive quantity and sells a negative one, e.g. buy 2 and
                        // sell 1 become "2,-1".
                        if (IsBuyAction(leg.Action.Code))
                        {
                            buyRatioList.Add(leg.Quantity.ToString());
                        }
                        else
                        {
                            buyRatioList.Add((-1 * leg.Quantity).ToString());
                        }

                        // Only the leg with LegIndex 0 carries the net price; the other legs send
                        // "0". For a buy first leg, a DB order sends +_absNetAmount and a CR order
                        // sends -_absNetAmount; a sell reverses the signs. For example, buy first
                        // with CR and 1.5 gives "-1.5,0". Other order types send "0".
                        if (leg.LegIndex == 0)
                        {
                            if (IsBuyAction(leg.Action.Code))
                            {
                                if (TradeItem.OrderType.Code == "DB")
                                {
                                    tradePriceList.Add(_absNetAmount.ToString());
                                }
                                else if (TradeItem.OrderType.Code == "CR")
                                {
                                    tradePriceList.Add((_absNetAmount * -1).ToString());
                                }
                                else
                                {
                                    tradePriceList.Add("0");
                                }
                            }
                            else
                            {
                                if (TradeItem.OrderType.Code == "DB")
                                {
                                    tradePriceList.Add((_absNetAmount * -1).ToString());
                                }
                                else if (TradeItem.OrderType.Code == "CR")
                                {
                                    tradePriceList.Add(_absNetAmount.ToString());
                                }
                                else
                                {
                                    tradePriceList.Add("0");
                                }
                            }
                        }
                        else
                        {
                            tradePriceList.Add("0");
                        }
                    }
                }

                // BuyWrite uses only the first two ratios and prices, and the symbol plus leg 1's
                // contract. NumberOfLegs is left unset on this request.
                if (_currentStrategy == OptionStrategy.BuyWrite)
                {
                    var buyRatio = string.Join(",", buyRatioList[0], buyRatioList[1]);
                    var prices = string.Join(",", tradePriceList[0], tradePriceList[1]);

                    this._chartRequest = new PLChartDataRequest();
                    this._chartRequest.Contracts = new List<string>();
                    this._chartRequest.Contracts.Add(DisplaySymbol);
                    if (!String.IsNullOrWhiteSpace(TradeLegs[1].OptionLeg.Contract))
                    {
                        this._chartRequest.Contracts.Add(TradeLegs[1].OptionLeg.Contract.TrimStart('-'));
                    }

                    this._chartRequest.BuyRatio = buyRatio;
                    this._chartRequest.Strategy = this._currentStrategy;
                    this._chartRequest.Prices = prices;
                }
                else
                {
                    var buyRatio = string.Join(",", buyRatioList);
                    var prices = string.Join(",", tradePriceList);

                    this._chartRequest = new PLChartDataRequest
                    {
                        Contracts = contractList,
                        Strategy = CurrentStrategy,
                        BuyRatio = buyRatio,
                        NumberOfLegs = numberOfLegs,
                        Prices = prices
                    };
                }

                // Clears the old diagram before sending; PLChartDataReceived handles the reply to
                // this request.
                PLDiagramAndGreeksData = null;

                _chartRequest.ChartByPos = "true";
                var request = new Request<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>(this._chartRequest, PLChartDataReceived);
                this.OptionChainService.Execute(request);
            }
            else
            {
                // When P/L cannot be calculated, the earlier results are cleared.
                ClearProfitLossData();
            }
        }
    }
}
