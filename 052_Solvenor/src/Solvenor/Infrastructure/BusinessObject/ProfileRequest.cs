/*
 * Describes one news band as a data contract: its search type, symbols, keyword, provider, sector
 * and news-type filters, a date range and display state. Symbols are held either as one string or,
 * once AddSymbolList is called, as a list, and the Symbols property reads and writes across both
 * forms. SearchKey and CustomDate create their values on first read. The copy constructor copies
 * most fields shallowly but gives the symbol list and display info their own instances, and Clear
 * resets a request for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvenor.Commons.Enums;
using Solvenor.Commons.Utility;
using System.Runtime.Serialization;

namespace Solvenor.Infrastructure.BusinessObject
{
    /// <summary>
    /// This class will be used to specify bands and their corresponding searches.
    /// </summary>
    [DataContract]
    public class ProfileRequest
    {
        #region Member Variables

        private NewsBandType _searchType;
        private string _searchKey;
        /// <summary>
        /// Single-symbol storage; the Symbols getter ignores it while _symbolList is non-null.
        /// </summary>
        private string _symbols;
        private string _keywords;
        private string _displayKeywords;
        private string[] _filterKeywords;
        private string _displayFilterKeywords;
        private string _providers;
        private string _sectors;
        private string _newsTypes;
        private string _searchTypeKeyName;
        private string _displayTypeKeyName;
        private bool _filterOn;
        private DateRange _dateRange;
        /// <summary>
        /// Non-null means multi-symbol mode, even when the list is empty.
        /// </summary>
        private List<string> _symbolList;
        private NewsBandDisplayInfo _displayInfo;

        #endregion //Member Variables

        #region Constructors

        /// <summary>
        /// construtor
        /// </summary>
        public ProfileRequest()
        {
            //need this to null so the property will lazy initlaize a new guid string
            _searchKey = null;

            //lazy initialize _dateRange
            _dateRange = null;
        }

        /// <summary>
        /// copy construtor
        /// </summary>
        /// <param name="copy"></param>
        public ProfileRequest(ProfileRequest copy)
        {
            _searchType = copy._searchType;
            // A key that was already generated is shared by the copy; if the source never read
            // SearchKey, each object later generates its own different GUID.
            _searchKey = copy._searchKey;
            _keywords = copy._keywords;
            _displayKeywords = copy._displayKeywords;
            // The array itself is shared, so changing an element through one request shows in the
            // other.
            _filterKeywords = copy._filterKeywords;
            _displayFilterKeywords = copy._displayFilterKeywords;
            _providers = copy._providers;
            _sectors = copy._sectors;
            _newsTypes = copy._newsTypes;
            _searchTypeKeyName = copy._searchTypeKeyName;
            _displayTypeKeyName = copy._displayTypeKeyName;
            _filterOn = copy._filterOn;
            _dateRange = copy._dateRange; // dont deep copy -- shallow

            // Only the active symbol form is copied. A multi-symbol source yields a copy whose
            // _symbols is null and whose list is a new List, so adding symbols to one does not
            // change the other.
            if (copy._symbolList == null)
            {
                _symbols = copy._symbols;
            }
            else
            {
                _symbolList = copy._symbolList.ToList();                
            }

            if (copy._displayInfo != null)
            {
                _displayInfo = new NewsBandDisplayInfo
                {
                    NewsScrollViewerHeight = copy._displayInfo.NewsScrollViewerHeight,
                    IsCollapsed = copy._displayInfo.IsCollapsed
                };
            }
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Property for SearchType
        /// </summary>
        [DataMember]
        public NewsBandType SearchType
        {
            get { return _searchType; }
            set { _searchType = value; }
        }

        /// <summary>
        /// Lazy instantiated GUID to identify source of news
        /// </summary>
        public string SearchKey
        {
            get
            {
                // Empty counts like null, so setting SearchKey to an empty string makes the next
                // read produce a new GUID. SearchKey has no DataMember, so it is not part of the
                // serialized contract.
                if (String.IsNullOrEmpty(_searchKey))
                {
                    _searchKey = Guid.NewGuid().ToString();
                }
                return _searchKey;
            }
            set { _searchKey = value; }
        }

        [DataMember]
        public string Symbols
        {
            get
            {
                if (!IsMultiSymbol)
                {
                    return _symbols;
                }
                // For example, a list of IBM and MSFT reads as "IBM MSFT", and an empty list reads
                // as an empty string.
                return string.Join(" ", _symbolList.ToArray());
            }
            set
            {
                // Any assignment leaves multi-symbol mode, so Symbols = Symbols on a multi request
                // turns the list into one space-separated string.
                if (IsMultiSymbol)
                {
                    _symbolList = null;
                }
                _symbols = value;
            }
        }

        [DataMember]
        public string Keywords
        {
            get { return _keywords; }
            set { _keywords = value; }
        }

        [DataMember]
        public string DisplayKeywords
        {
            get { return _displayKeywords; }
            set { _displayKeywords = value; }
        }

        [DataMember]
        public string[] FilterKeywords
        {
            get { return _filterKeywords; }
            set { _filterKeywords = value; }
        }

        [DataMember]
        public string DisplayFilterKeywords
        {
            get { return _displayFilterKeywords; }
            set { _displayFilterKeywords = value; }
        }

        [DataMember]
        public string Providers
        {
            get { return _providers; }
            set { _providers = value; }
        }

        [DataMember]
        public string Sectors
        {
            get { return _sectors; }
            set { _sectors = value; }
        }

        [DataMember]
        public string NewsTypes
        {
            get { return _newsTypes; }
            set { _newsTypes = value; }
        }

        [DataMember]
        public string SearchTypeKeyName
        {
            get { return _searchTypeKeyName; }
            set { _searchTypeKeyName = value; }
        }

        [DataMember]
        public string DisplayTypeKeyName
        {
            get { return _displayTypeKeyName; }
            set { _displayTypeKeyName = value; }
        }

        [DataMember]
        public DateRange CustomDate
        {
            // Never returns null, even after null was assigned.
            get
            {
                //lazy init
                if (_dateRange == null)
                {
                    _dateRange = new DateRange();
                }
                return _dateRange;
            }
            set { _dateRange = value; }
        }

        [DataMember]
        public bool FilterOn
        {
            get { return _filterOn; }
            set { _filterOn = value; }
        }

        [DataMember]
        public NewsBandDisplayInfo DisplayInfo
        {
            get { return _displayInfo; }
            set { _displayInfo = value; }
        }

        /// <summary>
        /// This method is being [ab]used to determine if this symbol search is retrieving
        /// news for a single symbol or a collection of symbols (multi).
        /// In multi symbol requests, the ProfileRequest.Symbols property
        /// for each individual symbol request is null and instead, its a list of symbols
        /// stored in ProfileRequest.SymbolList
        /// </summary>
        public bool IsMultiSymbol
        {
            get
            {
                return (_symbolList != null);
            }
        }

        public List<string> SymbolList
        {
            get
            {
                return _symbolList;
            }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// The first call creates the list and sets _symbols to empty; later calls append, keeping
        /// order and duplicates.
        /// </summary>
        public void AddSymbolList(IEnumerable<string> symbols)
        {
            //by definition, lazy init as needed
            if (_symbolList == null)
            {
                _symbolList = new List<string>();
                _symbols = String.Empty;
            }
            // A null argument makes AddRange throw after the list has been created, leaving the
            // request in multi-symbol mode with no symbols.
            _symbolList.AddRange(symbols);
        }

        public void Clear()
        {
            // Resets through the setters, so Symbols = String.Empty drops any list before the
            // fields below are cleared. SearchKey is not touched, so a key that was already
            // generated stays.
            SearchType = NewsBandType.BlankBand;
            Symbols = String.Empty;
            Keywords = String.Empty;
            DisplayKeywords = String.Empty;
            FilterKeywords = null;
            DisplayFilterKeywords = String.Empty;
            Providers = String.Empty;
            Sectors = String.Empty;
            NewsTypes = String.Empty;
            SearchTypeKeyName = String.Empty;
            DisplayTypeKeyName = String.Empty;
            _filterOn = false;
            // Goes through the getter, so a null range is created before SetAny is called on it.
            CustomDate.SetAny();
            _symbolList = null;
            _displayInfo = null;
        }

        #endregion //Methods
    }

    /// <summary>
    /// Holds a band's scroll viewer height and collapsed state; the ProfileRequest copy constructor
    /// copies these two values into a new instance.
    /// </summary>
    [DataContract]
    public class NewsBandDisplayInfo
    {
        [DataMember]
        public double NewsScrollViewerHeight { get; set; }
        [DataMember]
        public bool IsCollapsed { get; set; }
    }    
}
