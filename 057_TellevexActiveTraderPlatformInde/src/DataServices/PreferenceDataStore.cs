/*
 * Keeps one PreferenceData object per PreferenceType in a locked dictionary and converts those
 * objects to and from XML with DataContractSerializer. Reading a missing type through the indexer
 * creates and stores an empty PreferenceData, so reads never yield null for unknown types. The
 * generic enumerator takes a snapshot of all non-null entries as serialized XML strings.
 * Deserialize fills a caller-supplied or new PreferenceData from such a string. Both conversion
 * methods log failures instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Abstractions;
using ILog = Tellevex.Kali.Common.Abstractions.ILog;
using Context = Tellevex.Kali.Common.Abstractions.Context;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// As a shared part, one store serves every importer in the container. GlobalPreferences and
    /// any other preference objects therefore see the same buckets.
    /// </summary>
    [Export(typeof(IPreferenceDataStore))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PreferenceDataStore : IPreferenceDataStore
    {
        #region Constructors and Destructors

        [ImportingConstructor]
        public PreferenceDataStore(ILog logger)
        {
            _logger = logger;
            _preferenceCollection = new Dictionary<PreferenceType, PreferenceData>();

            // DataContractSerializer accepts only runtime types it knows in advance. A stored
            // value whose type is neither on this list nor otherwise known makes WriteObject
            // throw, and Serialize then logs the error and returns an empty string. Any new
            // preference value type needs adding here.
            _knownTypeList = new List<System.Type>
                {
                    typeof(MarketBarMenuItemType),
                    typeof(ObservableCollection<string>),
                    typeof(ObservableCollection<QuoteField>),
                    typeof(LayoutContents),
                    typeof(ObservableCollection<PresetType>),
                    typeof(ObservableCollection<NewsPreferenceData>),
                    typeof(OrdersSettingsPreference),
                    typeof(List<OrdersSortedColumnPreference>),
                    typeof(List<OrdersColumnPreference>),
                    typeof(AlertNotificationPreferenceData),
                    typeof(List<AlertDestinationData>),
                    typeof(WatchListPreferencesData),
                    typeof(List<WatchListPreferenceItem>),
                    typeof(WatchListPreferenceTypes),
                    typeof(List<WatchListColumnPreference>),
                    typeof(List<WatchListSortedColumnPreference>),
                    typeof(List<FiltersColumnPreference>),
                    typeof(List<ColumnPreference>),
                    typeof(OptionChainPreferencesData),
                    typeof(List<OptionChainSortedColumnPreference>),
                    typeof(List<OptionChainColumnPreference>),
                    typeof(SecurityType),
                    typeof(List<MultiTradeSortPreferences>),
                    typeof(Context),
                    typeof(List<Context>),
                    typeof(WatchListType),
                    typeof(OptionStrategy),
                    typeof(List<ExpirationData>),
                    typeof(StrikeFilter),
                    typeof(Dictionary<string, string>),
                    typeof(HistorySettingsPreference),
                    typeof(List<HistoryColumnPreference>),
                    typeof(List<HistorySortedColumnPreference>),
                    typeof(List<OAPositionsColumnPreference>),
                    typeof(Dictionary<string, List<List<Context>>>),
                    typeof(OptionTypes)
                };
        }

        #endregion

        #region Public Indexers

        /// <summary>
        /// The check and the insert happen inside one lock, so concurrent first reads of a type
        /// still produce a single shared PreferenceData. A side effect is that merely reading adds
        /// an empty entry, and the enumerator will later serialize it.
        /// </summary>
        public PreferenceData this[PreferenceType type]
        {
            get
            {
                PreferenceData preferenceData = null;
                lock (_preferenceCollection)
                {
                    if (!_preferenceCollection.TryGetValue(type, out preferenceData))
                    {
                        preferenceData = new PreferenceData();
                        _preferenceCollection.Add(type, preferenceData);
                    }
                }

                return preferenceData;
            }
            // Both branches end with type mapped to value, so this is insert-or-replace. A null
            // value is accepted and stored, and the generic enumerator then skips it.
            set
            {
                lock (_preferenceCollection)
                {
                    if (!_preferenceCollection.ContainsKey(type))
                    {
                        _preferenceCollection.Add(type, value);
                    }
                    else
                    {
                        _preferenceCollection[type] = value;
                    }
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns an empty string both for a null context and for any exception during
        /// serialization. The serializer writes the object returned by context.Clone(), not context
        /// itself.
        /// </summary>
        public string Serialize(PreferenceData context)
        {
            string serializedContext = string.Empty;
            if (context != null)
            {
                StringWriter stringWriter = null;
                try
                {
                    var clonedContext = context.Clone();
                    // The output starts directly at the root element, with no XML declaration and
                    // no whitespace between elements.
                    var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };
                    stringWriter = new StringWriter();
                    var xmlWriter = XmlWriter.Create(stringWriter, settings);

                    var serializer = new DataContractSerializer(typeof(PreferenceData), _knownTypeList);
                    serializer.WriteObject(xmlWriter, clonedContext);
                    // XmlWriter buffers its output. Without this Flush, the StringWriter text read
                    // next could be incomplete.
                    xmlWriter.Flush();

                    serializedContext = stringWriter.ToString();
                }
                catch (System.Exception exception)
                {
                    _logger.Error("Error saving preferences.", exception);
                }
                finally
                {
                    if (stringWriter != null)
                    {
                        stringWriter.Dispose();
                    }
                }
            }

            return serializedContext;
        }

        /// <summary>
        /// A null target is replaced with a new PreferenceData. Blank or whitespace input returns
        /// the target untouched, because parsing an empty string would throw.
        /// </summary>
        public PreferenceData Deserialize(string xmlString, PreferenceData preferenceData)
        {
            if (preferenceData == null)
            {
                preferenceData = new PreferenceData();
            }

            //if preference file is empty, stop DXM cannot parse empty string throws exception
            if (!string.IsNullOrWhiteSpace(xmlString))
            {
                XmlReader reader = null;
                try
                {
                    // Clear runs before ReadObject. If the XML is malformed, preferenceData is
                    // already emptied when the exception is logged, and that emptied object is
                    // what gets returned.
                    using (var stringReader = new StringReader(xmlString))
                    {
                        reader = XmlReader.Create(stringReader);
                        var dataContractSerializer = new DataContractSerializer(typeof(PreferenceData), _knownTypeList);

                        //clear existing data
                        preferenceData.Clear();
                        preferenceData.Merge(dataContractSerializer.ReadObject(reader) as PreferenceData);
                    }
                }
                catch (System.Exception exception)
                {
                    _logger.Error("Error loading preferences.", exception);
                }
            }

            return preferenceData;
        }

        /// <summary>
        /// The snapshot is built under the lock and then enumerated outside it, so callers can
        /// iterate while the store changes. For example, with PlatformIndependent mapped to data
        /// and PlatformDependent mapped to null, only one pair is yielded. Its value is an empty
        /// string if Serialize failed.
        /// </summary>
        public IEnumerator<KeyValuePair<PreferenceType, string>> GetEnumerator()
        {
            Dictionary<PreferenceType, string> stringPreferenceCollection;
            lock (_preferenceCollection)
            {
                stringPreferenceCollection =
                    _preferenceCollection.Where(pair => pair.Value != null).ToDictionary(pair => pair.Key, pair => Serialize(pair.Value));
            }

            return stringPreferenceCollection.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator yields each PreferenceType paired with its whole original
        /// key/value pair. Values are not serialized, null entries are included, and the snapshot
        /// is not taken under the lock.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return
                _preferenceCollection.ToDictionary(pair => pair.Key).GetEnumerator();
        }

        #endregion

        #region Fields

        private Tellevex.Kali.Common.Abstractions.ILog _logger;

        /// <summary>
        /// Besides holding one PreferenceData per type, this dictionary is the lock object for the
        /// indexer and the generic enumerator.
        /// </summary>
        private Dictionary<PreferenceType, PreferenceData> _preferenceCollection;

        /// <summary>
        /// Fixed at construction and passed to every serializer that Serialize and Deserialize
        /// create.
        /// </summary>
        private List<System.Type> _knownTypeList;

        #endregion
    }
}
