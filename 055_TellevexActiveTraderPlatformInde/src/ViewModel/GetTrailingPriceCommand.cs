/*
 * Starts a trailing-price lookup for an order row when a text block in the grid raises a routed
 * event, and logs timing around the call. Execute takes the row's OrderStatusItemData from the
 * event source's DataContext and marks the row's trail tooltip as loading. It then sends a
 * TrailingPrice request to the order service with the row as payload. OnGetTrailingPriceComplete
 * recovers that row from the response payload to log the end of the call.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

    [Export(typeof(IGetTrailingPriceCommand))]
    public class GetTrailingPriceCommand : BaseCommand, IGetTrailingPriceCommand
    {
        private IOrderService _orderService;

        [ImportingConstructor]
        public GetTrailingPriceCommand([Import]IOrderService orderService)
        {
            this._orderService = orderService;
        }

        public override bool CanExecute(object parameter)
        {
            // The command is enabled only once an order service has been injected.
            return this._orderService != null;
        }

        public override void Execute(object parameter)
        {
            RoutedEventArgs args = (RoutedEventArgs)parameter;
            // The parameter must be RoutedEventArgs raised by a TextBlock whose DataContext is an
            // OrderStatusItemData; the casts and member access here have no fallback.
            TextBlock textBlock = args.Source as TextBlock;
            OrderStatusItemData orderStatusItemData = (OrderStatusItemData)textBlock.DataContext;
            // Both tooltip fields are reset before the request is sent, so the text reads as
            // loading and no earlier time stays on display.
            orderStatusItemData.OrderStatusData.TrailToolTipText = "Retrieving...";
            orderStatusItemData.OrderStatusData.TrailToolTipTime = "";
            PerformanceTimer.Write(string.Format("Begin GetTrailingPriceCommand: {0}", orderStatusItemData.OrderStatusData.OrderNumber));
            // The row travels as Payload so the completion callback can tell which row the
            // response belongs to without this command keeping any state.
            OrderRequest request = new OrderRequest()
            {
                OrderRequestType = RequestType.TrailingPrice,
                AccountNumber = orderStatusItemData.OrderStatusData.AccountNumber,
                OrderNumber = orderStatusItemData.OrderStatusData.OrderNumber,
                Payload = orderStatusItemData
            };

            new Tellevex.Kali.Common.Abstractions.Request<OrderRequest, ResponseWrapper<bool>>(
                    request,
                    this.OnGetTrailingPriceComplete)
                .Invoke(this._orderService);
        }

        protected void OnGetTrailingPriceComplete(Tellevex.Kali.Common.Abstractions.Response<OrderRequest, ResponseWrapper<bool>> response)
        {
            // The payload is read back with a safe cast; if it is not an OrderStatusItemData,
            // nothing is logged.
            OrderStatusItemData orderStatusItemData = response.Params.Payload as OrderStatusItemData;
            if (orderStatusItemData != null)
            {
                PerformanceTimer.Write(string.Format("End GetTrailingPriceCommand: {0}", orderStatusItemData.OrderStatusData.OrderNumber));
            }
        }
    }
}
