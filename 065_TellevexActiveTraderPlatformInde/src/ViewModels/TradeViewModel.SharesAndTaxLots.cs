/*
 * Finds the held position that matches the trade ticket's symbol, security type, trade type and
 * action, and decides from it whether the tax-lot indicator shows. It also requests balances and
 * positions for the selected account, with each result handed to a completion callback. Trade
 * category and quantity type are derived from the security type, and for funds also from the
 * action. The tax lots dialog runs on this same view model, so the specified-share total and the
 * gain/loss split read the TaxLots that the dialog edits. The remaining helpers size the trade
 * tool layout and return specified lots in column order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using System.Windows;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class TradeViewModel : BaseQuoteViewModel, ITradeViewModel, ITaxLotsViewModel
    {
        /// <summary>
        /// Resets the indicator and PositionData first, so any path that finds no match leaves both
        /// cleared. It then keeps the first position that fits the ticket, and only a found
        /// position can turn the indicator on.
        /// </summary>
        private void GetOwnedShares()
        {
            //Default options populated.
            IsTaxLotIndicatorVisible = false;
            PositionData = null;
            // Nothing is matched unless DisplaySymbol is non-blank and a Positions list is loaded.
            // A missing security or a missing action also leaves the defaults in place.
            if (!string.IsNullOrWhiteSpace(DisplaySymbol) && Positions != null)
            {
                if (TradeItem.Security != null)
                {
                    // Symbols are compared ignoring case under the current culture, so "abc" and
                    // "ABC" both match. Every branch below then filters this list only by account
                    // type and, for one security type, by quantity sign.
                    List<Position> relatedEntries = Positions.Where(p => p.Symbol.Equals(Symbol, StringComparison.CurrentCultureIgnoreCase)).ToList();

                    if (TradeItem.TradeAction != null)
                    {
                        switch (TradeItem.Security.Type)
                        {
                            case SecurityType.Stock:
                                switch (TradeItem.TradeAction.Key)
                                {
                                    // For a stock sell, a Cash trade type picks the "Cash" account
                                    // entry and any other trade type picks the "Margin" entry.
                                    // Stock actions other than Sell and BuyToCover leave
                                    // PositionData null.
                                    case Trade.Actions.Sell:
                                        if (Trade.TradeTypes.Cash.Equals(TradeItem.TradeType.Key))
                                        {
                                            PositionData = relatedEntries.Where(p => "Cash".Equals(p.AccountType)).FirstOrDefault();
                                        }
                                        else
                                        {
                                            PositionData = relatedEntries.Where(p => "Margin".Equals(p.AccountType)).FirstOrDefault();
                                        }
                                        break;
                                    case Trade.Actions.BuyToCover:
                                        // BuyToCover looks for an account type equal to
                                        // ShortValue. That same constant is compared against
                                        // HoldingPeriod in CalculateGainLoss.
                                        PositionData = relatedEntries.Where(p => ShortValue.Equals(p.AccountType)).FirstOrDefault();
                                        break;
                                }
                                break;
                            // For this security type the quantity sign must fit the closing
                            // direction. SellToClose needs a positive quantity and BuyToClose a
                            // negative one. For example, a Cash entry with Quantity 5 matches
                            // SellToClose, while one with -5 matches only BuyToClose.
                            case SecurityType.CDIndexFutureDartIndex:
                                switch (TradeItem.TradeType.Key)
                                {
                                    case Trade.TradeTypes.Cash:
                                        switch (TradeItem.TradeAction.Key)
                                        {
                                            case Trade.Actions.SellToClose:
                                                PositionData = relatedEntries.Where(p => "Cash".Equals(p.AccountType)
                                                    && p.Quantity > 0).FirstOrDefault();
                                                break;
                                            case Trade.Actions.BuyToClose:
                                                PositionData = relatedEntries.Where(p => "Cash".Equals(p.AccountType)
                                                    && p.Quantity < 0).FirstOrDefault();
                                                break;
                                        }
                                        break;
                                    case Trade.TradeTypes.Margin:
                                        switch (TradeItem.TradeAction.Key)
                                        {
                                            case Trade.Actions.SellToClose:
                                                PositionData = relatedEntries.Where(p => "Margin".Equals(p.AccountType)
                                                    && p.Quantity > 0).FirstOrDefault();
                                                break;
                                            case Trade.Actions.BuyToClose:
                                                PositionData = relatedEntries.Where(p => "Margin".Equals(p.AccountType)
                                                    && p.Quantity < 0).FirstOrDefault();
                                                break;
                                        }
                                        break;
                                }
                                break;
                            // Funds and cash alternatives are matched by account type alone,
                            // whatever the action is. They still need a non-null action because of
                            // the outer check.
                            case SecurityType.CashAlternative:
                            case SecurityType.MutualFund:
                                switch (TradeItem.TradeType.Key)
                                {
                                    case Trade.TradeTypes.Cash:
                                        PositionData = relatedEntries.Where(p => "Cash".Equals(p.AccountType)).FirstOrDefault();
                                        break;
                                    case Trade.TradeTypes.Margin:
                                        PositionData = relatedEntries.Where(p => "Margin".Equals(p.AccountType)).FirstOrDefault();
                                        break;
                                }
                                break;
                        }
                    }

                    //If there's position, the icon needs to show only when taxloticon is true.
                    if (PositionData != null)
                    {
                        // The indicator shows only when the position is not NIGO, BasisMethod is
                        // exactly "Lot" and QuantityMatchCode is exactly "0". For example, "Lot"
                        // with code "1" keeps it hidden.
                        IsTaxLotIndicatorVisible = !PositionData.PositionNIGO
                            && !string.IsNullOrEmpty(PositionData.BasisMethod) && PositionData.BasisMethod.Equals("Lot")
                            && !string.IsNullOrEmpty(PositionData.QuantityMatchCode) && PositionData.QuantityMatchCode.Equals("0");
                    }
                }
            }
        }

        /// <summary>
        /// Go fetch balances for the selected account
        /// </summary>
        private void LoadBalancesForSelectedAccount()
        {
            // Builds a cash-balance request for the current AccountData. The response goes to
            // OnBalanceRequestComplete through the Request wrapper invoked on BalanceService.
            BalanceRequest request = new BalanceRequest();
            request.Account = this.AccountData;
            request.Operation = BalanceRequestType.Cash;

            Request<BalanceRequest, ResponseWrapper<AccountBalances>> requestTrade = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(request, OnBalanceRequestComplete);
            requestTrade.Invoke(BalanceService);
        }

        private void LoadPositionForSelectedAccount()
        {
            // Clears the old position and raises change notifications for owned shares, the long
            // description and specific-lot trading. Bound views then stop showing the previous
            // account's values until OnPositionRequestComplete supplies new data.
            PositionData = null;
            this.RaisePropertyChanged(OwnedSharesPropertyChangedEventArg);
            this.RaisePropertyChanged(OwnedSharesLongDescriptionPropertyChangedEventArg);
            this.RaisePropertyChanged(CanTradeSpecificLotsChangedEventArgs);

            // The position request is keyed by the account number alone, so AccountData must be
            // set before this runs.
            Request<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>> requestTrade = new Request<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>>(AccountData.Number, OnPositionRequestComplete);
            requestTrade.Invoke(PositionService);
        }

        /// <summary>
        /// Maps the security type to a trade category. Types other than the four listed leave
        /// TradeCategory as it was.
        /// </summary>
        private void GetTradeCategoryType()
        {
            if (TradeItem.Security != null)
            {
                switch (TradeItem.Security.Type)
                {
                    case SecurityType.Stock:
                    case SecurityType.CDIndexFutureDartIndex:
                        TradeItem.TradeCategory = Trade.TradeCategoryTypes.EquityOptionETF;
                        break;
                    case SecurityType.MutualFund:
                    case SecurityType.CashAlternative:
                        TradeItem.TradeCategory = Trade.TradeCategoryTypes.MutualFund;
                        break;
                }
            }
        }

        /// <summary>
        /// Stocks and this index type always trade in Shares. For funds and cash alternatives, the
        /// dollar-based actions pick Dollars and the share-based ones pick Shares. A null or
        /// unlisted action leaves QuantityType unchanged.
        /// </summary>
        private void GetTradeQuantityType()
        {
            if (TradeItem.Security != null)
            {
                switch (TradeItem.Security.Type)
                {
                    case SecurityType.Stock:
                    case SecurityType.CDIndexFutureDartIndex:
                        // FirstOrDefault gives null if AllQuantityTypeList has no entry with this
                        // key.
                        TradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Shares);
                        break;
                    case SecurityType.MutualFund:
                    case SecurityType.CashAlternative:
                        if (TradeItem.TradeAction != null)
                        {
                            switch (TradeItem.TradeAction.Key)
                            {
                                case Trade.Actions.MFBuy:
                                case Trade.Actions.MFSellDollars:
                                case Trade.Actions.ExchangeDollars:
                                    TradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Dollars);
                                    break;
                                case Trade.Actions.MFSellShares:
                                case Trade.Actions.ExchangeShares:
                                    TradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Shares);
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        private void OpenTaxLotsChildWindow(ATWindow parentWindow)
        {
            // The dialog is created by name through ClassFactory and bound to this view model. Its
            // edits therefore land directly in TaxLots and TradeItem.
            ATModalWindow taxlotsWindow = ClassFactory.CreateInstance<ATModalWindow>("TaxLotsView");
            taxlotsWindow.DataContext = this;

            if (parentWindow != null)
            {
                // Only with a parent window is the dialog owned, and only then is the close
                // handler attached. With no parent, it opens unowned and nothing is refocused.
                taxlotsWindow.Owner = parentWindow.FloatingWindow;

                taxlotsWindow.Closed += delegate
                {
                    TextBox qtyTextbox = parentWindow.FindVisualDecendantElement<TextBox>("txtQty");
                    if (qtyTextbox != null)
                    {
                        // Focus returns to the parent's txtQty box only when a non-zero quantity
                        // was entered. A null or zero quantity leaves focus where it is.
                        if (TradeItem.Quantity.HasValue && TradeItem.Quantity != 0)
                        {
                            qtyTextbox.Focus();
                        }
                    }
                };
            }

            taxlotsWindow.ShowDialog();
        }

        private void CalculateSpecifiedShares()
        {
            long tempSpecifiedShares = 0;

            if (TaxLots != null)
            {
                // Unspecified lots count as 0, and no TaxLots gives 0. For example, lots specified
                // as 100, null and 50 give 150.
                tempSpecifiedShares = TaxLots.Sum(item => item.QuantitySpecified.GetValueOrDefault());
            }
            SpecifiedShares = tempSpecifiedShares;
        }

        /// <summary>
        /// Each lot adds its specified share of UnrealizedGainLoss, using QuantitySpecified divided
        /// by QuantityAvailable as the fraction. A fully specified lot adds its whole gain/loss and
        /// an unspecified one adds nothing. All three totals are rebuilt from zero on every call.
        /// </summary>
        public void CalculateGainLoss()
        {
            var tempShortTerm = 0.00;
            var tempLongTerm = 0.00;
            var tempNonIndividualAccountGL = 0.00;

            if (TaxLots != null)
            {
                foreach (TaxLot taxlot in TaxLots)
                {
                    // The retirement flag comes from the ticket's account, not from the lot, so
                    // every lot takes the same branch. A retirement account fills only
                    // UnrealizedGainLoss, and any other account fills only the short and long
                    // totals.
                    if (!this.TradeItem.AccountData.Indicators.IsRetirementAccount)
                    {
                        if (taxlot.HoldingPeriod == ShortValue)
                        {
                            tempShortTerm = tempShortTerm + (taxlot.QuantitySpecified.GetValueOrDefault() / taxlot.QuantityAvailable) * taxlot.UnrealizedGainLoss;
                        }
                        else if (taxlot.HoldingPeriod == LongValue)
                        {
                            // Lots whose HoldingPeriod is neither ShortValue nor LongValue are
                            // left out of the non-retirement totals.
                            tempLongTerm = tempLongTerm + (taxlot.QuantitySpecified.GetValueOrDefault() / taxlot.QuantityAvailable) * taxlot.UnrealizedGainLoss;
                        }
                    }
                    else
                    {
                        tempNonIndividualAccountGL = tempNonIndividualAccountGL + (taxlot.QuantitySpecified.GetValueOrDefault() / taxlot.QuantityAvailable) * taxlot.UnrealizedGainLoss;
                    }
                }
            }

            //setting the gain/loss properties.
            this.UnrealizedGainLoss = tempNonIndividualAccountGL;
            this.LongTermGL = tempLongTerm;
            this.ShortTermGL = tempShortTerm;
        }

        private void UpdateTradeToolSize()
        {
            // The GTC field adds height only while custom GTC is shown and no warning is present.
            // A warning therefore replaces the GTC height rather than stacking with it.
            int gtcHeight = _showCustomGTC && !IsWarningPresent ? GTCFieldHeight : 0;
            int warningHeight = IsWarningPresent ? WarningHeight : 0;

            // In replace mode the height is 367 plus any warning, with GTC ignored. Otherwise it
            // is 408 plus warning and GTC. For example, a new order with a warning is 408 +
            // WarningHeight, since the GTC height drops to 0.
            double toolHeight = TradeItem.IsReplace ? 367 + warningHeight : 408 + warningHeight + gtcHeight;
            this.ToolLayoutProperties.ToolSize = new Size(264, toolHeight);

            // The collapsed height adds both extras whether or not the ticket is a replace.
            this.ToolLayoutProperties.CollapsedHeight = 339 + warningHeight + gtcHeight;

            int errorWarningHeight = TradeItem.IsReplace ? WarningHeight : 0;
            // Replace mode adds one more WarningHeight to the preview field, on top of any warning
            // already counted.
            this.PreviewFieldHeight = DefaultPreviewFieldHeight + warningHeight + gtcHeight + errorWarningHeight;
        }

        /// <summary>
        /// Returns a new list sorted ascending on the chosen column's value. Null or empty input
        /// returns null. An empty property name or an unlisted column returns the same list
        /// instance unsorted. The Direction in sortDescription is not read.
        /// </summary>
        protected List<TaxLot> GetSortedSpecifiedLots(List<TaxLot> lots, SortDescription sortDescription)
        {
            List<TaxLot> returnList = null;

            if (lots != null && lots.Count > 0)
            {
                if (!string.IsNullOrEmpty(sortDescription.PropertyName))
                {
                    switch (sortDescription.PropertyName)
                    {
                        case "QuantityAvailableColumn":
                        case "QuantitySpecifiedColumn":
                            // Both quantity columns sort by QuantityAvailable, so sorting on the
                            // specified column does not follow the specified amounts.
                            returnList = lots.OrderBy(lot => lot.QuantityAvailable).ToList();
                            break;
                        case "CostBasisColumn":
                            returnList = lots.OrderBy(lot => lot.CostBasis).ToList();
                            break;
                        case "UnrealizedGLColumn":
                            returnList = lots.OrderBy(lot => lot.UnrealizedGainLoss).ToList();
                            break;
                        case "DateAcquiredColumn":
                            returnList = lots.OrderBy(lot => lot.DateAcquired).ToList();
                            break;
                        case "HoldingPeriodColumn":
                            returnList = lots.OrderBy(lot => lot.HoldingPeriod).ToList();
                            break;
                        default:
                            returnList = lots;
                            break;
                    }
                }
                else
                {
                    returnList = lots;
                }
            }
            return returnList;
        }
    }
}
