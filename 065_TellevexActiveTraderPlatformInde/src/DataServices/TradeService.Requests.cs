/*
 * Builds and sends trade-service requests and holds the helpers that turn a list of trades into
 * one multi-ticket request string. GetRequestTemplate walks each trade and calls
 * GetRequestIndicator, GetTIFCode, GetOptionType and other helpers to fill format templates for
 * the order, its tax lots and the outer wrapper. The Execute overloads turn a request into an
 * argument dictionary and an endpoint key, then pass them to Update with the matching process and
 * exception callbacks. When a key is missing, the trade overload completes the request at once
 * with an error instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Service used to perform trade operations.
    /// </summary>
    public partial class TradeService : BaseHttpService,
        ITradeService
    {
        #region Multi Ticket String Builder

        /// <summary>
        /// Returns an empty string when the list is empty, and also when anything throws. A null
        /// list throws on Count and is caught the same way.
        /// </summary>
        private string GetRequestTemplate(List<Trade> tradeList)
        {
            // Both builders are created only when there is at least one trade, so they stay null
            // for an empty list.
            StringBuilder sbRequestTemplate = null;
            StringBuilder sbTaxLots = null;

            string currentRequestTemplate = String.Empty;
            
            // The per-trade values are declared outside the loop, so the three GTC strings are
            // reset at the top of each pass. Otherwise a trade that skips the TIF block would
            // carry the previous trade's dates.
            string reqInd = String.Empty;
            string gtcDate = String.Empty;
            string tifCode = String.Empty;
            string gtcAlertDate = String.Empty; //GAD
            string gtcTime = String.Empty; //GTM

            try
            {
                if (tradeList.Count > 0)
                {
                    sbRequestTemplate = new StringBuilder();
                    sbTaxLots = new StringBuilder();
                    // Loop thorugh the list of objects
                    for (int i = 0; i < tradeList.Count; i++)
                    {
                        // Initialize all variables used here
                        gtcDate = String.Empty;
                        gtcTime = String.Empty;
                        gtcAlertDate = String.Empty;
                        Trade currentTrade = tradeList[i];

                        // A null lot list counts as zero lots, so the tax-lot section is skipped.
                        int taxLotsCount = currentTrade.TradeLots != null ? currentTrade.TradeLots.Count : 0;

                        // Clear out the existing data, before loading this.
                        sbTaxLots.Clear();

                        // Each lot is formatted with the trade index i, the zero-based lot index
                        // jj and a one-based sequence jj+1. Trade 0's second lot, for example,
                        // gets 0, 1, 2. A missing QuantitySpecified becomes 0, DateAcquired is
                        // written as yyyyMMdd, and a wash sale becomes "Y" or "N".
                        if (taxLotsCount > 0)
                        {
                            for (int jj = 0; jj < taxLotsCount; jj++)
                            {
                                TaxLot currentLot = currentTrade.TradeLots[jj];
                                sbTaxLots.Append(String.Format(MultiTradeRequestTaxLotPart,
                                    i, jj, (jj+1), currentLot.QuantitySpecified.GetValueOrDefault().ToString(), currentLot.QuantityAvailable.ToString(),
                                    currentLot.EventID, currentLot.OriginatingEventID, currentLot.HoldingPeriod,
                                    currentLot.DateAcquired.ToString("yyyyMMdd"), currentLot.PriceAcquired, currentLot.CostBasisPerShare.ToString(),
                                    currentLot.IsWashSale ? "Y" : "N")
                                );
                            }
                        }

                        // The helpers run before the TIF block, because tifCode from GetTIFCode is
                        // the starting value that the block may override.
                        string[] orderTypes = GetOrderTypeParams(currentTrade);
                        string[] conditions = GetTradeConditionParams(currentTrade);
                        reqInd = GetRequestIndicator(currentTrade);
                        tifCode = GetTIFCode(currentTrade);

                        // Default Check
                        if ((Trade.TIFs.Custom == currentTrade.TIF.Key || Trade.TIFs.GoodTilCancelled == currentTrade.TIF.Key ||
                            (Trade.TIFs.Day == currentTrade.TIF.Key && !Trade.OrderTypes.Market.Equals(currentTrade.OrderType.Key))) &&
                            (!SecurityType.Option.Equals(currentTrade.Security.Type)))
                        {
                            // Checking tifCode for "D" lets a Custom TIF that GetTIFCode mapped to
                            // Day take the Day path as well.
                            if ("D".Equals(tifCode) || Trade.TIFs.Day == currentTrade.TIF.Key)
                            {
                                // A Day order whose combined expiry date and time is already
                                // earlier than the session clock is sent as "G" with its expiry
                                // date; otherwise it stays a plain Day order. A null date keeps it
                                // a plain Day order; a null time counts as its default value here.
                                if (currentTrade.GtcExpirationDate.HasValue && (currentTrade.GtcExpirationDate.GetValueOrDefault().Add(currentTrade.GtcExpirationTime.GetValueOrDefault().TimeOfDay) < SessionModelData.Value.DratefenTime))
                                {
                                    tifCode = "G";
                                    gtcDate = currentTrade.GtcExpirationDate == null ? String.Empty : currentTrade.GtcExpirationDate.Value.ToString("MMddyyyy");
                                }
                                else
                                {
                                    tifCode = "D";
                                }
                            }
                            else
                            {
                                // GTC, a Custom GTC, or any other custom abbreviation is sent as
                                // "G" with its expiry and alert dates. Both dates use MMddyyyy,
                                // and a null date becomes an empty string.
                                tifCode = "G";
                                gtcDate = currentTrade.GtcExpirationDate == null ? String.Empty : currentTrade.GtcExpirationDate.Value.ToString("MMddyyyy");
                                gtcAlertDate = currentTrade.GtcExpirationAlertDate == null ? String.Empty : currentTrade.GtcExpirationAlertDate.Value.ToString("MMddyyyy");
                            }
                            // The time is set for every trade inside the block, including Day
                            // orders that stay "D". It uses HHmmss and is empty when null.
                            gtcTime = currentTrade.GtcExpirationTime == null ? String.Empty : currentTrade.GtcExpirationTime.Value.ToString("HHmmss");
                        }
                        
                        // A symbol that starts with "-" has every hyphen removed, not just the
                        // first, so "-AB-C" becomes "ABC". The orderTypes entries fill the
                        // template in the order 0, 1, 2, 4, 3, so reordering these arguments
                        // changes which slot each value lands in.
                        sbRequestTemplate.Append(String.Format(MultiTradeRequestOrderPart,
                            i, reqInd, currentTrade.OrderNumber,
                            GetMauiActionCode(currentTrade), currentTrade.TradeType.Code, currentTrade.Quantity.ToString(),
                            currentTrade.Security.TradingSymbol.StartsWith("-") ? currentTrade.Security.TradingSymbol.Replace("-", "") : currentTrade.Security.TradingSymbol,
                            tifCode, GetOptionType(currentTrade),
                            currentTrade.OrderType.Code,
                            orderTypes[0], orderTypes[1], orderTypes[2], orderTypes[4], orderTypes[3],
                            conditions[0], conditions[1],
                            gtcDate, gtcAlertDate, gtcTime
                            )
                        );

                        // The tax-lot section, flagged "Y" with its count, follows the order part
                        // only when the trade has lots. It reuses the text sbTaxLots built for
                        // this trade.
                        if (taxLotsCount > 0)
                        {
                            sbRequestTemplate.Append(String.Format(MultiTradeRequestOrderTaxLotsPart, i, "Y", taxLotsCount, sbTaxLots.ToString()));
                        }
                    }

                    // The wrapper takes its account number from the first trade only, plus the
                    // trade count and all the order parts joined together.
                    currentRequestTemplate = String.Format(MultiTradeRequestTemplate, "LT", tradeList[0].AccountData.Number, tradeList.Count, sbRequestTemplate.ToString());

                    // Clear Variable for Reuse.
                    sbRequestTemplate = null;
                    sbTaxLots = null;
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(MethodInfo.GetCurrentMethod(), "Error creating request template", ex);
                currentRequestTemplate = string.Empty;
            }

            return currentRequestTemplate;
        }

        /// <summary>
        /// The indicator is "N" for a null trade and for any operation other than Verify or
        /// Confirm.
        /// </summary>
        private string GetRequestIndicator(Trade trade)
        {
            string reqInd = "N";

            if (trade != null)
            {
                switch (trade.TradeOperation)
                {
                    // For Verify, IsSOP without IsSOC gives "1", both flags give "S", and anything
                    // else gives "N".
                    case Trade.TradeOperationType.Verify:
                        if (trade.IsSOP && !trade.IsSOC)
                        {
                            reqInd = "1";
                        }
                        else if (trade.IsSOP && trade.IsSOC)
                        {
                            reqInd = "S";
                        }
                        else
                        {
                            reqInd = "N";
                        }

                        break;

                    case Trade.TradeOperationType.Confirm:
                        // For Confirm only IsSOC matters: "C" when it is set, otherwise "P".
                        reqInd = trade.IsSOC ? "C" : "P";
                        break;
                }
            }

            return reqInd;
        }

        /// <summary>
        /// Opening actions map to "O" and closing actions to "C". Any other action leaves the empty
        /// string.
        /// </summary>
        private string GetOptionType(Trade trade)
        {
            var optionType = String.Empty;

            switch (trade.TradeAction.Key)
            {
                //Buy Option Indicator
                case Trade.Actions.BuyToOpen:
                case Trade.Actions.SellToOpen:
                    optionType = "O";
                    break;

                //Sell Option Indicator
                case Trade.Actions.SellToClose:
                case Trade.Actions.BuyToClose:
                    optionType = "C";
                    break;
            }

            return optionType;
        }

        /// <summary>
        /// Only an equity with a Custom TIF is remapped: the abbreviation "Custom Day" gives "D"
        /// and "Custom GTC" gives "G". Every other case returns TIF.Code unchanged.
        /// </summary>
        private string GetTIFCode(Trade currentTrade)
        {
            var tif = currentTrade.TIF.Code;
            if ((SecurityType.Equity == currentTrade.Security.Type) && (Trade.TIFs.Custom == currentTrade.TIF.Key))
            {
                //For Multi Trade Service : Map corresponding custom values to Day and GTC
                if (("Custom Day").Equals(currentTrade.TIF.CustomAbbreviation))
                {
                    tif = "D";
                }
                else if (("Custom GTC").Equals(currentTrade.TIF.CustomAbbreviation))
                {
                    tif = "G";
                }
            }
            return tif;
        }

        #endregion Multi Ticket String Builder

        /// <summary>
        /// Matches any string that ends in "-2".
        /// </summary>
        private Regex UniqueCodeRegex = new Regex("-2$");
        /// <summary>
        /// XML namespaces used to qualify element names. SpecifiedLotsTradeNamespace has the same
        /// value as MLOTradeNamespace, and SpecifiedLotsOrderNamespace the same as OrderNamespace.
        /// </summary>
        private XNamespace OrderNamespace = "http://xmlns.tradehost.example/ralrivik/at/order/2009/11";
        private XNamespace TradeNamespace = "http://xmlns.tradehost.example/ralrivik/at/trade/2009/11";
        private XNamespace PositionsNamespace = "http://xmlns.tradehost.example/ralrivik/at/cdm/positions/2009/11";
        private XNamespace OrderStatusNamespace = "http://xmlns.tradehost.example/ralrivik/at/status/2009/12";
        private XNamespace SpecifiedLotsTradeNamespace = "http://xmlns.tradehost.example/ralrivik/at/trade/2011/08";
        private XNamespace SpecifiedLotsOrderNamespace = "http://xmlns.tradehost.example/ralrivik/at/order/2009/11";
        private XNamespace CancelOrderNamespace = "http://xmlns.tradehost.example/ralrivik/at/trade/2009/12";
        private XNamespace MLOTradeNamespace = "http://xmlns.tradehost.example/ralrivik/at/trade/2011/08";

        /// <summary>
        /// The logger goes to the base class and is also kept in _logger. The Execute overloads log
        /// through _logger, while GetRequestTemplate logs through this.Logger.
        /// </summary>
        [ImportingConstructor]
        public TradeService([Import]IConfiguration configuration, [Import]ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;           
        }

        /// <summary>
        /// Asynchronous execution of an equity trade request.
        /// </summary>
        /// <param name="request">Trade request</param>
        public void Execute(Request<Trade, ResponseWrapper<Trade>> request)
        {
            string requestArgsKey = String.Empty;
            Dictionary<string, object> args = new Dictionary<string, object>();

            try
            {
                // A category not named in the switch does nothing, and the request is never
                // completed.
                switch (request.RequestParams.TradeCategory)
                {
                    case Trade.TradeCategoryTypes.EquityOptionETF:
                        // The helper returns the argument dictionary as Item1 and the endpoint key
                        // as Item2. An empty key means no endpoint could be picked, so the request
                        // is completed with an error instead of being sent.
                        var equityOptionETFRequestArgs = this.GetEquityOptionETFRequestArgs(request.RequestParams);
                        requestArgsKey = equityOptionETFRequestArgs.Item2;
                        args = equityOptionETFRequestArgs.Item1;
                        
                        if (!String.IsNullOrEmpty(requestArgsKey))
                        {
                            Update(_endpoints[requestArgsKey],
                                request,
                                args,
                                ProcessTradeOrderAsync,
                                HandleTradeOrderExceptionAsync);
                        }
                        else
                        {
                            request.InvokeComplete(new ResponseWrapper<Trade>(null)
                            {
                                Status = ResponseStatusCode.Error,
                                ErrorMessage = "EquityOptionETF: Invalid EndPoint",
                                Response = request.RequestParams
                            });
                        }
                        break;

                    case Trade.TradeCategoryTypes.MutualFund:                        
                        // The mutual fund builder returns args and key through out parameters. Its
                        // response and errors go to mutual-fund-specific callbacks.
                        GetMutualFundRequestArgs(out args, out requestArgsKey, request.RequestParams);

                        if (!String.IsNullOrEmpty(requestArgsKey))
                        {
                            Update(_endpoints[requestArgsKey],
                                request,
                                args,
                                ProcessMutualFundTradeOrderAsync,
                                HandleMutualFundTradeOrderExceptionAsync);
                        }
                        else
                        {
                            request.InvokeComplete(new ResponseWrapper<Trade>(null)
                            {
                                Status = ResponseStatusCode.Error,
                                ErrorMessage = "MutualFund: Invalid EndPoint",
                                Response = request.RequestParams
                            });
                        }
                        break;

                    case Trade.TradeCategoryTypes.MultiLegOption:
                        // Multi-leg option requests follow the same pattern as mutual funds, with
                        // their own callbacks.
                        GetMultiLegOptionRequestArgs(out args, out requestArgsKey, request.RequestParams);

                        if (!String.IsNullOrEmpty(requestArgsKey))
                        {
                            Update(_endpoints[requestArgsKey],
                                request,
                                args,
                                ProcessMultiLegOptionTradeOrderAsync,
                                HandleMLOTradeOrderExceptionAsync);
                        }
                        else
                        {
                            request.InvokeComplete(new ResponseWrapper<Trade>(null)
                            {
                                Status = ResponseStatusCode.Error,
                                ErrorMessage = "MultiLegOption: Invalid EndPoint",
                                Response = request.RequestParams
                            });
                        }
                        break;

                    case Trade.TradeCategoryTypes.DirectedEquity:
                    case Trade.TradeCategoryTypes.DirectedOption:
                        string directedEndPointKey = String.Empty;
                        //If we are sending a directed trade to Auto, we will be using the equity  option ETF trades.
                        //Once the auto will come back send us an exchange, we will resend to directed services.
                        if (AutoMarketplace.Equals(request.RequestParams.Route.Marketplace))
                        {
                            var autoDirectedTradeRequest = this.GetEquityOptionETFRequestArgs(request.RequestParams);
                            requestArgsKey = autoDirectedTradeRequest.Item2;
                            args = autoDirectedTradeRequest.Item1;

                            directedEndPointKey = requestArgsKey;
                        }
                        else //the exchange version will send the trade directly to Maui
                        {
                            args = this.GetDirectedRequestArgs(request.RequestParams);
                            directedEndPointKey = "MauiPassthroughEndpoint";
                        }

                        // Checking the key first means an empty key from the Auto branch, or an
                        // unregistered passthrough key, ends in an error response rather than a
                        // lookup failure.
                        if (_endpoints.Keys.Contains(directedEndPointKey))
                        {
                            Update(_endpoints[directedEndPointKey],
                                request,
                                args,
                                ProcessTradeOrderAsync,
                                HandleTradeOrderExceptionAsync);
                        }
                        else
                        {
                            request.InvokeComplete(new ResponseWrapper<Trade>(null)
                            {
                                Status = ResponseStatusCode.Error,
                                ErrorMessage = "DirectedEquity: Invalid EndPoint",
                                Response = request.RequestParams
                            });
                        }
                        break;
                }

            }
            catch (Exception exc)
            {
                // Any exception while building arguments or starting the call is logged.
                // AssignTradeState is then called on the trade, and the request is completed with
                // a generic error that carries the trade back.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error Processing Request", exc);
                AssignTradeState(request.RequestParams);
                request.InvokeComplete(new ResponseWrapper<Trade>(null)
                {
                    Status = ResponseStatusCode.Error,
                    ErrorMessage = "Error Processing Request",
                    Response = request.RequestParams
                });
            }
        }

        /// <summary>
        /// Execute Marketplace Data Request
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>> request)
        {
            // No try/catch is used here, so a failed endpoint lookup or argument step reaches the
            // caller.
            string endPointKey = MarketplaceDataEndpoint;

            Dictionary<string, object> args = new Dictionary<string, object>();

            args.Add("AccountNumber", request.RequestParams.AccountNumber);
            args.Add("Symbol", request.RequestParams.Symbol);

            // ReqType is added only when Symbol is null or empty: "O" for option requests and "G"
            // otherwise. A symbol-specific request sends only the account number and symbol.
            if (string.IsNullOrEmpty(request.RequestParams.Symbol))
            {
                args.Add("ReqType", request.RequestParams.IsOptionRequest ? "O" : "G");
            }    

            Update(_endpoints[endPointKey],
                request,
                args,
                ProcessMarketplaceDataAsync,
                HandleMarketplaceDataExceptionAsync);
        }

        /// <summary>
        /// Execute Service Options Agreement Data Request
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<object, ResponseWrapper<string>> request)
        {
            // When the cache holds non-whitespace text, the request completes at once with Success
            // and the cached text, with no HTTP call.
            if (string.IsNullOrWhiteSpace(_sopAgreementCache))
            {
                string endPointKey = SOPAgreementEndpoint;
                Update(_endpoints[endPointKey],
                    request,
                    null, //no request params needed
                    ProcessSOPAgreementDataAsync,
                    HandleSOPAgreementDataEdxceptionAsync);
            }
            else
            {
                request.InvokeComplete(new ResponseWrapper<string>(null)
                {
                    Status = ResponseStatusCode.Success,
                    Response = _sopAgreementCache
                });
            }
        }

        public void Execute(Request<string, ResponseWrapper<List<Quote>>> request)
        {
            // The endpoint is looked up before the parameters are checked. If the symbols string
            // is blank or the endpoint is null, the method returns without calling Update or
            // completing the request.
            HttpEndpoint endPoint = _endpoints[OptionMontageDataEndpoint];
            if (!string.IsNullOrWhiteSpace(request.RequestParams) && (null != endPoint))
            {
                Dictionary<string, object> args = new Dictionary<string, object>();
                // The whole symbols string goes as one "symbols" argument, as received.
                args.Add("symbols", request.RequestParams);

                Update(endPoint,
                   request,
                   args,
                   ProcessOptionMontageDataAsync,
                   HandleOptionMontageDataExceptionAsync);
            }
        }
    }
}
