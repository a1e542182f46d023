/*
 * Builds an ordered quote-field collection for each of six security types from the matching list
 * in an injected quote preference, and keeps that preference in step when a collection changes.
 * The constructor fills a dictionary keyed by security type, then hooks one handler to each entry.
 * Each handler re-sorts the preference's list for its type by Position, assigns the sorted copy
 * back, and asks the preference to persist the quote settings.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System.Collections.Specialized;
using System.Reactive.Concurrency;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Exported as a shared part, so every importer of IQuoteFieldsContext from one container gets
    /// the same instance and the same subscribed collections.
    /// </summary>
    [Export(typeof(IQuoteFieldsContext))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuoteFieldsContext : IQuoteFieldsContext
    {
        /// <summary>
        /// Holds one entry for each of the six types added in the constructor; indexing it with any
        /// other type throws KeyNotFoundException.
        /// </summary>
        private Dictionary<SecurityType, LiquidQuoteOrderedCollection> _quoteFields;

        private readonly IQuotePreference _quotePreference;

        [ImportingConstructor]
        public QuoteFieldsContext(IQuotePreference quotePreference)
        {
            _quotePreference = quotePreference;
            _quoteFields = new Dictionary<SecurityType, LiquidQuoteOrderedCollection>();

            // Add throws on a repeated key, so each security type can be added only once.
            _quoteFields.Add(SecurityType.Equity, new LiquidQuoteOrderedCollection(_quotePreference.EquityFields));            
            _quoteFields.Add(SecurityType.IntlEquity, new LiquidQuoteOrderedCollection(_quotePreference.IntlEquityFields));
            _quoteFields.Add(SecurityType.Index, new LiquidQuoteOrderedCollection(_quotePreference.IndexFields));
            _quoteFields.Add(SecurityType.MutualFund, new LiquidQuoteOrderedCollection(_quotePreference.MutualFundFields));
            _quoteFields.Add(SecurityType.Option, new LiquidQuoteOrderedCollection(_quotePreference.OptionFields));
            _quoteFields.Add(SecurityType.MoneyMarket, new LiquidQuoteOrderedCollection(_quotePreference.MoneyMarketFields));

            // Handlers are attached only after all six entries exist, because the indexer throws
            // for a type not yet added.
            _quoteFields[SecurityType.Equity].CollectionChanged += new NotifyCollectionChangedEventHandler(OnEquityCollectionChanged);
            _quoteFields[SecurityType.IntlEquity].CollectionChanged += new NotifyCollectionChangedEventHandler(OnIntlEquityCollectionChanged);
            _quoteFields[SecurityType.Index].CollectionChanged += new NotifyCollectionChangedEventHandler(OnIndexCollectionChanged);
            _quoteFields[SecurityType.MutualFund].CollectionChanged += new NotifyCollectionChangedEventHandler(OnMutualFundCollectionChanged);
            _quoteFields[SecurityType.Option].CollectionChanged += new NotifyCollectionChangedEventHandler(OnOptionCollectionChanged);
            _quoteFields[SecurityType.MoneyMarket].CollectionChanged += new NotifyCollectionChangedEventHandler(OnMoneyMarketCollectionChanged);
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so any entry a caller adds or replaces carries
        /// no handler from this class.
        /// </summary>
        public Dictionary<SecurityType, LiquidQuoteOrderedCollection> QuoteFields
        {
            get
            {
                return _quoteFields;
            }
        }

        private void OnEquityCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Sorts the preference's own list, not the sender, with the stable OrderBy: Positions
            // 3, 1, 3 come out as 1 followed by the two 3s in their earlier order. The sorted
            // result is a new collection assigned to the preference; the dictionary entry is not
            // touched.
            _quotePreference.EquityFields = new ObservableCollection<QuoteField>(_quotePreference.EquityFields.OrderBy(x => x.Position));
            // Persisting comes after the assignment so the saved preference holds the sorted
            // order; the other five handlers repeat these two steps for their own type.
            _quotePreference.UpdatePreference(PreferenceType.Quote);
        }

        private void OnIntlEquityCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _quotePreference.IntlEquityFields = new ObservableCollection<QuoteField>(_quotePreference.IntlEquityFields.OrderBy(x => x.Position));
            _quotePreference.UpdatePreference(PreferenceType.Quote);
        }

        private void OnIndexCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _quotePreference.IndexFields = new ObservableCollection<QuoteField>(_quotePreference.IndexFields.OrderBy(x => x.Position));
            _quotePreference.UpdatePreference(PreferenceType.Quote);
        }

        private void OnMutualFundCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _quotePreference.MutualFundFields = new ObservableCollection<QuoteField>(_quotePreference.MutualFundFields.OrderBy(x => x.Position));
            _quotePreference.UpdatePreference(PreferenceType.Quote);
        }

        private void OnOptionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _quotePreference.OptionFields = new ObservableCollection<QuoteField>(_quotePreference.OptionFields.OrderBy(x => x.Position));
            _quotePreference.UpdatePreference(PreferenceType.Quote);
        }

        private void OnMoneyMarketCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _quotePreference.MoneyMarketFields = new ObservableCollection<QuoteField>(_quotePreference.MoneyMarketFields.OrderBy(x => x.Position));
            _quotePreference.UpdatePreference(PreferenceType.Quote);
        }
    }
}
