/*
 * Supplies option filter items for the OptionsAnalytics provider context through the option
 * analytics service, one symbol at a time. Subscribing stores the callbacks, drops any earlier
 * request, and sends a new one. Responses to it arrive in OnFiltersDataReceived. A successful
 * response gives a container that is kept and watched. Its first arrival, and each later
 * OptionFilterItems change, sends the caller a read-only copy of the items. Error responses go to
 * the failure callback instead.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// This class provides Options filter Items
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFilterItemsProvider))]
    public class OptionsFilterItemsProvider : IFilterItemsProvider
    {
        #region Private Members

        /// <summary>
        /// Set by the latest SubscribeFiltersData call; each call replaces them, and responses are
        /// reported only through the current pair.
        /// </summary>
        private Action<ReadOnlyObservableCollection<FilterQuoteItem>> _callBackOnSuccess;
        private Action _callBackOnFailure;
        private FiltersViewContext _viewContext;
        private IOptionAnalyticsService _optionAnalyticsService;
        private Request<FilterRequest, ResponseWrapper<OptionFiltersContainer>> _optionAnalyticsRequest;
        /// <summary>
        /// Container from the latest successful response; UnsubscribeFilterData detaches its change
        /// handler.
        /// </summary>
        private OptionFiltersContainer _optionFiltersContainer;

        #endregion Private Members

        #region Constructor

        public OptionsFilterItemsProvider()
        {
            _viewContext = new FiltersViewContext(FiltersConstants.OptionFiltersProvider);
            _optionAnalyticsService = ClassFactory.CreateInstance<IOptionAnalyticsService>();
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

            // Runs after the callbacks are replaced. It cancels the previous request and stops
            // forwarding from the previous container before the new request is sent.
            UnsubscribeFilterData();
            // customScan goes into the request as given, null unless the caller passes one.
            _optionAnalyticsRequest = new Request<FilterRequest, ResponseWrapper<OptionFiltersContainer>>(new FilterRequest { RequestSymbol = requestSymbol, CustomScan = customScan }, OnFiltersDataReceived);
            _optionAnalyticsService.Subscribe(_optionAnalyticsRequest);
        }

        /// <summary>
        /// Unsubscribes this instance.
        /// </summary>
        public void UnsubscribeFilterData()
        {
            if (_optionFiltersContainer != null)
            {
                _optionFiltersContainer.PropertyChanged -= OnOptionFiltersContainerPropertyChanged;
            }

            if (_optionAnalyticsRequest != null)
            {
                _optionAnalyticsService.Unsubscribe(_optionAnalyticsRequest);
                _optionAnalyticsRequest = null;
            }
        }

        #endregion IFilterItemsProvider Members

        #region Private methods

        /// <summary>
        /// Called when filters data is received.
        /// </summary>
        /// <param name="response">The response.</param>
        private void OnFiltersDataReceived(Response<FilterRequest, ResponseWrapper<OptionFiltersContainer>> response)
        {
            var currentRequest = _optionAnalyticsRequest;
            // Reading the field once keeps both checks on the same request. Responses are ignored
            // after unsubscribing, and so are responses whose symbol differs from the current
            // request's. Example: subscribing to one symbol and then another drops a late answer
            // for the first.
            if (currentRequest != null && response.Params.RequestSymbol.Equals(currentRequest.RequestParams.RequestSymbol))
            {
                if (response.Result.Status == ResponseStatusCode.Error)
                {
                    // On error the stored container is left unchanged and the success callback is
                    // not called.
                    _callBackOnFailure();
                    return;
                }

                _optionFiltersContainer = response.Result.Response;

                // Watching the container lets later item changes reach the caller without a new
                // response.
                _optionFiltersContainer.PropertyChanged += OnOptionFiltersContainerPropertyChanged;

                NotifyOptionFilterItemsChange();
            }
        }

        private void OnOptionFiltersContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("OptionFilterItems".Equals(e.PropertyName))
            {
                NotifyOptionFilterItemsChange();
            }
        }

        private void NotifyOptionFilterItemsChange()
        {
            if (_optionFiltersContainer.OptionFilterItems != null)
            {
                // The items are copied into a new ObservableCollection, so the caller's read-only
                // view does not follow later edits to the container's list. Null items send
                // nothing.
                _callBackOnSuccess(new ReadOnlyObservableCollection<FilterQuoteItem>(new ObservableCollection<FilterQuoteItem>(_optionFiltersContainer.OptionFilterItems)));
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
                // Only a context named OptionsAnalytics is supported.
                result = criteria.Equals(_viewContext);
            }
            return result;
        }

        #endregion ISupports<FiltersViewContext> Members
    }
}
