/*
 * Attaches option analytics results to the selected positions, and builds the context objects that
 * seed order entry and the calculators from the current selection. PopulateOptionAnalytics matches
 * analytics rows to positions, legs and strategies by contract string and quantity string, then
 * refreshes theoretical values through OAPositionsHelper. BuildMultipleContext resets the
 * trade-menu flags and starts from ContextViewModel's base context. It then walks the selected
 * positions and passes legs to BuildPLCalculatorContext, which shares a by-ref firstContext flag
 * so that only the first filled context is the base one. The other methods seed the time-and-sales
 * context, the add-column menu and the probability chart from the selected tab, quote and saved
 * local context.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.OptionsCalculator.BusinessLogic.Models;
using Tellevex.OptionsCalculator.BusinessLogic.ViewModels;
using Tellevex.Ralrivik.Commons.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Provides the OptionAnalytics Container view model.
    /// </summary>
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        /// <summary>
        /// Populates the option analytics data.
        /// </summary>
        /// <param name="optAnalyticsList">List of OptionAnalytics</param>
        private void PopulateOptionAnalytics(List<OptionAnalytics> optAnalyticsList)
        {
            // Each position either fans out through its legs (strategies) or is matched as a whole
            // against the analytics list; an unmatched row leaves the position's existing
            // analytics data untouched.
            foreach (StrategyPositionItemData strategyItem in _optionPositions)
            {
                if (strategyItem.IsStrategy)
                {
                    foreach (StrategyLegPositionItemData legItem in strategyItem.StrategyLegs)
                    {
                        // Matching strips hyphens from the leg symbol and compares quantity as
                        // text, so a leg "AB-C" with quantity 2 matches only a row with Contract
                        // "ABC" and Quantity "2"; FirstOrDefault takes the first such row.
                        OptionAnalytics legAnalyticsData =
                        optAnalyticsList.FirstOrDefault(
                            item =>
                            item.Contract.Equals(legItem.Leg.Symbol.Replace("-", "")) &&
                            item.Quantity.Equals(legItem.Leg.Quantity.ToString()));

                        if (legAnalyticsData != null)
                        {
                            // For an SLO the leg's analytics are stored on the parent strategy, so
                            // with several matching legs the last matched leg's data is the one
                            // kept.
                            if (strategyItem.IsSLO)
                            {
                                strategyItem.OptionAnalyticsData = legAnalyticsData;
                            }
                            else
                            {
                                legItem.OptionAnalyticsData = legAnalyticsData;
                            }
                        }
                    }
                    // Multi-leg strategies also try a strategy-level match on the combined leg
                    // symbols and quantities; when found it replaces whatever an SLO leg wrote
                    // above.
                    if (strategyItem.StrategyLegs.Count > 1)
                    {
                        OptionAnalytics analyticsData =
                            optAnalyticsList.FirstOrDefault(
                                item =>
                                item.Contract.Equals(strategyItem.LegSymbols.Replace("-", "")) &&
                                item.Quantity.Equals(strategyItem.LegQuantities.ToString()));
                        if (analyticsData != null)
                        {
                            strategyItem.OptionAnalyticsData = analyticsData;
                        }
                    }
                }
                else
                {
                    // Non-strategy positions are matched on the current selection symbol and the
                    // position's total quantity, not on a per-position symbol.
                    OptionAnalytics analyticsData =
                        optAnalyticsList.FirstOrDefault(
                            item =>
                            item.Contract.Equals(SelectionSymbol) &&
                            item.Quantity.Equals(strategyItem.TotalQuantity.ToString()));
                    if (analyticsData != null)
                    {
                        strategyItem.OptionAnalyticsData = analyticsData;
                    }
                }
            }

            // Theoretical price and P/L are only recomputed when the leg quote request has
            // completed and the P/L calculator tab is showing. Price is computed before P/L, and
            // both run after analytics are attached above.
            if (_strategyLegsQuoteResponse != null && _strategyLegsQuoteResponse.RequestComplete && SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
            {
                // Calculate theoretical price
                OAPositionsHelper.CalculateTheoPrice(_optionPositions.ToList());

                //Calculate theoretical P/L
                OAPositionsHelper.UpdateTheoPL(_optionPositions.ToList());
            }

            // Implied volatility for stock positions is refreshed on every call, whatever the tab
            // and the quote state.
            OAPositionsHelper.UpdateImpliedVolatilityForStocks(_optionPositions.ToList());
        }

        /// <summary>
        /// Builds the especific TBT context.
        /// </summary>
        private void BuildTBTContext()
        {
            // With no selected option trade, the method returns without clearing the existing
            // context.
            if (SelectedOptionTrade != null)
            {
                // Clearing first means the base context carries only the values set below plus
                // whatever ClearContext leaves in it.
                ContextViewModel.ClearContext();

                // The contract name is copied from the first entry of the base local context,
                // which must exist before this runs.
                Context tbtContext = ContextViewModel.BaseContext;
                tbtContext["ContractName"] = base.LocalContext[0]["ContractName"];
                tbtContext["TabName"] = SelectedTab.ToString();
                tbtContext.Symbol = SelectedOptionTrade.OptionSymbol;

                // The underlying symbol is only added when a quote is loaded; the remaining option
                // fields come from the selected trade.
                if (Quote != null)
                {
                    tbtContext["UnderlyingSymbol"] = Quote.Security.Symbol;
                }

                tbtContext["SecurityType"] = SecurityType.Option;
                tbtContext["CallPut"] = SelectedOptionTrade.CallPutIndicator;
                tbtContext["MLOExpiration"] = SelectedOptionTrade.OptionExpirationDate;
                tbtContext["MLOStrike"] = SelectedOptionTrade.OptionStrikePrice;
            }
        }

        /// <summary>
        /// Sets the add column list.
        /// </summary>
        private void SetAddColumnList()
        {
            // Both lists stay null for any tab other than the two calculators, which leaves the
            // add-column menu empty.
            IEnumerable<OAPositionsColumnNames.IOAPositionsColumnInfo> defaultColumnList = null;
            IEnumerable<string> existingColumnList = null;
            if (OptionAnalyticsTab.ProfitLossCalculator == SelectedTab)
            {
                defaultColumnList = OAPositionsColumnNames.GetAllColumns(OAColumnsType.PLCalc);

                // If no column preferences are saved, existingColumnList stays null and nothing is
                // offered to add.
                if (PLCalcPreferences.PLCalcColumns != null)
                {
                    existingColumnList = PLCalcPreferences.PLCalcColumns.Select(column => column.ColumnID);
                }
            }
            else if (OptionAnalyticsTab.ProbabilityCalculator == SelectedTab)
            {
                defaultColumnList = OAPositionsColumnNames.GetAllColumns(OAColumnsType.ProbCalc);

                if (ProbCalcPreferences.ProbCalcColumns != null)
                {
                    existingColumnList = ProbCalcPreferences.ProbCalcColumns.Select(column => column.ColumnID);
                }
            }

            // The menu list is rebuilt from scratch on each call, so it never keeps entries from a
            // previous tab.
            AddColumnNameList.Clear();

            // Offers every default column the user has not already placed: with defaults A, B, C
            // and saved columns A, C, only B is added.
            if (existingColumnList != null && defaultColumnList != null)
            {
                foreach (OAPositionsColumnNames.IOAPositionsColumnInfo column in defaultColumnList)
                {
                    if (!existingColumnList.Contains(column.ColumnID))
                    {
                        AddColumnNameList.Add(column);
                    }
                }
            }

            // Both menu-item visibility notifications are raised even when the list did not
            // change, so bound menus reevaluate after every rebuild.
            RaisePropertyChanged(CanShowAddMenuItemChangedEventArgs);
            RaisePropertyChanged(CanShowRemoveMenuItemChangedEventArgs);
        }

        /// <summary>
        /// Builds context for the PL Calc.
        /// </summary>
        /// <param name="strategyLegPositionItemData">The strategy leg position item data.</param>
        /// <param name="contextItem">The context item.</param>
        /// <param name="firstContext">set to true if this is the first context.</param>
        private void BuildPLCalculatorContext(IEnumerable<StrategyLegPositionItemData> strategyLegPositionItemData, Context contextItem, ref bool firstContext)
        {
            // While firstContext is true, a leg writes into the context passed in (the caller's
            // base context), and this method does not add it. Each later leg gets a fresh Context
            // that is added to ContextViewModel and to _context.
            foreach (StrategyLegPositionItemData item in strategyLegPositionItemData)
            {
                // Reassigning contextItem only changes the local parameter; the caller's variable
                // still refers to the context it passed.
                if (!firstContext)
                {
                    contextItem = new Context();
                }

                // A leg whose quote has not loaded still produces a context, but one that carries
                // at most an account number.
                if (item.QuoteData != null && item.QuoteData.Quote != null)
                {
                    if (item.Leg.SelectedAction != null)
                    {
                        contextItem["MLOAction"] = item.Leg.SelectedAction;
                    }

                    // The base context adopts the action of the first leg that has one, so later
                    // legs never overwrite it.
                    if (ContextViewModel.BaseContext["MLOAction"] == null && contextItem["MLOAction"] != null)
                    {
                        ContextViewModel.BaseContext["MLOAction"] = contextItem["MLOAction"];
                    }

                    contextItem.Symbol = item.QuoteData.Symbol;
                    Security security = item.QuoteData.Quote.Security;
                    contextItem["IsETF"] = security.IsETF;
                    // A negative leg quantity marks the context as short; zero and positive count
                    // as long.
                    contextItem["IsShort"] = item.Leg.Quantity < 0;

                    // ETF securities are reported to the context with the FixedIncome security
                    // type; every other type is passed through unchanged.
                    if (SecurityType.ETF.Equals(security.Type))
                    {
                        contextItem["SecurityType"] = SecurityType.FixedIncome;
                    }
                    else
                    {
                        contextItem["SecurityType"] = security.Type;
                    }

                    if (security.Type == SecurityType.Option)
                    {
                        contextItem["CallPut"] = item.Leg.CallPutIndicator.StartsWith("C") ? "C" : "P"; // Trimming C1 to C
                        contextItem["MLOExpiration"] = item.Leg.ExpirationDate;
                        contextItem["MLOStrike"] = item.Leg.Strike;
                    }

                    if (item.Leg.AccountType != null)
                    {
                        contextItem.AccountType = item.Leg.AccountType.ToString();
                    }

                    // A CUSIP is only supplied for stocks and mutual funds.
                    if (security.Type == SecurityType.Stock || security.Type == SecurityType.MutualFund)
                    {
                        contextItem["CUSIP"] = security.Cusip;
                    }
                }

                // The account number is applied whether or not the leg's quote is loaded.
                if (SelectedAccount != null)
                {
                    contextItem.AccountNumber = SelectedAccount.Number;
                }

                // Any context after the first marks the selection as multiple. The context is kept
                // in _context as well as in ContextViewModel.
                if (!firstContext)
                {
                    IsMultiple = true;
                    ContextViewModel.AddContext(contextItem);

                    // Save the context so that it does not check IsQuoteOnlyDataEligible every time ApplyContext is called for OA/PLCalc
                    _context.Add(contextItem);
                }
                // Because firstContext is passed by ref, clearing it here tells the caller's later
                // iterations to create new contexts instead of writing into the base one.
                firstContext = false;
            }

            // Right-click menus are notified after every leg batch, which happens before the
            // caller sets the buy/sell flags that follow some calls.
            RaisePropertyChanged(RightClickMenusChangedEventArgs);
        }

        /// <summary>
        /// Used to build context for multiple positions.
        /// </summary>
        private void BuildMultipleContext()
        {
            // Without an underlying quote no context is built, and the previous context, flags and
            // _context list stay as they were.
            if (QuoteItem == null || QuoteItem.Quote == null)
            {
                return;
            }

            // Reset the context list.
            _context.Clear();

            bool firstContext = true;
            List<String> strategyListing = new List<String>();

            int strategyCount = SelectedOptionPositions.OfType<StrategyPositionItemData>().Count();
            int legCount = SelectedOptionPositions.OfType<StrategyLegPositionItemData>().Count();

            // All trade-menu flags start false and are only switched on by the specific selection
            // shapes handled below.
            IsMultiple = false;
            IsBuyToOpenEnabled = false;
            IsBuyToCloseEnabled = false;
            IsSellToOpenEnabled = false;
            IsSellToCloseEnabled = false;
            IsTradeCloseStrategy = false;
            IsTradeSingleStrategy = false;
            IsTradeCustomStrategy = false;
            IsBuyToCloseEnabledInActionMenu = false;
            IsSellToCloseEnabledInActionMenu = false;

            ContextViewModel.ClearContext();
            // The first context is the view model's base context itself, so values written before
            // the loop apply to every order-entry seed.
            Context contextItem = ContextViewModel.BaseContext;

            // Always populate these values, regardless of single or multiple contracts selected.
            contextItem["ContractName"] = base.LocalContext[0]["ContractName"];
            // These base-context entries are set on every call, whether one contract or several
            // are selected.
            ContextViewModel.BaseContext["TabName"] = SelectedTab.ToString();
            contextItem["IsETF"] = false;
            contextItem["SecurityType"] = string.Empty;
            ContextViewModel.BaseContext["SeedFromOA"] = true;

            if (SelectedAccount != null)
            {
                contextItem.AccountNumber = SelectedAccount.Number;
            }

            if (SelectedPosition != null)
            {
                // The strategy name of the selected position is mapped to an order strategy, and
                // that mapping drives both ContextAction and seeding.
                OptionStrategy optionStrategy = ProfitLossHelper.GetMLOStrategy(SelectedPosition.StrategyName);
                contextItem["ContextAction"] = optionStrategy;

                // Set to true only for single strategy
                // Don't need to set SeedOptionsIntoMLO = false when we don't a match for the options strategy.
                // The default is false and all additions to this should be explicit based on a case.
                switch (optionStrategy)
                {
                    // Only these strategies seed options into order entry; any other mapped
                    // strategy leaves SeedOptionsIntoMLO unset.
                    case OptionStrategy.Probability:
                    case OptionStrategy.YieldEnhancement:
                    case OptionStrategy.DebitCallSpread:
                    case OptionStrategy.DebitPutSpread:
                    case OptionStrategy.CreditCallSpread:
                    case OptionStrategy.CreditPutSpread:
                    case OptionStrategy.CallCalendarSpread:
                    case OptionStrategy.PutDiagonalSpread:
                    case OptionStrategy.CallDiagonalSpread:
                        contextItem["SeedOptionsIntoMLO"] = true;
                        break;
                }
            }
            else
            {
                // With no selected position the selection is treated as a custom strategy and
                // options are always seeded.
                contextItem["SeedOptionsIntoMLO"] = true;
                contextItem["ContextAction"] = "Custom";
            }

            foreach (BaseOptionPositionItemData position in SelectedOptionPositions)
            {
                // Once the base context has been used, each position starts from a new Context.
                if (!firstContext)
                {
                    contextItem = new Context();
                }

                // If there is more than one position selected, seed with context containing underlying and security,
                // so the use does not have to select the underlying when at least one option position is selected.
                if (firstContext)
                {
                    // Disable MLO when more than one strategy is selected.
                    if (strategyCount > 1 || (strategyCount == 1 && legCount > 0 || (strategyCount == 0 && legCount > 1)))
                    {
                        // Disable MLO for Spreads.
                        if (contextItem["ContextAction"].ToString() != OptionStrategy.YieldEnhancement.ToString())
                        {
                            // By precedence the condition reads: several strategies, or one
                            // strategy plus a leg, or no strategy and two or more legs. For
                            // example, one strategy and one leg qualify, while a single leg alone
                            // does not. Unless the action is YieldEnhancement, the base context is
                            // seeded with the underlying and added, so positions after it get
                            // their own contexts.
                            contextItem.Symbol = QuoteItem.Quote.Security.Symbol;
                            contextItem["UnderlyingSymbol"] = QuoteItem.Quote.Security.Symbol;
                            
                            ContextViewModel.AddContext(contextItem);
                            firstContext = false;
                        }
                    }
                }

                if (position is StrategyPositionItemData)
                {
                    StrategyPositionItemData item = (StrategyPositionItemData)position;
                    // The simulated flag is stored under the shared column id so later consumers
                    // can tell simulated positions from held ones.
                    contextItem[OptionAnalyticsViewModel.IsSimulatedColumnId] = item.IsSimulatedPosition;

                    // Multiple select work - with single SLO and other stuff selected
                    // we need to check if there are more than one SLOs
                    // If there is a SLO + something else = make sure the stuff else gets added.
                    if (item.IsSLO && SelectedOptionPositions.Count == 1)
                    {
                        // A lone SLO seeds the underlying and its signed total quantity; simulated
                        // positions use the absolute quantity instead.
                        contextItem.Symbol = QuoteItem.Quote.Security.Symbol;
                        contextItem["UnderlyingSymbol"] = QuoteItem.Quote.Security.Symbol;
                        if (item.IsSimulatedPosition)
                        {
                            contextItem.OrderQuantity = Math.Abs(Convert.ToDouble(item.DisplayTotalQuantity));
                        }
                        else
                        {
                            contextItem.OrderQuantity = Convert.ToDouble(item.DisplayTotalQuantity);
                        }
                        // This path returns right after its legs, so the strategy-level flag
                        // evaluation after the loop is skipped for a lone SLO.
                        BuildPLCalculatorContext(item.StrategyLegs, contextItem, ref firstContext);
                        // Assumes the SLO has at least one leg. A first leg whose quote has not
                        // loaded leaves the flags unset.
                        if (item.StrategyLegs[0].QuoteData != null && item.StrategyLegs[0].QuoteData.Quote != null && item.StrategyLegs[0].QuoteData.Quote.Security.Type == SecurityType.Option)
                        {
                            // A positive total quantity enables buy-to-open and, for a held
                            // position, sell-to-close; zero or negative enables sell-to-open and
                            // buy-to-close.
                            if (item.DisplayTotalQuantity > 0)
                            {
                                IsBuyToOpenEnabled = true;
                                if (!item.IsSimulatedPosition)
                                {
                                    IsSellToCloseEnabled = true;
                                }
                            }
                            else
                            {
                                IsSellToOpenEnabled = true;
                                if (!item.IsSimulatedPosition)
                                {
                                    IsBuyToCloseEnabled = true;
                                }
                            }
                            // For held positions both closing actions are offered in the action
                            // menu, regardless of quantity sign.
                            if (!item.IsSimulatedPosition)
                            {
                                IsSellToCloseEnabledInActionMenu = true;
                                IsBuyToCloseEnabledInActionMenu = true;
                            }
                        }
                        return;
                    }

                    // Multiple Select Work - with a non-SLO trade and other stuff selected
                    // we need to check if there are more than one non-SLO
                    // If there is a non-SLO + something else = make sure the stuff else gets added.
                    if (item.StrategyLegs != null && item.StrategyLegs.Count > 1 && item.IsStrategy && strategyCount == 1)
                    {
                        // A multi-leg strategy that is the only strategy selected enables close
                        // and single-strategy trading, then returns; positions later in the
                        // selection are not processed.
                        IsTradeCloseStrategy = true;
                        IsTradeSingleStrategy = true;
                        BuildPLCalculatorContext(item.StrategyLegs, contextItem, ref firstContext);
                        return;
                    }

                    // Only SLO names are recorded in strategyListing, so the count comparison
                    // after the loop reveals whether every selected strategy was an SLO.
                    if (item.StrategyLegs != null && item.StrategyLegs.Count > 0)
                    {
                        if (item.IsSLO)
                        {
                            strategyListing.Add(item.StrategyName);
                        }

                        BuildPLCalculatorContext(item.StrategyLegs, contextItem, ref firstContext);
                    }
                    else
                    {
                        //// MLO context for SO.
                        contextItem.OrderQuantity = Convert.ToDouble(item.DisplayTotalQuantity);
                        // A strategy with no legs is seeded from the underlying quote, using the
                        // same ETF-to-FixedIncome mapping as the leg path.
                        if (QuoteItem != null && QuoteItem.Quote != null)
                        {
                            contextItem.Symbol = QuoteItem.Quote.Security.Symbol;
                            contextItem["UnderlyingSymbol"] = QuoteItem.Quote.Security.Symbol;
                            Security itemSecurity = QuoteItem.Quote.Security;
                            contextItem["IsETF"] = itemSecurity.IsETF;
                            if (SecurityType.ETF.Equals(itemSecurity.Type))
                            {
                                contextItem["SecurityType"] = SecurityType.FixedIncome;
                            }
                            else
                            {
                                contextItem["SecurityType"] = itemSecurity.Type;
                            }

                            if (itemSecurity.Type == SecurityType.Option)
                            {
                                contextItem["CallPut"] = itemSecurity.CallPutIndicator;
                                contextItem["MLOExpiration"] = itemSecurity.OptionExpirationDate;
                                contextItem["MLOStrike"] = QuoteItem.Quote.StrikePrice;
                            }

                            if (SelectedAccount != null)
                            {
                                contextItem.AccountNumber = SelectedAccount.Number;
                            }

                            if (itemSecurity.Type == SecurityType.Stock || itemSecurity.Type == SecurityType.MutualFund)
                            {
                                contextItem["CUSIP"] = itemSecurity.Cusip;
                            }
                        }

                        // As with legs, only non-first contexts are added and kept; the first one
                        // is the base context already in place.
                        if (!firstContext)
                        {
                            ContextViewModel.AddContext(contextItem);

                            // Save the context so that it does not check IsQuoteOnlyDataEligible every time ApplyContext is called for OA/PLCalc
                            _context.Add(contextItem);
                            IsMultiple = true;
                        }
                        firstContext = false;
                    }
                }
                else if (position is StrategyLegPositionItemData)
                {
                    StrategyLegPositionItemData positionItem = (StrategyLegPositionItemData)position;
                    // A selected leg seeds the underlying symbol into the current context before
                    // its own leg details are added.
                    contextItem.Symbol = QuoteItem.Quote.Security.Symbol;
                    contextItem["UnderlyingSymbol"] = QuoteItem.Quote.Security.Symbol;

                    contextItem[OptionAnalyticsViewModel.IsSimulatedColumnId] = positionItem.Leg.IsSimulated;
                    if (positionItem.Leg.IsSimulated)
                    {
                        // Simulated legs use the absolute quantity, so a simulated -3 becomes an
                        // order quantity of 3; held legs keep the sign.
                        contextItem.OrderQuantity = Math.Abs(Convert.ToDouble(positionItem.Leg.Quantity));
                    }
                    else
                    {
                        contextItem.OrderQuantity = Convert.ToDouble(positionItem.Leg.Quantity);
                    }

                    // The leg is wrapped in a one-item list so it shares the strategy path's
                    // context building and firstContext handling.
                    BuildPLCalculatorContext(new List<StrategyLegPositionItemData> { positionItem }, contextItem, ref firstContext);

                    // Buy/sell flags are only set when this leg is the whole selection and its
                    // quote is an option.
                    if (positionItem.QuoteData != null && positionItem.QuoteData.Quote != null && positionItem.QuoteData.Quote.Security.Type == SecurityType.Option && SelectedOptionPositions.Count == 1)
                    {
                        if (positionItem.Leg != null && positionItem.Leg.Quantity > 0)
                        {
                            IsBuyToOpenEnabled = true;
                            if (!positionItem.Leg.IsSimulated)
                            {
                                IsSellToCloseEnabled = true;
                            }
                        }
                        else
                        {
                            IsSellToOpenEnabled = true;
                            if (!positionItem.Leg.IsSimulated)
                            {
                                IsBuyToCloseEnabled = true;
                            }
                        }
                    }
                }
            }

            // Two or more loose legs with no strategy allow a custom strategy trade.
            if (strategyCount == 0 && legCount > 1)
            {
                IsTradeCustomStrategy = true;
            }
            else if (strategyCount > 0)
            {
                // With strategies selected, custom trading needs at most four strategies, all of
                // them SLOs, and every selected position an option. For example, two option SLOs
                // qualify, while five SLOs or an SLO plus a stock clear all three strategy flags.
                if (strategyListing != null && strategyCount <= 4 && strategyCount == strategyListing.Count)
                {
                    if (SelectedOptionPositions.All(p => p.IsOption))
                    {
                        IsTradeCustomStrategy = true;
                    }
                    else
                    {
                        IsTradeCustomStrategy = false;
                        IsTradeCloseStrategy = false;
                        IsTradeSingleStrategy = false;
                    }
                }
                else
                {
                    IsTradeCustomStrategy = false;
                    IsTradeCloseStrategy = false;
                    IsTradeSingleStrategy = false;
                }
            }

            // A single notification covers all the flags set above, for the paths that reach the
            // end of the loop.
            RaisePropertyChanged(RightClickMenusChangedEventArgs);
        }

        /// <summary>
        /// Displays the prob chart.
        /// </summary>
        private void DisplayProbChart()
        {
            // The chart is only driven when a quote is loaded and the security is not a pink-sheet
            // listing.
            if (Quote != null && !IsPinkSheets)
            {
                // When the chart already shows the selected symbol it is redrawn, which skips
                // reseeding its quote fields and running a new search.
                if (!string.IsNullOrWhiteSpace(OCViewModel.Symbol) && OCViewModel.Symbol.Equals(SelectionSymbol))
                {
                    OCViewModel.RedrawCommand.Execute();
                }
                else
                {
                    OCViewModel.SecurityType = Quote.Security.Type.ToString();
                    OCViewModel.Symbol = SelectionSymbol;
                    OCViewModel.FullName = Quote.Security.Description;
                    OCViewModel.IsOptionable = !IsNonOptionable;

                    // Day prices are copied from the current quote before the search so the chart
                    // starts from the same values.
                    OCViewModel.Open = Quote.OpenPrice;
                    OCViewModel.High = Quote.DayHigh;
                    OCViewModel.Low = Quote.DayLow;
                    OCViewModel.Last = Quote.LastPrice;

                    //// Historical Data Period
                    if (base.LocalContext[0]["SelectedHistoricalDataPeriod"] != null)
                    {
                        int numOfMonths;

                        // The saved period is stored as text. An unparseable value keeps the
                        // current selection, while a parsed value with no matching period sets the
                        // selection to null.
                        if (int.TryParse(base.LocalContext[0]["SelectedHistoricalDataPeriod"].ToString(), out numOfMonths))
                        {
                            OCViewModel.SelectedHistoricalDataPeriod = OCViewModel.HistoricalDataPeriods
                                .FirstOrDefault(h => h.NumberOfMonths == numOfMonths);
                        }
                    }

                    ////  Standard Deviations
                    if (base.LocalContext[0]["SelectedStandardDeviations"] != null)
                    {
                        int numOfDeviations;

                        // Standard deviations follow the same rule: text that does not parse is
                        // ignored, and a number with no matching entry clears the selection.
                        if (int.TryParse(base.LocalContext[0]["SelectedStandardDeviations"].ToString(), out numOfDeviations))
                        {
                            OCViewModel.SelectedStandardDeviations = OCViewModel.StandardDeviations
                                .FirstOrDefault(s => s.NumberOfStandardDeviations == numOfDeviations);
                        }
                    }

                    // The quote time is only passed on when present, so a missing time keeps the
                    // chart's previous value.
                    DateTime? lastDateTime = Quote.LastDateTime;
                    if (lastDateTime != null)
                    {
                        OCViewModel.QuoteDateTime = Quote.LastDateTime.Value;
                    }

                    // The search runs last, after every seed value above has been set.
                    OCViewModel.SearchCommand.Execute();
                }
            }
        }
    }
}
