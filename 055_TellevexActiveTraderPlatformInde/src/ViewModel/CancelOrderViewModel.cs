/*
 * Runs a two-step order cancellation. CancelOrders sends the selected orders to IOrderService, and
 * CancelOrdersCallback sorts each returned item into CancelSuccessOrderItems or
 * CancelFailedOrderItems. The callback then does one of three things: it opens a preview window
 * bound to this instance, it moves to WPRV, or it clears its state and raises
 * CloseCancelWindowEvent. CancelOperationState ties the flow together, because CancelOrders reads
 * it to choose the next request's operation and its setter raises change notices for the display
 * properties derived from it. The two result lists and _selectedOrderItems last across both round
 * trips, and Cleanup empties them when the preview window closes.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Windows.Input;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using TradeOperationType = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade.TradeOperationType;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Util;
    using Tellevex.Kali.CommonUI.PAL;

    /// <summary>
    /// Exported through MEF as non-shared, so each import gets its own instance with its own lists
    /// and state.
    /// </summary>
    [Export(typeof(ICancelOrderViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CancelOrderViewModel : ObservableObject, ICancelOrderViewModel
    {
        /// <summary>
        /// Step of the cancel flow: RFEJ at start, IPRV while a request is out, and SDLD or WPRV
        /// after a response; most getters below are derived from it.
        /// </summary>
        private TradeOperationType _cancelOperationState;

        /// <summary>
        /// Orders from the last CancelOrders call; a later call whose argument is not a list reuses
        /// them, and the callback reads each item's CancelOrderStatus from them.
        /// </summary>
        private IList<OrderStatusItemData> _selectedOrderItems;

        /// <summary>
        /// Reset to null on a fresh start; the callback counts a W or F status here as a warning
        /// when both skip flags are set.
        /// </summary>
        private OrderStatusItemData _currentOrderStatusItemData;

        private bool _isBusyLoadingOrders;

        private ITradePreferences _tradePreferences;

        private ICommand _cancelOrdersCommand;

        /// <summary>
        /// Shown when the selection exceeds the limit checked in CancelOrders.
        /// </summary>
        private const string MoreThanTwentyFiveOrdersError = "You can only cancel 25 orders at a time. Please select 25 or\r\nfewer orders to proceed.";

        /// <summary>
        /// These names are passed to RaisePropertyChanged, so each must match its property's name
        /// exactly or bound views will not refresh.
        /// </summary>
        private const string PropertyNameTradePreferences = "TradePreferences";

        private const string PropertyNameIsBusyCancellingOrders = "IsBusyCancellingOrders";

        private const string PropertyNameCancelOperationTitle = "CancelOperationTitle";

        private const string PropertyNameCancelOrdersErrorMessage = "CancelOrdersErrorMessage";

        private const string PropertyNameIsInPreviewState = "IsInPreviewState";

        private const string PropertyNameIsInConfirmState = "IsInConfirmState";

        private const string PropertyNameIsPreviewWithSuccessOrders = "IsPreviewWithSuccessOrders";

        private const string PropertyNameIsConfirmWithSuccessOrders = "IsConfirmWithSuccessOrders";

        private const string PropertyNameIsCancelErrorOrWarning = "IsCancelErrorOrWarning";

        private const string PropertyNameCancelOperationState = "CancelOperationState";

        private const string PropertyNameCurrentOrderStatusItemData = "CurrentOrderStatusItemData";

        private const string PropertyNameIsBusyLoadingOrders = "IsBusyLoadingOrders";

        /// <summary>
        /// Raised only after a response to a WPRV request that has IsSOC set.
        /// </summary>
        public event EventHandler CloseCancelWindowEvent;

        /// <summary>
        /// Both result lists are created here, so the getters that read their Count never see null.
        /// </summary>
        public CancelOrderViewModel()
        {
            this.IsBusyLoadingOrders = true;
            this.CancelSuccessOrderItems = new List<OrderStatusItemData>();
            this.CancelFailedOrderItems = new List<OrderStatusItemData>();
            this.CancelOperationState = TradeOperationType.RFEJ;
        }

        public ICommand CancelOrdersCommand
        {
            get
            {
                // Created once on first read; the command parameter is passed straight to
                // CancelOrders.
                return this._cancelOrdersCommand
                    ?? (this._cancelOrdersCommand = new RelayCommand<object>(new Action<object>(this.CancelOrders)));
            }
        }

        [Import]
        public IOrderService OrderService { get; set; }

        public string CancelButtonText
        {
            get
            {
                // For example, 0 or 1 successful item gives "Cancel Order", and 3 gives "Cancel 3
                // Orders".
                int successCount = this.CancelSuccessOrderItems.Count;

                if (successCount <= 1)
                {
                    return "Cancel Order";
                }

                return string.Format("Cancel {0} Orders", successCount);
            }
        }

        public List<OrderStatusItemData> CancelFailedOrderItems { get; private set; }

        public TradeOperationType CancelOperationState
        {
            get
            {
                return this._cancelOperationState;
            }

            set
            {
                // Individual notices are raised only on a real change.
                if (this._cancelOperationState != value)
                {
                    this._cancelOperationState = value;
                    this.RaisePropertyChanged(PropertyNameCancelOperationState);
                    this.RaisePropertyChanged(PropertyNameIsBusyCancellingOrders);
                }

                // Setting IPRV skips the batch of derived notices. Any other value raises the
                // batch even when unchanged, so setting WPRV again after the lists are refilled
                // still refreshes the views.
                if (this._cancelOperationState == TradeOperationType.IPRV)
                {
                    return;
                }

                this.RaisePropertyChanged(CancelOperationStateEventArgs);
            }
        }

        public string CancelOperationTitle
        {
            get
            {
                // Every state other than SDLD, including RFEJ and IPRV, gets the confirmation
                // title.
                if (this.CancelOperationState != TradeOperationType.SDLD)
                {
                    return "CANCEL ORDER CONFIRMATION";
                }

                return "CANCEL ORDER PREVIEW";
            }
        }

        public string CancelOrdersErrorMessage
        {
            get
            {
                int failedCount = this.CancelFailedOrderItems.Count;

                // Example: with 2 of 2 selected items failed in SDLD this gives "NO ORDERS WILL BE
                // CANCELLED DUE TO ERROR". With 1 of 3 failed in WPRV it gives "1 ORDER WAS NOT
                // CANCELLED DUE TO ERROR:".
                if (this.IsCancelFailedForAll)
                {
                    if (this.CancelOperationState == TradeOperationType.SDLD)
                    {
                        return string.Format("NO ORDER{0} WILL BE CANCELLED DUE TO ERROR", failedCount > 1 ? "S" : "");
                    }

                    return string.Format(
                        "NO ORDER{0} {1} CANCELLED DUE TO ERROR", failedCount > 1 ? "S" : "", failedCount > 1 ? "WERE" : "WAS");
                }

                if (this.CancelOperationState == TradeOperationType.SDLD)
                {
                    return string.Format(
                        "{0} ORDER{1} WILL NOT BE CANCELLED DUE TO ERROR:", failedCount, failedCount > 1 ? "S" : "");
                }

                return string.Format(
                    "{0} ORDER{1} {2} NOT CANCELLED DUE TO ERROR:", failedCount, failedCount > 1 ? "S" : "", failedCount > 1 ? "WERE" : "WAS");
            }
        }

        public List<OrderStatusItemData> CancelSuccessOrderItems { get; private set; }

        public bool IsBusyCancellingOrders
        {
            get
            {
                // The setter raises this name whenever the state changes, so it tracks entering
                // and leaving IPRV.
                return this.CancelOperationState == TradeOperationType.IPRV;
            }
        }

        public bool IsCancelErrorOrWarning
        {
            get
            {
                // True if any success-list item has status W, or if any item failed.
                int warningCount =
                    this.CancelSuccessOrderItems.Count(item => item.OrderStatusData.CancelOrderStatus == ResponseStatusCode.W);

                return warningCount > 0 || this.CancelFailedOrderItems.Count > 0;
            }
        }

        public bool IsCancelFailedForAll
        {
            get
            {
                // Compares against the last selection passed to CancelOrders, so it needs that
                // call to have run first.
                return this.CancelFailedOrderItems.Count == this._selectedOrderItems.Count;
            }
        }

        public bool IsConfirmWithSuccessOrders
        {
            get
            {
                return this.IsInConfirmState && this.CancelSuccessOrderItems.Count > 0;
            }
        }

        public bool IsInConfirmState
        {
            get
            {
                return this.CancelOperationState == TradeOperationType.WPRV;
            }
        }

        public bool IsPreviewWithSuccessOrders
        {
            get
            {
                return this.IsInPreviewState && this.CancelSuccessOrderItems.Count > 0;
            }
        }

        public bool IsInPreviewState
        {
            get
            {
                return this.CancelOperationState == TradeOperationType.SDLD;
            }
        }

        public OrderStatusItemData CurrentOrderStatusItemData
        {
            get
            {
                return this._currentOrderStatusItemData;
            }

            set
            {
                // object.Equals handles null on either side.
                if (object.Equals(this._currentOrderStatusItemData, value))
                {
                    return;
                }

                this._currentOrderStatusItemData = value;
                this.RaisePropertyChanged(PropertyNameCurrentOrderStatusItemData);
            }
        }

        public bool IsBusyLoadingOrders
        {
            get
            {
                return this._isBusyLoadingOrders;
            }

            set
            {
                if (this._isBusyLoadingOrders == value)
                {
                    return;
                }

                this._isBusyLoadingOrders = value;
                this.RaisePropertyChanged(PropertyNameIsBusyLoadingOrders);
            }
        }

        /// <summary>
        /// Supplied by MEF; CancelOrders copies SkipSLOPreview and SkipSLOConfirmation from it into
        /// IsSOP and IsSOC on each request.
        /// </summary>
        [Import]
        public ITradePreferences TradePreferences
        {
            get
            {
                return this._tradePreferences;
            }
            set
            {
                if (this._tradePreferences == value)
                {
                    return;
                }

                this._tradePreferences = value;
                this.RaisePropertyChanged(PropertyNameTradePreferences);
            }
        }

        public void CancelOrders(object obj)
        {
            // A non-list argument keeps the previous selection.
            if (obj is IList<OrderStatusItemData>)
            {
                this._selectedOrderItems = (obj as IList<OrderStatusItemData>);
            }

            // If both lists are empty, the flow starts fresh: the state goes back to RFEJ, so the
            // else branch below sends an SDLD request for the whole selection.
            if (this.CancelSuccessOrderItems.Count == 0 && this.CancelFailedOrderItems.Count == 0)
            {
                this.CancelOperationState = TradeOperationType.RFEJ;
                this.CurrentOrderStatusItemData = null;
            }

            // With more than 25 items it shows the dialog and returns before any state or busy
            // flag changes.
            if (this._selectedOrderItems.Count > 25)
            {
                ATMessageWindow messageWindow = new ATMessageWindow(
                    "CANCEL ORDER",
                    MoreThanTwentyFiveOrdersError,
                    MessageButtonType.CLOSE,
                    MessageIconType.INFORMATION);
                messageWindow.ShowDialog();
                return;
            }

            // Built from the whole selection; only the first-step request uses it.
            List<OrderStatus> cancelOrders =
                this._selectedOrderItems.Select(orderItemData => orderItemData.OrderStatusData).ToList();

            // Cleared at the start of CancelOrdersCallback.
            this.IsBusyLoadingOrders = true;

            CancelOrderRequest request;

            // After an SDLD preview, the follow-up request carries WPRV and only the items in
            // CancelSuccessOrderItems, so items in the failed list are not sent again.
            if (this.CancelOperationState == TradeOperationType.SDLD)
            {
                // Set before sending so IsBusyCancellingOrders reads true while the request is
                // out.
                this.CancelOperationState = TradeOperationType.IPRV;

                request = new CancelOrderRequest
                    {
                        CancelOperation = TradeOperationType.WPRV,
                        IsSOP = this.TradePreferences.SkipSLOPreview,
                        IsSOC = this.TradePreferences.SkipSLOConfirmation,
                        Orders = this.CancelSuccessOrderItems.Select(item => item.OrderStatusData).ToList()
                    };
            }
            else
            {
                this.CancelOperationState = TradeOperationType.IPRV;

                request = new CancelOrderRequest
                    {
                        CancelOperation = TradeOperationType.SDLD,
                        IsSOP = this.TradePreferences.SkipSLOPreview,
                        IsSOC = this.TradePreferences.SkipSLOConfirmation,
                        Orders = cancelOrders
                    };
            }

            // The request comes back as response.Params, which tells the callback which step is
            // answering and which skip flags were used.
            new Request<CancelOrderRequest, ResponseWrapper<bool>>(request, CancelOrdersCallback)
                        .Invoke(this.OrderService);
        }

        /// <summary>
        /// Empties the result lists, so the next CancelOrders call takes the fresh-start path. It
        /// also clears the list object passed into CancelOrders, because the cast there keeps the
        /// same reference.
        /// </summary>
        public void Cleanup()
        {
            if (this.CancelSuccessOrderItems != null)
            {
                this.CancelSuccessOrderItems.Clear();
            }

            if (this.CancelFailedOrderItems != null)
            {
                this.CancelFailedOrderItems.Clear();
            }

            if (this._selectedOrderItems == null)
            {
                return;
            }

            this._selectedOrderItems.Clear();
        }

        /// <summary>
        /// The setter raises these notices together for every value except IPRV; they hold only
        /// property names, so one static array serves all instances.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] CancelOperationStateEventArgs =
            new[]
                {
                    new PropertyChangedEventArgs(PropertyNameCancelOperationTitle),
                    new PropertyChangedEventArgs(PropertyNameCancelOrdersErrorMessage),
                    new PropertyChangedEventArgs(PropertyNameIsInPreviewState),
                    new PropertyChangedEventArgs(PropertyNameIsInConfirmState),
                    new PropertyChangedEventArgs(PropertyNameIsPreviewWithSuccessOrders),
                    new PropertyChangedEventArgs(PropertyNameIsConfirmWithSuccessOrders),
                    new PropertyChangedEventArgs(PropertyNameIsCancelErrorOrWarning),
                };

        private void RaiseCloseCancelWindowEvent()
        {
            if (this.CloseCancelWindowEvent != null)
            {
                this.CloseCancelWindowEvent(this, EventArgs.Empty);
            }
        }

        private void DisplayCancelOrderWindow()
        {
            // The window is bound to this instance and its Closed handler calls Cleanup;
            // ShowDialog returns only after the window closes.
            IDisplayCancelOrderPreview cancelOrderPreview = ClassFactory.CreateInstance<IDisplayCancelOrderPreview>();
            cancelOrderPreview.DataContext = this;
            cancelOrderPreview.Closed += (s, e) => this.Cleanup();
            cancelOrderPreview.ShowDialog();
        }

        private void CancelOrdersCallback(Response<CancelOrderRequest, ResponseWrapper<bool>> response)
        {
            this.IsBusyLoadingOrders = false;

            if (this._selectedOrderItems != null && this._selectedOrderItems.Any())
            {
                var remainingItems = new List<OrderStatusItemData>();

                // Items with status F go to the failed list without duplicates and are removed
                // from the success list. Every other item ends up in the success list exactly
                // once. For statuses F, S, W, the first goes to failed and the other two to
                // success.
                foreach (OrderStatusItemData item in this._selectedOrderItems)
                {
                    if (item.OrderStatusData.CancelOrderStatus == ResponseStatusCode.F)
                    {
                        if (!this.CancelFailedOrderItems.Contains(item))
                        {
                            this.CancelFailedOrderItems.Add(item);
                        }

                        this.CancelSuccessOrderItems.Remove(item);
                    }
                    else if (item.OrderStatusData.CancelOrderStatus == ResponseStatusCode.S
                             && !this.CancelSuccessOrderItems.Contains(item))
                    {
                        this.CancelSuccessOrderItems.Add(item);
                    }
                    else
                    {
                        remainingItems.Add(item);
                    }
                }

                // Holds items with a status other than F or S, and S items already in the success
                // list; the Where filter keeps out duplicates.
                if (remainingItems.Count > 0)
                {
                    foreach (var remainingItem in remainingItems.Where(item => !this.CancelSuccessOrderItems.Contains(item)))
                    {
                        this.CancelSuccessOrderItems.Add(remainingItem);
                    }
                }
            }

            // Branches on which operation this response answers.
            if (response.Params.CancelOperation == TradeOperationType.SDLD)
            {
                // IsSOP without IsSOC skips the preview and opens the window straight in WPRV.
                if (response.Params.IsSOP && !response.Params.IsSOC)
                {
                    this.CancelOperationState = TradeOperationType.WPRV;
                    this.DisplayCancelOrderWindow();
                }
                else if (response.Params.IsSOP && response.Params.IsSOC)
                {
                    // With both flags set, the window opens only if a selected item or the current
                    // item has status W or F.
                    bool isWarning = this._selectedOrderItems.Any(
                        item =>
                        {
                            var data = item.OrderStatusData;
                            return data.CancelOrderStatus == ResponseStatusCode.W || data.CancelOrderStatus == ResponseStatusCode.F;
                        })
                        || (this.CurrentOrderStatusItemData != null
                            && (this.CurrentOrderStatusItemData.OrderStatusData.CancelOrderStatus == ResponseStatusCode.W
                                || this.CurrentOrderStatusItemData.OrderStatusData.CancelOrderStatus == ResponseStatusCode.F));

                    if (isWarning)
                    {
                        this.CancelOperationState = TradeOperationType.WPRV;
                        this.DisplayCancelOrderWindow();
                    }
                    else
                    {
                        // With nothing to report, the flow resets to RFEJ and empties both lists,
                        // and no window is shown.
                        this.CancelOperationState = TradeOperationType.RFEJ;
                        this.CancelSuccessOrderItems.Clear();
                        this.CancelFailedOrderItems.Clear();
                    }
                }
                else
                {
                    // IsSOP not set: the window opens in SDLD, and the next CancelOrders call from
                    // it sends the WPRV request.
                    this.CancelOperationState = TradeOperationType.SDLD;
                    this.DisplayCancelOrderWindow();
                }
            }
            else
            {
                // A response to WPRV with IsSOC set ends the flow; otherwise WPRV is set again,
                // which raises the derived notices for the refilled lists.
                if (response.Params.IsSOC)
                {
                    this.Cleanup();
                    this.RaiseCloseCancelWindowEvent();
                }
                else
                {
                    this.CancelOperationState = TradeOperationType.WPRV;
                }
            }
        }
    }
}
