/*
 * Supplies market and technical filter items for the Quotes provider context through the quote
 * service, one symbol at a time. Subscribing keeps the callbacks, cancels any earlier request, and
 * sends a new request that includes RequestBlocks. For each response to the current request, the
 * collection goes straight to the success callback, or the failure callback runs on error.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// This class provides Market and Technicals filter Items
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFilterItemsProvider))]
    public class QuoteFilterItemsProvider : IFilterItemsProvider
    {
        #region Private Members

        /// <summary>
        /// Sent unchanged as the block count of every quote filters request.
        /// </summary>
        private const int RequestBlocks = 3;
        private IQuoteService _quoteService;
        private Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> _quoteFiltersRequest;
        private Action<ReadOnlyObservableCollection<FilterQuoteItem>> _callBackOnSuccess;
        private Action _callBackOnFailure;
        private FiltersViewContext _viewContext;

        #endregion Private Members

        #region Constructor

        public QuoteFilterItemsProvider()
        {
            _viewContext = new FiltersViewContext(FiltersConstants.MarketOrTechnicalFiltersProvider);
            _quoteService = ClassFactory.CreateInstance<IQuoteService>();
        }

        #endregion Constructor

        #region IFilterItemsProvider Members

        /// <summary>
        /// Subscribes this instance.
        /// </summary>
        public void SubscribeFiltersData(string requestSymbol, Action<ReadOnlyObservableCollection<FilterQuoteItem>> callBackOnSuccess, Action callBackOnFailure, CustomScan customScan = null)
        {
            _callBackOnSuccess = callBackOnSuccess;
            _callBackOnFailure = callBackOnFailure;

            // Called after the callbacks are replaced, so only one request is live per provider
            // and earlier responses lose their match.
            UnsubscribeFilterData();
            _quoteFiltersRequest = new Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>(new FilterRequest { RequestSymbol = requestSymbol, RequestBlocks = RequestBlocks }, OnFiltersDataReceived);
            _quoteService.Subscribe(_quoteFiltersRequest);
        }

        /// <summary>
        /// Unsubscribes this instance.
        /// </summary>
        public void UnsubscribeFilterData()
        {
            if (_quoteFiltersRequest != null)
            {
                _quoteService.Unsubscribe(_quoteFiltersRequest);
                _quoteFiltersRequest = null;
            }
        }

        #endregion IFilterItemsProvider Members

        #region Private methods

        /// <summary>
        /// Called when filters data is received.
        /// </summary>
        /// <param name="response">The response.</param>
        private void OnFiltersDataReceived(Response<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> response)
        {
            var currentRequest = _quoteFiltersRequest;
            // Reading the field once keeps the check on one request. Nothing is handled after
            // UnsubscribeFilterData clears it, and responses for another symbol are dropped.
            // Example: after subscribing to one symbol and then a second, a late answer for the
            // first is ignored.
            if (currentRequest != null && response.Params.RequestSymbol.Equals(currentRequest.RequestParams.RequestSymbol))
            {
                if (response.Result.Status == ResponseStatusCode.Error)
                {
                    _callBackOnFailure();
                    return;
                }

                // The collection from the service is passed on as received, with no copy or null
                // check, unlike the options provider.
                _callBackOnSuccess(response.Result.Response);
            }
        }

        #endregion Private methods

        #region ISupports<FiltersViewContext> Members

        /// <summary>
        /// Checks whether the provided criteria is supported or not
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns></returns>
        public bool Supports(FiltersViewContext criteria)
        {
            var result = false;
            if (criteria != null)
            {
                // Only a context named Quotes is supported.
                result = criteria.Equals(_viewContext);
            }
            return result;
        }

        #endregion ISupports<FiltersViewContext> Members
    }
}
