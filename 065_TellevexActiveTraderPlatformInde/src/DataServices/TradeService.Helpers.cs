/*
 * Turns trade data into the request pieces the service sends and reads marketplace XML back into
 * objects. GetTradeLotsParameters and GetTimeInForceArgs build outgoing parameters: the first
 * returns a query-style string of tax lots, and the second adds time-in-force entries to an
 * argument dictionary. BindToMarketData and BindToMarketDataForOptions turn marketplace XML into
 * lists of MarketplaceData, one for equity routes and one for option exchanges. The action-code
 * helpers reduce trade actions to short codes, and PublishTradeConfirmNotification passes a trade
 * to observers through the shared messaging service. MarketplaceDataRequest carries the account,
 * symbol and option flag for a marketplace request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Services;
using MessageService = Tellevex.Kali.Common.Services.MessagingService<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.InternalTradeAlertSubject>;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class TradeService : Kali.Common.Abstractions.BaseHttpService, ITradeService
    {
        #region Trade Order parameters tags

        /// <summary>
        /// Each lot adds seven tag=value pairs, and the lot's 1-based index goes between tag and
        /// '='. For example, the second lot writes LotQuantityTag + "2=" + quantity, then
        /// TradeLotQuantityTag + "2=" and so on. An empty list returns an empty string.
        /// </summary>
        private string GetTradeLotsParameters(List<TaxLot> taxLots)
        {
            var tradeLotsString = new StringBuilder();
            var tradelotCount = 1;
            foreach (var tradeLot in taxLots)
            {
                var tradeLotSeperator = tradelotCount + "=";

                // The '&' goes in only before the second and later lots, so the result never
                // starts with a separator.
                if (tradeLotsString.Length > 0)
                {
                    tradeLotsString.Append('&');
                }

                // When the specified quantity is null or not positive, the tag is still written
                // with an empty value, so every lot carries the same set of keys.
                if (tradeLot.QuantitySpecified > 0 && tradeLot.QuantitySpecified != null)
                {
                    tradeLotsString.Append(LotQuantityTag + tradeLotSeperator + tradeLot.QuantitySpecified);
                }
                else
                {
                    tradeLotsString.Append(LotQuantityTag + tradeLotSeperator);
                }
                // Numeric values use the invariant culture, so the decimal separator is always '.'
                // whatever the machine's culture. DateAcquired and HoldingPeriod are appended with
                // their default formatting.
                tradeLotsString.Append('&').Append(TradeLotQuantityTag).Append(tradeLotSeperator).Append(
                    tradeLot.QuantityAvailable.ToString(CultureInfo.InvariantCulture));
                tradeLotsString.Append('&').Append(TradeLotDateAcquiredTag).Append(tradeLotSeperator).Append(
                    tradeLot.DateAcquired);
                tradeLotsString.Append('&').Append(TradeLotCostBasisPerShareTag).Append(tradeLotSeperator).Append(
                    tradeLot.CostBasisPerShare.ToString(CultureInfo.InvariantCulture));
                tradeLotsString.Append('&').Append(TradeLotNetGainLossTag).Append(tradeLotSeperator).Append(
                    tradeLot.UnrealizedGainLoss.ToString(CultureInfo.InvariantCulture));
                tradeLotsString.Append('&').Append(TradeLotHolidingPeriodTag).Append(tradeLotSeperator).Append(
                    tradeLot.HoldingPeriod);
                tradeLotsString.Append('&').Append(TradeLotEventIDTag).Append(tradeLotSeperator).Append(tradeLot.EventID);
                
                tradelotCount++;
            }

            return tradeLotsString.ToString();
        }

        /// <summary>
        /// A route time without its leading zero ("93000") gets it back before it is read.
        /// </summary>
        private static DateTime ParseRouteTime(string time)
        {
            // Only a string of exactly five characters is padded, so "93000" becomes "093000" and
            // reads as 09:30:00. Any other length goes to ParseExact unchanged and must be six
            // digits of 24-hour time, or a FormatException is thrown.
            return DateTime.ParseExact(time.Length == 5 ? "0" + time : time, "HHmmss", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Maps each marketplace summary element to one MarketplaceData. Every time field is read
        /// as hours, minutes and seconds, so "93000" reads as 9:30:00 on today's date. An empty or
        /// malformed time, or a display quantity that is not a number, throws a FormatException
        /// during ToList.
        /// </summary>
        private List<MarketplaceData> BindToMarketData(XDocument xmlData)
        {
            // Each flag is true only for an exact, case-sensitive "Y". A missing element, "y" or
            // "N" all give false.
            var retValue = xmlData.Descendants(MPSummaryTag)
                .Select(
                    data =>
                    new MarketplaceData
                        {
                            Marketplace = data.GetElemValue(MarketPlaceTag),
                            RoutingCode = data.GetElemValue("ROUTING_CODE"),
                            IsFokAvailable = "Y".Equals(data.GetElemValue(FillOrKillTag)),
                            IsIocAvailable = "Y".Equals(data.GetElemValue(ImmediateOrCancelTag)),
                            IsAonAvailable = "Y".Equals(data.GetElemValue(AllOrNoneTag)),
                            IsDnrAvailable = "Y".Equals(data.GetElemValue(Do_Not_ReduceTag)),
                            IsStopLimitAccepted = "Y".Equals(data.GetElemValue(StopLimitTag)),
                            MinDisplayQty = Convert.ToDouble(data.GetElemValue(DisplayQtyMinTag)),
                            MarketplaceFullName = data.GetElemValue(MarketplaceNameTag),
                            OpenTime =
                                ParseRouteTime(data.GetElemValue(OpenTimeTag)),
                            CloseTime =
                                ParseRouteTime(data.GetElemValue(CloseTimeTag)),
                            CanSellShort = "Y".Equals(data.GetElemValue(ShortSellTag)),
                            SellShortOpen =
                                ParseRouteTime(data.GetElemValue(ShortSellOpenTag)),
                            SellShortClose =
                                ParseRouteTime(data.GetElemValue(ShortSellCloseTag)),

                            IsPeggedAccepted = "Y".Equals(data.GetElemValue(PeggedAcceptedTag)),
                            IsDiscretionaryAccepted = "Y".Equals(data.GetElemValue(DiscretionTag)),
                            IsLimitAccepted = "Y".Equals(data.GetElemValue(LimitTag)),
                            IsMarketAccepted = "Y".Equals(data.GetElemValue(MarketTag)),
                            IsTrailingLimitAccepted = "Y".Equals(data.GetElemValue(TrailLimitTag)),
                            IsTrailingStopAccepted = "Y".Equals(data.GetElemValue(TrailStopTag)),
                            CanCancelReplace = "Y".Equals(data.GetElemValue(CancelReplaceTag)),
                            IsHidden = "Y".Equals(data.GetElemValue(HiddenIndTag)),
                            MarketOrdersOpen =
                                ParseRouteTime(data.GetElemValue(MktOrderOpenTag)),
                            MarketOrdersClose = 
                                ParseRouteTime(data.GetElemValue(MktOrderCloseTag)),
                            MarketOrdersAcceptedTo=
                                ParseRouteTime(data.GetElemValue(MktOrderAcceptedToTag)),
                            MarketOrdersAcceptedFrom = 
                                ParseRouteTime(data.GetElemValue(MktOrderAcceptedFromTag)),

                                //extended hours

                            IsShownPremarket = "Y".Equals(data.GetElemValue(PreMarketSessionTag)),
                            IsShownAfterHours = "Y".Equals(data.GetElemValue(AfterHoursSessionTag)),

                           ExchangeName =
                                data.GetElemValue(ExchangeSymbolTag)
                        });
            return retValue.ToList();
        }

        /// <summary>
        /// Only option exchange rows whose active indicator is exactly "Y" are kept. The short name
        /// fills Marketplace, MarketplaceFullName and ExchangeName, and the destination code
        /// becomes RoutingCode. Every other MarketplaceData field keeps its default value, so flags
        /// are false and times are unset. Nothing is parsed, so this path cannot throw a
        /// FormatException.
        /// </summary>
        private List<MarketplaceData> BindToMarketDataForOptions(XDocument xmlData)
        {
            var retValue = xmlData.Descendants(OptExchTableTag).Where(
                    data => "Y".Equals(data.GetElemValue(OptExchActiveIndTag)))
                .Select(
                    data =>
                    new MarketplaceData
                    {
                        Marketplace = data.GetElemValue(OptExchShortNameTag),
                        RoutingCode = data.GetElemValue(OptDestCodeTag),
                        MarketplaceFullName = data.GetElemValue(OptExchShortNameTag),
                        ExchangeName =  data.GetElemValue(OptExchShortNameTag)
                    });
            return retValue.ToList();
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Returns the stored value, or null when the key is absent, because TryGetValue resets the
        /// out variable to default(object) on a miss. The empty-string starting value is never
        /// returned.
        /// </summary>
        private object GetValueFromDictonary(Dictionary<string, object> arguments, string key)
        {
            var value = (object) string.Empty;
            arguments.TryGetValue(key, out value);

            return value;
        }

        /// <summary>
        /// A Confirm operation moves the state to Verify, and an Edit operation sets the state to
        /// Edit. Any other operation, or a null trade, leaves the state unchanged.
        /// </summary>
        private void AssignTradeState(Trade tradeOrder)
        {
            if (tradeOrder != null)
            {
                if (Trade.TradeOperationType.Confirm == tradeOrder.TradeOperation)
                {
                    tradeOrder.TradeState = Trade.TradeOperationType.Verify;
                }
                else if (Trade.TradeOperationType.Edit == tradeOrder.TradeOperation)
                {
                    tradeOrder.TradeState = Trade.TradeOperationType.Edit;
                }
            } 
        }

        /// <summary>
        /// Buy and BuyToCover share "B", and the opening and closing option actions collapse to
        /// "BO" or "SO". An action not listed returns an empty string.
        /// </summary>
        private string GetActionCodeForReplace(Trade trade)
        {
            var retValue = string.Empty;

            switch (trade.TradeAction.Key)
            {
                case Trade.Actions.Buy:
                case Trade.Actions.BuyToCover:
                    retValue = "B";
                    break;
                case Trade.Actions.Sell:
                    retValue = "S";
                    break;
                case Trade.Actions.BuyToOpen:
                case Trade.Actions.BuyToClose:
                    retValue = "BO";
                    break;
                case Trade.Actions.SellToClose:
                case Trade.Actions.SellToOpen:
                    retValue = "SO";
                    break;
                case Trade.Actions.SellShort:
                    retValue = "SH";
                    break;
                default:
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// For options, only the four open and close actions map to "BO" or "SO", and any other
        /// option action gives an empty string. For other securities, BuyToCover is sent as "B" and
        /// every other action sends its own Code. A null trade returns an empty string.
        /// </summary>
        private string GetMauiActionCode(Trade trade)
        {
            var retValue = string.Empty;

            if (trade != null)
            {
                if (trade.Security.Type == SecurityType.Option)
                {
                    switch (trade.TradeAction.Key)
                    {
                        case Trade.Actions.BuyToOpen:
                        case Trade.Actions.BuyToClose:
                            retValue = "BO";
                            break;
                        case Trade.Actions.SellToClose:
                        case Trade.Actions.SellToOpen:
                            retValue = "SO";
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    retValue = Trade.Actions.BuyToCover == trade.TradeAction.Key ? "B" : trade.TradeAction.Code;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Entries are added with Dictionary.Add, which throws ArgumentException if a key is
        /// already present. Pass a dictionary that does not yet hold these keys, and call this once
        /// per request. Non-option orders go through the expiration logic when the TIF is Custom,
        /// GoodTilCancelled, or Day with a non-market order type.
        /// </summary>
        private void GetTimeInForceArgs(Dictionary<string, object> arguments, Trade requestTrade)
        {
            if ((requestTrade.TIF.Key == Trade.TIFs.Custom || requestTrade.TIF.Key == Trade.TIFs.GoodTilCancelled ||
                 (requestTrade.TIF.Key == Trade.TIFs.Day && !Trade.OrderTypes.Market.Equals(requestTrade.OrderType.Key))) &&
                (!SecurityType.Option.Equals(requestTrade.Security.Type)))
            {               
                // This branch takes Day orders and custom TIFs described exactly as "Custom Day".
                if("Custom Day".Equals(requestTrade.TIF.CustomDescription) || (requestTrade.TIF.Key == Trade.TIFs.Day))
                {
                    // The expiration date and the time of day of the expiration time are joined
                    // into one moment. For example, date D with time 16:00 gives D at 16:00. A
                    // missing time adds nothing, so the moment is midnight of D.
                    var gtcdate = requestTrade.GtcExpirationDate.GetValueOrDefault() +
                                  requestTrade.GtcExpirationTime.GetValueOrDefault().TimeOfDay;
                    // When that moment is earlier than the session time, the order is sent as "G"
                    // with an expiration date, and otherwise as a day order. An order with no
                    // expiration date is a day order.
                    if (requestTrade.GtcExpirationDate.HasValue && gtcdate < SessionModelData.Value.DratefenTime)
                    {
                        arguments.Add(TIFParam, "G");
                        if (requestTrade.GtcExpirationDate !=
                            null) arguments.Add("GTC_EXP_DATE", requestTrade.GtcExpirationDate.Value.ToString("MM/dd/yyyy"));
                    }
                    else
                    {
                        arguments.Add(TIFParam, "D");
                    }
                }
                else
                {
                    // Other custom and GoodTilCancelled orders are always sent as "G". The alert
                    // key joins "EXP_ALERT_" with the alert-days setting, so 5 becomes
                    // "EXP_ALERT_5".
                    arguments.Add(TIFParam, "G");
                    if (requestTrade.GtcExpirationDate != null) arguments.Add("GTC_EXP_DATE", requestTrade.GtcExpirationDate.Value.ToString("MM/dd/yyyy"));
                    arguments.Add("GTC_EXP_ALERT_DATE", "EXP_ALERT_" + requestTrade.GtcExpirationAlertSettingDays);
                }
                // Every order that takes the expiration path gets this entry when a time is set,
                // in 24-hour form, so 4:00 PM becomes "160000".
                if (requestTrade.GtcExpirationTime != null) arguments.Add("GTC_EXP_TIME", requestTrade.GtcExpirationTime.Value.ToString("HHmmss"));

            }
            else
            {
                // Day market orders, every other TIF and every option order send the TIF's own
                // code with no expiration entries.
                arguments.Add(TIFParam, requestTrade.TIF.Code);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: BOPEN and BCLOSE become "BO", and SOPEN and SCLOSE
        /// become "SO". Any other value, null included, is returned unchanged.
        /// </summary>
        private string GetTradeAction(string tradeAction)
        {
            //inplace modification for option order matching. 
            if (tradeAction == "BOPEN" || tradeAction == "BCLOSE")
            {
                tradeAction = "BO";
            }
            else if (tradeAction == "SOPEN" || tradeAction == "SCLOSE")
            {
                tradeAction = "SO";
            }
            return tradeAction;
        }

        /// <summary>
        /// The trade is wrapped as the State of an InternalTradeAlertSubject and given to the
        /// single MessagingService instance for that subject type, which notifies its observers.
        /// </summary>
        private void PublishTradeConfirmNotification(Trade tradeOrder)
        {
            var msg = new InternalTradeAlertSubject { State = tradeOrder };
            MessageService.Instance.NotifyObservers(msg);
        }

        #endregion
    }
    /// <summary>
    /// Carries the inputs of a marketplace data request. IsOptionRequest marks whether the request
    /// concerns options.
    /// </summary>
    public class MarketplaceDataRequest
    {       
        public string AccountNumber { get; set; }
        public string Symbol { get; set; }
        public bool IsOptionRequest { get; set; }
    }       
}
