using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Filters
{
    /// <summary>
    /// The Filters tool: its tabs (Markets, Technicals, Options), each asking a filter provider
    /// for its rows and the quote service for their quotes.
    /// </summary>
    [Collection("Kali class factory")]
    public class FiltersTests
    {
        /// <summary>A tab named after its view that records each ActivatePane and Deactivate.</summary>
        private static IFiltersItemViewModel Tab(string header, List<string> calls)
        {
            ToolProperties layout = null;
            return InertProxy<IFiltersItemViewModel>.Create(call =>
            {
                switch (call.MethodName)
                {
                    case "get_Header": return header;
                    case "get_ToolLayoutProperties": return layout;
                    case "set_ToolLayoutProperties": layout = (ToolProperties)call.InArgs[0]; return null;
                    case "ActivatePane":
                    case "Deactivate": calls.Add(call.MethodName + " " + header); return null;
                    default: return null;
                }
            });
        }

        /// <summary>
        /// Closing the Filters tool and opening it again (the shell reuses the tool's view model)
        /// shows the first of the newly built tabs, activated; the closed tab is not shown again
        /// and not deactivated twice.
        /// </summary>
        [Fact]
        public void ReopeningTheToolActivatesAFreshTab()
        {
            var calls = new List<string>();
            var factory = InertProxy<IFiltersItemViewModelFactory>.Create(call =>
                call.MethodName == "Create" ? Tab(((FiltersViewContext)call.InArgs[0]).ViewName, calls) : null);
            var filters = new FiltersViewModel(factory, null);
            filters.ActivatePane();
            IFiltersItemViewModel closed = filters.ActiveItem;

            filters.Deactivate();
            calls.Clear();
            filters.ActivatePane();

            Assert.NotSame(closed, filters.ActiveItem);
            Assert.Same(filters.Items[0], filters.ActiveItem);
            Assert.Equal(new[] { "ActivatePane Markets" }, calls);
        }

        /// <summary>
        /// A filter reply the quote service posted to the UI thread arrives after the tab was
        /// closed (its filter unsubscribed): it is dropped.
        /// </summary>
        [Fact]
        public void AFilterReplyArrivingAfterTheTabClosedIsDropped()
        {
            var requests = new List<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>>();
            var container = new CompositionContainer();
            container.ComposeExportedValue(InertProxy<IQuoteService>.Create(call =>
            {
                requests.AddRange(call.MethodName == "Subscribe" ? call.InArgs.OfType<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>>() : new Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>[0]);
                return null;
            }));
            ClassFactory.Container = container;
            var provider = new QuoteFilterItemsProvider();
            int replies = 0;
            provider.SubscribeFiltersData("MOSTACTIVE", rows => replies++, () => replies++);

            provider.UnsubscribeFilterData();
            var reply = new ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>(null);
            reply.Response = new ReadOnlyObservableCollection<FilterQuoteItem>(new ObservableCollection<FilterQuoteItem>());
            reply.Status = ResponseStatusCode.Success;
            requests.Single().InvokeComplete(reply);

            Assert.Equal(0, replies);
        }
    }
}
