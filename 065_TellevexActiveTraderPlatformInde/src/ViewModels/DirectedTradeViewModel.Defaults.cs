/*
 * Fills in and maintains default values on a directed-trade ticket held in CurrentTrade.
 * ApplyDefaults picks a route, TIF and condition from stored preferences, but only for fields the
 * trade has not set yet, and it detaches the trade's PropertyChanged handler while doing so.
 * SeedTicket fills the ticket from context, once for a new order and on every call for a replace.
 * UsePersistedData overwrites the ticket's fields from saved data. The other helpers set button
 * labels, publish an analytics message, open a prospectus browser and check whether the account
 * holds the security in margin positions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;
using Trade = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        private void ApplyDefaults()
        {
            // The handler is detached so that the default assignments below do not reach
            // OnCurrentTradePropertyChanged; it is reattached at the end of the method.
            CurrentTrade.PropertyChanged -= OnCurrentTradePropertyChanged;

            // Set Route to favorite route only if user has not already set it
            if (CurrentTrade.Route == null)
            {
                MarketplaceData mktData = null;
                if (CurrentTrade.IsDirectedEquity)
                {
                    // When the stock route preference equals BOOK_SORTBY_EXCHANGE, the route
                    // depends on the quote's primary exchange. Otherwise the preference itself
                    // names the marketplace.
                    if (BOOK_SORTBY_EXCHANGE.Equals(_dtTradePreferences.StockDefaultRoute))
                    {
                        // For example, a PrimaryExchange of "NASDAQ-NMS" selects the marketplace
                        // named by StockNASDAQDefaultRoute, and "NYSE ARCA" selects
                        // StockNYSEDefaultRoute.
                        if ("NSDQ".Equals(Quote.PrimaryExchange) || "NASDAQ-NMS".Equals(Quote.PrimaryExchange))
                        {
                            mktData = CurrentTrade.CurrentMarketplaceData.FirstOrDefault(m => m.Marketplace.Equals(_dtTradePreferences.StockNASDAQDefaultRoute));
                        }
                        else if ("NYSE".Equals(Quote.PrimaryExchange) || "NYSE ARCA".Equals(Quote.PrimaryExchange))
                        {
                            mktData = CurrentTrade.CurrentMarketplaceData.FirstOrDefault(m => m.Marketplace.Equals(_dtTradePreferences.StockNYSEDefaultRoute));
                        }
                        else
                        {
                            // Default to AMEX since we don't have another option specified
                            mktData = CurrentTrade.CurrentMarketplaceData.FirstOrDefault(m => m.Marketplace.Equals(_dtTradePreferences.StockAmexDefaultRoute));
                        }
                    }
                    else
                    {
                        mktData = CurrentTrade.CurrentMarketplaceData.FirstOrDefault(m => m.Marketplace.Equals(_dtTradePreferences.StockDefaultRoute));
                    }
                }
                else if (CurrentTrade.IsDirectedOption)
                {
                    // For an option trade the route is looked up by OptionsDefaultRoute. For a
                    // trade that is neither equity nor option, mktData stays null and no route is
                    // set.
                    mktData = CurrentTrade.CurrentMarketplaceData.FirstOrDefault(m => m.Marketplace.Equals(_dtTradePreferences.OptionsDefaultRoute));
                }

                // The preferred route is applied only if it exists in the current marketplace data
                // and the market time helper reports it available; otherwise Route stays null.
                if (mktData != null && CurrentTrade.DTMarketTimeHelper.IsRouteAvailable(mktData))
                {
                    CurrentTrade.Route = mktData;
                }
            }

            if (DTSelectedSecurityType.Equals(DIRECTED_TRADE_STOCK))
            {
                if (CurrentTrade.TIF == null)
                {
					// The stock TIF preference is matched by code against the full TIF list.
					Trade.TIFItem tifItem = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == _tradePreferences.StockTIF);

                    // The preference is applied only if the ticket's currently offered TIF list
                    // contains it.
                    if (CurrentTrade.TIFList.View.Contains(tifItem))
                    {
                        CurrentTrade.TIF = tifItem;
                    }
                }

                if (CurrentTrade.Condition == null)
                {
                    // The stock condition follows the same pattern: match by code in the full
                    // list, then apply it only if the offered list contains it.
                    Trade.ConditionItem condition = Trade.AllConditionList.FirstOrDefault(cond => cond.Code == _tradePreferences.StockCondition);
                    if (CurrentTrade.ConditionList.View.Contains(condition))
                    {
                        CurrentTrade.Condition = condition;
                    }
                }
            }

            if (DTSelectedSecurityType.Equals(DIRECTED_TRADE_OPTION))
            {
                if (CurrentTrade.TIF == null)
                {
					Trade.TIFItem tifItem = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == _tradePreferences.OptionTIF);
					// If the option TIF preference resolves to the entry whose key is None, the
					// item with code "D" is used instead.
					if (tifItem.Key == Trade.TIFs.None)
					{
						tifItem = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == "D");
					}

                    if (CurrentTrade.TIFList.View.Contains(tifItem))
                    {
                        CurrentTrade.TIF = tifItem;
                    }
                }

                if (CurrentTrade.Condition == null)
                {
                    Trade.ConditionItem condition = Trade.AllConditionList.FirstOrDefault(cond => cond.Code == _tradePreferences.OptionCondition);
                    if (CurrentTrade.ConditionList.View.Contains(condition))
                    {
                        CurrentTrade.Condition = condition;
                    }
                }
            }

            // Removing before adding leaves exactly one subscription, even if the handler was
            // attached again during the steps above.
            CurrentTrade.PropertyChanged -= OnCurrentTradePropertyChanged;
            CurrentTrade.PropertyChanged += OnCurrentTradePropertyChanged;
        }

        private void SeedTicket()
        {
            // For a replace, TradeState is RequestInFlight while the ticket is refilled from
            // context and the button text is updated, and it is set to Edit afterwards.
            if (CurrentTrade.IsReplace)
            {
                CurrentTrade.TradeState = Trade.TradeOperationType.RequestInFlight;
                SetTicketFromContext();
                SetButtonText();
                CurrentTrade.TradeState = Trade.TradeOperationType.Edit;
            }
            else if (!_isSeedingComplete)
            {
                // The flag is set before seeding, so a new order is seeded from context only on
                // the first call.
                _isSeedingComplete = true;
                SetTicketFromContext();
            }

            // The IsReplace notification is raised on every call, including calls that change
            // nothing.
            CurrentTrade.RaiseProperty("IsReplace");
        }

        private void OpenProspectusLink(object param)
        {
            // The context names the security by CUSIP and asks for the ProspectusLink endpoint;
            // LaunchBrowserWithContext receives it.
            Context ctxt = new Context();
            ctxt["SecurityIdType"] = "CUSIP";
            ctxt["SecurityId"] = CurrentTrade.Security.Cusip;
            ctxt["endpoint"] = "ProspectusLink";
            ContextViewModel.LaunchBrowserWithContext.Execute(ctxt);
        }

        ///<summary> Sets the text for the two button modes: "Preview/Place" or "Preview/Replace Order" </summary>
        private void SetButtonText()
        {
            // When SkipSLOPreview is set, the first button becomes the final action, so it shows
            // "Place" or "Replace Order" instead of "Preview".
            if (!_tradePreferences.SkipSLOPreview)
            {
                PreviewPlaceButtonText = "Preview";
            }
            else
            {
                PreviewPlaceButtonText = CurrentTrade.IsReplace ? "Replace Order" : "Place";
            }
            PlaceButtonText = CurrentTrade.IsReplace ? "Replace Order" : "Place";
        }

        private void UsePersistedData(PersistedData data)
        {
            // Without persisted data the ticket is left unchanged.
            if (data.HasData)
            {
                // The current route is kept so it can be restored if the saved marketplace is not
                // in the current marketplace data.
                MarketplaceData currentRoute = CurrentTrade.Route;
                // All five selections are cleared before any saved value is assigned, so the new
                // values are set starting from empty fields.
                CurrentTrade.TradeAction = null;
                CurrentTrade.OrderType = null;
                CurrentTrade.Route = null;
                CurrentTrade.TIF = null;
                CurrentTrade.Condition = null;

                CurrentTrade.TradeAction = data.TradeAction;
                CurrentTrade.OrderType = data.OrderType;
                CurrentTrade.Route = CurrentTrade.CurrentMarketplaceData.FirstOrDefault(route => route.Marketplace.Equals(data.Route));
                if(CurrentTrade.Route==null)
                {
                    CurrentTrade.Route = currentRoute;
                }
                CurrentTrade.TIF = data.TIF;
                CurrentTrade.Condition = data.Condition;
                // Numeric saved values are stored on the trade as strings.
                CurrentTrade.LimitStopPrice = data.LimitStop.ToString();
                CurrentTrade.StopPrice = data.Stop.ToString();
                CurrentTrade.Amount = data.TrailAmt.ToString();
                CurrentTrade.DiscretionaryAmount = data.DiscretionaryAmt.ToString();
                CurrentTrade.DisplayQuantity = data.DisplayQty;
            }
        }

        private void SetOmniture(string selectedsecuritytype, OmnitureSource omnituresource, OmnitureEvent omnitureevent)
        {
            // TargetAction is the stock constant only when the given type equals it; any other
            // value, including null, maps to the option constant.
            OmnitureSubject omniturSubject = new OmnitureSubject()
            {
                SourceViewname = DirectedTradeViewText,
                Event = omnitureevent,
                Source = omnituresource,
                TargetAction = DIRECTED_TRADE_STOCK.Equals(selectedsecuritytype) ? DIRECTED_TRADE_STOCK : DIRECTED_TRADE_OPTION
            };
            // The subject is published to observers through the singleton messaging service.
            MessagingService<OmnitureSubject>.Instance.NotifyObservers(omniturSubject);
        }

        private bool IsSecurityAvailableAsMarginInPositions()
        {
            // An equity trade checks the stock quote, and any other trade checks the option quote.
            var quoteToLookup = CurrentTrade.IsDirectedEquity ? Quote : OptionQuote;
            // Positions are inspected only for limited-margin accounts or when Restriction 81 is
            // enabled on the trade.
            if (SelectedAccount != null && (SelectedAccount.IsLimitedMarginAccount || (CurrentTrade != null && CurrentTrade.IsRestriction81Enabled)))
            {
                if (ContextViewModel.Positions != null && quoteToLookup != null && quoteToLookup.Security != null)
                {
                    // Positions are looked up per account by the account number.
                    ReadOnlyObservableCollection<Position> pos = ContextViewModel.Positions[SelectedAccount.Number];
                    if (pos != null)
                    {
                        // The method returns true when a position matches the quoted symbol and
                        // has AccountType "Margin".
                        return pos.Any(pos1 => pos1.Symbol.Equals(quoteToLookup.Security.Symbol) && pos1.AccountType == "Margin");
                    }
                }
            }
            // Any failed precondition, such as a missing account, missing positions or a missing
            // quote, yields false.
            return false;
        }
    }
}
