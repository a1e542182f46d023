/*
 * Opens a replace flow for the order item passed to Execute. Conditional orders, and orders that
 * are neither equity nor option, are sent to a browser page through LaunchBrowser. Other orders
 * get a list of Context objects: the order's own context comes first, followed by one context per
 * leg for complex options. The view locator turns that list into a trade view, which is shown in a
 * modal window. Directed option orders with no destination first request order details from
 * OrderService, and the callback opens the view. The _tradeContext list is shared by Execute,
 * OnOrderDetailsComplete and OpenTrade, and Execute rebuilds it each time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// This command is used for the ReplaceOrders functionality.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IReplaceOrderCommand))]
    public class ReplaceOrderCommand : BaseCommand, IReplaceOrderCommand, ICommand
    {
        /// <summary>
        /// The trade context
        /// </summary>
        private List<Context> _tradeContext = new List<Context>();

        /// <summary>
        /// Gets or sets the command that launches the browser.
        /// </summary>
        /// <value>The command that launches the browser.</value>
        [Import(typeof(IOpenBrowserCommand))]
        public ICommand LaunchBrowser { get; set; }

        /// <summary>
        /// Gets or sets the view locator.
        /// </summary>
        /// <value>The view locator.</value>
        [Import]
        public Lazy<IViewLocator> ViewLocator { get; set; }

        /// <summary>
        /// The Lazy imports are resolved only on first use of .Value. Dispose sets all of them to
        /// null, so the command must not run after it is disposed.
        /// </summary>
        [Import]
        public Lazy<IContextViewModel> ContextViewModel { get; set; }

        [Import]
        public Lazy<IConfiguration> Configuration { get; set; }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        /// <summary>
        /// Used only for the order-details request that a directed option order with a blank
        /// Destination needs.
        /// </summary>
        [Import]
        public Lazy<IOrderService> OrderService { get; set; }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        public override bool CanExecute(object parameter)
        {
            // Always enabled. Execute quietly returns for any parameter that is not an
            // OrderStatusItemData.
            return true;
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public override void Execute(object parameter)
        {
            var orderStatusItemData = parameter as OrderStatusItemData;
            if (orderStatusItemData == null)
            {
                return;
            }

            // && binds tighter than ||, so this reads as: conditional, or (not equity and not
            // option). In both cases the in-app trade view is skipped.
            if (orderStatusItemData.OrderStatusData.IsConditionalOrder || !orderStatusItemData.OrderStatusData.IsEquity && !orderStatusItemData.OrderStatusData.IsOption)
            {
                OpenReplaceLink(orderStatusItemData.OrderStatusData);
                return;
            }

            // The list is cleared first because the same command instance can run more than once,
            // and leftover leg contexts would otherwise reach the new view.
            _tradeContext.Clear();

            // When Status is "4", only the unexecuted remainder is offered. For example,
            // TradeQuantity 100 with ExecutedQuantity 40 gives 60. Any other status keeps the full
            // 100.
            var tradeContext = new Context
            {
                AccountNumber = orderStatusItemData.OrderStatusData.AccountNumber,
                Symbol = orderStatusItemData.OrderStatusData.Symbol,
                TradeAction = orderStatusItemData.OrderStatusData.TradeAction.ToString(),
                OrderQuantity = ("4" == orderStatusItemData.OrderStatusData.Status) ? (orderStatusItemData.OrderStatusData.TradeQuantity - orderStatusItemData.OrderStatusData.ExecutedQuantity) : orderStatusItemData.OrderStatusData.TradeQuantity,
                OrderType = orderStatusItemData.OrderStatusData.TradeOrderType.ToString()
            };

            tradeContext["TrailingValueAmount"] = orderStatusItemData.OrderStatusData.TrailingValueAmount;
            tradeContext["TrailingValueType"] = orderStatusItemData.OrderStatusData.TrailingValueType;
            tradeContext["LimitPrice"] = orderStatusItemData.OrderStatusData.LimitPrice;
            tradeContext["StopPrice"] = orderStatusItemData.OrderStatusData.StopPrice;
            tradeContext["TIF"] = orderStatusItemData.OrderStatusData.TimeInForce;
            tradeContext["Conditions"] = orderStatusItemData.OrderStatusData.ConditionCode;
            tradeContext["IsReplace"] = true;
            tradeContext["RoutingCode"] = orderStatusItemData.OrderStatusData.RoutingCode;
            tradeContext["CancelOrderNumber"] = orderStatusItemData.OrderStatusData.OrderNumber;
            tradeContext["TradeRouteIndicator"] = orderStatusItemData.OrderStatusData.TradeRouteIndicator;
            tradeContext["TradeType"] = orderStatusItemData.OrderStatusData.TradeType;
            // The GTC keys are only written when present, so a view reading them must handle a
            // missing key as well as a null value.
            if (orderStatusItemData.OrderStatusData.GTCExpirationDate != null)
            {
                tradeContext["GTCExpirationDate"] = orderStatusItemData.OrderStatusData.GTCExpirationDate;
            }

            if (orderStatusItemData.OrderStatusData.GTCExpirationTime != null)
            {
                tradeContext["GTCExpirationTime"] = orderStatusItemData.OrderStatusData.GTCExpirationTime;
            }

            // The order context is added ahead of any leg contexts. OnOrderDetailsComplete relies
            // on this when it writes to _tradeContext[0].
            _tradeContext.Add(tradeContext);
            var tradeViewName = "TradeView";
            // Complex option orders add the multi-leg keys and one extra Context per leg, and
            // switch to the multi-leg view.
            if (orderStatusItemData.OrderStatusData.IsComplexOption)
            {
                if (orderStatusItemData.QuoteData != null)
                {
                    tradeContext["OptionType"] = orderStatusItemData.QuoteData.OptionType;
                }

                tradeContext["ContextAction"] = orderStatusItemData.OrderStatusData.ComplexOptionType;
                tradeContext["MLOAmount"] = orderStatusItemData.OrderStatusData.LimitPrice;
                tradeContext["MLOOrderType"] = orderStatusItemData.OrderStatusData.DebitCreditEvenIndicator;
                string legExpiryMonth = string.Empty;
                foreach (OrderStatus orderLeg in orderStatusItemData.OrderStatusData.MultiLegOptionOrderLegs)
                {
                    var tradeOptionContext = new Context();
                    tradeOptionContext["MLOAction"] = orderLeg.TradeAction.ToString();
                    tradeOptionContext["MLOQuantity"] = orderLeg.TradeQuantity;
                    // The regex finds the first run of digits in the contract symbol. For an
                    // adjusted option, the symbol's tail from that point on is appended to the
                    // strike. For example, symbol "ABC123" with strike 50 gives "50 Adj 123".
                    // Otherwise the plain strike is used.
                    var match = Regex.Match(orderLeg.Security.OptionContractSymbol, @"(\d+)");
                    if (match.Success && OptionContractHelper.IsAdjustedOptionType(orderLeg.Security.Symbol))
                    {
                        legExpiryMonth = orderLeg.Security.OptionContractSymbol.Substring(match.Index);
                        tradeOptionContext["MLOStrike"] = orderLeg.Security.OptionStrikePrice + @" Adj " + legExpiryMonth;
                    }
                    else
                    {
                        tradeOptionContext["MLOStrike"] = orderLeg.Security.OptionStrikePrice;
                    }

                    tradeOptionContext["MLOExpiration"] = orderLeg.Security.OptionExpirationDate;
                    tradeOptionContext["CallPut"] = orderLeg.Security.CallPutIndicator;
                    tradeOptionContext["MLOIsEquity"] = orderLeg.IsEquity;
                    _tradeContext.Add(tradeOptionContext);
                }

                tradeViewName = "MLOTradeManagerView";
            }

            // This check runs after the complex-option branch, so a directed order always ends up
            // in ReplaceDirectedTradeView, even when it is a complex option.
            if ("A".Equals(orderStatusItemData.OrderStatusData.TradeRouteIndicator) ||
                "D".Equals(orderStatusItemData.OrderStatusData.TradeRouteIndicator))
            {
                tradeViewName = "ReplaceDirectedTradeView";
                tradeContext["IsPegged"] = orderStatusItemData.OrderStatusData.IsPegged;
                tradeContext["IsHidden"] = orderStatusItemData.OrderStatusData.IsHidden;
                tradeContext["DiscretionaryAmount"] = orderStatusItemData.OrderStatusData.DiscretionaryAmount;
                tradeContext["DisplayQuantity"] = orderStatusItemData.OrderStatusData.DisplayQuantity;
                tradeContext["MarketplaceCode"] = orderStatusItemData.OrderStatusData.MarketplaceCode;
                tradeContext["SecurityType"] = orderStatusItemData.OrderStatusData.SecurityType;
                // The directed view reads option details from the order's own Security, using the
                // same MLO key names that the leg contexts use.
                tradeContext["MLOExpiration"] = orderStatusItemData.OrderStatusData.Security.OptionExpirationDate;
                tradeContext["CallPut"] = orderStatusItemData.OrderStatusData.Security.CallPutIndicator;

                if (orderStatusItemData.QuoteData != null)
                {
                    tradeContext["OptionType"] = orderStatusItemData.QuoteData.OptionType;
                }

                var legExpiryMonth = string.Empty;
                // Same adjusted-strike rule as the leg loop, applied to the order's own security.
                var matchAdjusted = Regex.Match(orderStatusItemData.OrderStatusData.Security.OptionContractSymbol, @"(\d+)");
                if (matchAdjusted.Success &&
                    OptionContractHelper.IsAdjustedOptionType(orderStatusItemData.OrderStatusData.Security.Symbol))
                {
                    legExpiryMonth = orderStatusItemData.OrderStatusData.Security.OptionContractSymbol.Substring(matchAdjusted.Index);
                    tradeContext["MLOStrike"] = orderStatusItemData.OrderStatusData.Security.OptionStrikePrice + @" Adj " +
                                                legExpiryMonth;
                }
                else
                {
                    tradeContext["MLOStrike"] = orderStatusItemData.OrderStatusData.Security.OptionStrikePrice;
                }

                if (orderStatusItemData.OrderStatusData.IsOption)
                {
                    // A destination already on the order is used directly. Only a blank one
                    // triggers the details request below.
                    if (!string.IsNullOrWhiteSpace(orderStatusItemData.OrderStatusData.Destination))
                    {
                        tradeContext["MarketplaceFullName"] = orderStatusItemData.OrderStatusData.Destination;
                    }
                    else
                    {
                        var orderRequest = new OrderRequest()
                        {
                            OrderRequestType =  RequestType.OrderDetails,
                            AccountNumber = orderStatusItemData.OrderStatusData.AccountNumber,
                            OrderNumber = orderStatusItemData.OrderStatusData.OrderNumber,
                            FBSIOrderNumber = orderStatusItemData.OrderStatusData.FBSIOrderNum,
                            NeedExecution = true,
                            Payload = orderStatusItemData
                        };
                        // Payload carries the item through the request, so the callback can
                        // rebuild its view without relying on instance state other than
                        // _tradeContext.
                        var request = new Request<OrderRequest, ResponseWrapper<bool>>(orderRequest, OnOrderDetailsComplete);
                        request.Invoke(OrderService.Value);
                        // Returning here defers opening the view. OnOrderDetailsComplete opens it
                        // once the request completes.
                        return;
                    }
                }
            }

            // Reached for every path that needs no extra lookup. tradeViewName is TradeView,
            // MLOTradeManagerView or ReplaceDirectedTradeView.
            OpenTrade(tradeViewName, orderStatusItemData);
        }

        /// <summary>
        /// Callback for the order-details request. It copies the item's Destination into the first
        /// context as MarketplaceFullName, then opens the directed view. It assumes _tradeContext
        /// still holds the list built by the Execute call that sent the request.
        /// </summary>
        protected void OnOrderDetailsComplete(Response<OrderRequest, ResponseWrapper<bool>> response)
        {
            var orderStatusItemData = response.Params.Payload as OrderStatusItemData;
            if (orderStatusItemData == null)
            {
                return;
            }

            if (_tradeContext.Count > 0)
            {
                _tradeContext[0]["MarketplaceFullName"] = orderStatusItemData.OrderStatusData.Destination;
            }

            OpenTrade("ReplaceDirectedTradeView", orderStatusItemData);
        }

        private void OpenTrade(string tradeViewName, OrderStatusItemData orderStatusItemData)
        {
            // The view locator builds the view from the whole context list. When it returns null,
            // nothing is shown and no window is created.
            var tradeControl = ViewLocator.Value.CreateView(tradeViewName, _tradeContext);
            if (tradeControl != null)
            {
                var win = (ATModalWindowWithView)ClassFactory.CreateInstance<ATModalWindow>("ATModalWindowWithView");
                // The header control and the initial size come from the ControlProperties entry
                // whose ContractName matches the view name. With no match, the window gets no
                // header and the view keeps its own size.
                IControlProperties controlProperties = ContextViewModel.Value.ControlProperties.FirstOrDefault(a => a.Value.ContractName == tradeViewName)?.Value;
                if (controlProperties != null)
                {
                    // The header shares the trade view's DataContext, so both parts of the window
                    // bind to the same view model.
                    win.HeaderContent = ClassFactory.Container.GetExport<UserControl>(controlProperties.HeaderContractName).Value;
                    ((UserControl)win.HeaderContent).DataContext = tradeControl.DataContext;
                    if (tradeViewName == "ReplaceDirectedTradeView")
                    {
                        tradeControl.Height = 488;
                    }

                    // The width is 4 less than the configured initial width. For example, an
                    // InitialSize.Width of 600 gives 596.
                    tradeControl.Width = controlProperties.InitialSize.Width - 4;
                }

                win.Content = tradeControl;
                // Cleanup runs when the dialog closes, whatever the result: the view model is
                // marked not reusable, the view is removed from the locator, and the window
                // content is cleared.
                win.Closed += (s, e) =>
                {
                    if (win.DialogResult == true)
                    {
                        // Only a confirmed dialog changes the item's status. Status "3" or "2"
                        // becomes "6"; any other status is left alone.
                        if ("3" == orderStatusItemData.OrderStatusData.Status || "2" == orderStatusItemData.OrderStatusData.Status)
                        {
                            orderStatusItemData.OrderStatusData.Status = "6";
                        }
                    }

                    var navigationItem = tradeControl.DataContext as IViewModel;
                    if (navigationItem != null)
                    {
                        navigationItem.IsReuseable = false;
                    }

                    ViewLocator.Value.RemoveView(tradeControl);
                    win.Content = null;
                };

                // ShowDialog blocks until the window closes, so the Closed handler has already run
                // by the time OpenTrade returns.
                win.ShowDialog();
            }
        }

        private void OpenReplaceLink(OrderStatus orderStatus)
        {
            try
            {
                // The value is a configuration key for the endpoint that LaunchBrowser receives,
                // chosen by whether the order is conditional.
                string OLTX_ORDERCHANGE_INIT_ENDPOINT = string.Empty;
                if (orderStatus.IsConditionalOrder)
                {
                    OLTX_ORDERCHANGE_INIT_ENDPOINT = "OLTX_CONDITIONAL_REPLACE_ORDER_INIT";
                }
                else
                {
                    OLTX_ORDERCHANGE_INIT_ENDPOINT = "OLTX_REPLACE_ORDER_INIT";
                }
                
                var launchBrowserContext = new Context();
                launchBrowserContext["Account"] = orderStatus.AccountNumber;
                // The order's own replace query parameters are passed through unchanged for the
                // browser command to use.
                launchBrowserContext["ReplaceParams"] = orderStatus.ReplaceOrderQueryParameters;
                launchBrowserContext["endpoint"] = OLTX_ORDERCHANGE_INIT_ENDPOINT;
                LaunchBrowser.Execute(launchBrowserContext);
            }
            catch (Exception e)
            {
                // Any failure while launching the browser is logged and swallowed, so Execute
                // returns normally.
                Logger.Value.Error(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Drops every import. Execute and OpenReplaceLink would then fail on null, so this must be
        /// the last call made on the instance.
        /// </summary>
        public void Dispose()
        {
            LaunchBrowser = null;
            ViewLocator = null;
            ContextViewModel = null;
            Configuration = null;
            Logger = null;
            OrderService = null;
        }
    }
}
