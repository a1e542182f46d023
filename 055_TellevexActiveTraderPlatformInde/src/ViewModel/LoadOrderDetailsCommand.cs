/*
 * Loads the extra data behind an expanded order row: the order details themselves, plus tax lots
 * and currency exchange data when the order calls for them. Execute gets the row's
 * OrderStatusItemData either directly or from a Telerik row-details event. It sends each request
 * through the order service with the row as payload, raising the matching busy flag first. Every
 * request reports back to OnOrderDetailsComplete, which uses the request type to clear the right
 * busy flag. HasRequestedDetails stops a row from sending the same requests again while it stays
 * expanded.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

    [Export(typeof(ILoadOrderDetailsCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoadOrderDetailsCommand : BaseCommand, ILoadOrderDetailsCommand
    {
        private IOrderService _orderService;

        [ImportingConstructor]
        public LoadOrderDetailsCommand([Import]IOrderService orderService)
        {
            this._orderService = orderService;
        }

        public override bool CanExecute(object parameter)
        {
            return this._orderService != null;
        }

        public override void Execute(object parameter)
        {
            OrderStatusItemData orderStatusItemData;
            // The parameter is either the row data itself or, failing that, must be
            // GridViewRowDetailsEventArgs whose row DataContext is an OrderStatusItemData.
            if (parameter is OrderStatusItemData)
            {
                orderStatusItemData = parameter as OrderStatusItemData;
            }
            else
            {
                var arg = (Telerik.Windows.Controls.GridView.GridViewRowDetailsEventArgs)parameter;
                orderStatusItemData = (OrderStatusItemData)arg.Row.DataContext;
            }

            // Collapsing a row does nothing; requests go out only when the details are shown.
            if (orderStatusItemData.AreOrderDetailsExpanded)
            {
                // A row that has already requested details, with no successful response since,
                // returns here, so repeated expand events don't send duplicate requests.
                if (orderStatusItemData.HasRequestedDetails)
                {
                    return;
                }

                // Verified-cancelled orders are marked as requested without calling the service,
                // so no busy flags are raised and later expansions stop at the check above.
                if (orderStatusItemData.OrderStatusData.IsVerifiedCancelled)
                {
                    orderStatusItemData.HasRequestedDetails = true;
                    return;
                }

                // The order details request is always sent, while the tax lot and currency
                // exchange requests depend on their own conditions, so one expansion issues one to
                // three requests.
                this.HandleOrderDetailsRequest(orderStatusItemData);
                this.HandleTaxLotRequest(orderStatusItemData);
                this.HandleCurrencyExchangeRequest(orderStatusItemData);
                orderStatusItemData.HasRequestedDetails = true;
            }
        }

        private void HandleOrderDetailsRequest(OrderStatusItemData orderStatusItemData)
        {
            OrderStatus orderStatus = orderStatusItemData.OrderStatusData;
            // The busy flag is raised before sending; OnOrderDetailsComplete lowers it when the
            // OrderDetails response returns.
            orderStatusItemData.IsBusyLoadingOrderDetails = true;

            var request = new OrderRequest()
            {
                OrderRequestType = RequestType.OrderDetails,
                AccountNumber = orderStatus.AccountNumber,
                OrderNumber = orderStatus.OrderNumber,
                FBSIOrderNumber = orderStatus.FBSIOrderNum,
                NeedExecution = true,
                Payload = orderStatusItemData
            };

            var serviceRequest = new Tellevex.Kali.Common.Abstractions.Request<OrderRequest, ResponseWrapper<bool>>(
                    request,
                    this.OnOrderDetailsComplete);

            serviceRequest.Invoke(this._orderService);
        }

        private void HandleCurrencyExchangeRequest(OrderStatusItemData orderStatusItemData)
        {
            OrderStatus orderStatus = orderStatusItemData.OrderStatusData;
            // Currency exchange data is requested only for international orders with automatic
            // currency exchange, and the request carries the linked order number.
            if (orderStatus.IsInternational && orderStatus.HasAutoCurrencyExchange)
            {
                orderStatusItemData.IsBusyLoadingCurrencyExchange = true;

                var request = new OrderRequest()
                {
                    OrderRequestType = RequestType.CurrencyExchange,
                    AccountNumber = orderStatus.AccountNumber,
                    OrderNumber = orderStatus.OrderNumber,
                    LinkedOrderNumber = orderStatus.LinkedOrderNumber,
                    NeedExecution = true, 
                    Payload = orderStatusItemData
                };

                var serviceRequest = new Tellevex.Kali.Common.Abstractions.Request<OrderRequest, ResponseWrapper<bool>>(
                        request,
                        this.OnOrderDetailsComplete);

                serviceRequest.Invoke(this._orderService);
            }
        }

        private void HandleTaxLotRequest(OrderStatusItemData orderStatusItemData)
        {
            if (orderStatusItemData.OrderStatusData.TaxLotsAvailable)
            {
                orderStatusItemData.IsBusyLoadingTaxLots = true;
                // IsEquity is true for international orders as well as for equities.
                var request = new OrderRequest()
                {
                    OrderRequestType = RequestType.TaxLotStatus,
                    AccountNumber = orderStatusItemData.OrderStatusData.AccountNumber,
                    OrderNumber = orderStatusItemData.OrderStatusData.OrderNumber,
                    IsMutualFund = orderStatusItemData.OrderStatusData.IsMutualFund,
                    IsEquity = orderStatusItemData.OrderStatusData.IsEquity || orderStatusItemData.OrderStatusData.IsInternational,
                    IsOption = orderStatusItemData.OrderStatusData.IsOption,
                    FBSICusipId = orderStatusItemData.OrderStatusData.Security.Cusip,
                    FBSIOrderNumber = orderStatusItemData.OrderStatusData.FBSIOrderNum,
                    BrokerageAccountType = orderStatusItemData.OrderStatusData.BrokerageAccountType,
                    SecId = orderStatusItemData.OrderStatusData.Symbol,
                    Payload = orderStatusItemData
                };

                var serviceRequest = new Tellevex.Kali.Common.Abstractions.Request<OrderRequest, ResponseWrapper<bool>>(
                        request,
                        this.OnOrderDetailsComplete);

                serviceRequest.Invoke(this._orderService);
            }
        }

        protected void OnOrderDetailsComplete(Tellevex.Kali.Common.Abstractions.Response<OrderRequest, ResponseWrapper<bool>> response)
        {
            // Responses whose payload is not an OrderStatusItemData are ignored entirely.
            OrderStatusItemData orderStatusItemData = response.Params.Payload as OrderStatusItemData;

            if (orderStatusItemData != null)
            {
                RequestType requestType = response.Params.OrderRequestType;
                ResponseStatusCode status = response.Result.Status;

                // Each request type clears only its own busy flag, so the three indicators end
                // independently as their responses arrive; any other request type clears none.
                if (requestType == RequestType.OrderDetails)
                {
                    orderStatusItemData.IsBusyLoadingOrderDetails = false;
                }
                else if (requestType == RequestType.CurrencyExchange)
                {
                    orderStatusItemData.IsBusyLoadingCurrencyExchange = false;
                }
                else if (requestType == RequestType.TaxLotStatus)
                {
                    orderStatusItemData.IsBusyLoadingTaxLots = false;
                }

                // Any one of the three responses succeeding resets the flag. If all of them fail,
                // it stays true, and collapsing and re-expanding the row returns early without new
                // requests.
                if (status == ResponseStatusCode.Success)
                {
                    // only want to load the order details once when the routine has expanded 
                    // need to reset this variable to allow the routine to expand again
                    orderStatusItemData.HasRequestedDetails = false;
                }
            }
        }

        public void Dispose()
        {
            // After Dispose, CanExecute returns false.
            this._orderService = null;
        }
    }
}
