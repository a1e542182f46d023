/*
 * Models one conditional-trade trigger that a data-bound view edits: a symbol, a security type
 * (stock or index), a trigger kind, a comparison direction, a time-in-force, an amount and a limit
 * price. A static constructor fills fixed lookup lists, and each instance wraps the trigger and
 * direction lists in CollectionViewSource objects. The filters on those views read the instance's
 * current Symbol, Type and TriggerType. Changing those properties refreshes the matching view, so
 * the choices offered to the user follow the earlier selections. The flow runs from type and
 * symbol to trigger, then from trigger to direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.Kali.Common.PAL;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Property setters raise change notifications through RaisePropertyChanged from
    /// ObservableObject, so bound controls and the derived Is… flags stay current.
    /// </summary>
    public class TradeCondition : ObservableObject
    {
        #region Enums

        public enum SecurityTypes
        {
            Stock,
            Index
        }

        /// <summary>
        /// The static constructor pairs each of the eight values with a one-letter code and display
        /// text in AllTriggerTypes; the letters are unique only within that list.
        /// </summary>
        public enum TriggerTypes
        {
            AskPrice,
            BidPrice,
            LastTrade,
            FiftyTwoWeekHigh,
            FiftyTwoWeekLow,
            Volume,
            PercentageChangeUp,
            PercentageChangeDown
        }

        public enum DirectionType
        {
            GreaterThan,
            LessThan,
            GreaterThanOrEqual,
            LessThanOrEqual
        }

        public enum ContingentTIFs
        {
            Day,
            GoodTilCancelled
        }

        #endregion  // Enums

        #region Public properties

        // collections

        public static List<DirectionTypeItem> AllDirections { get; private set; }

        /// <summary>
        /// Holds two entries, Day and Good 'til Canceled, each with a code, a description and an
        /// abbreviation; SetDefaultTIF picks the Day entry from here.
        /// </summary>
        public static List<ContingentTIFItem> TIFList { get; private set; }

        public static List<TriggerTypeItem> AllTriggerTypes { get; private set; }

        /// <summary>
        /// Keyed by index symbol, including its leading dot, with the display text as the value;
        /// IsInAllIndices looks up keys only.
        /// </summary>
        public static Dictionary<string, string> AllIndices { get; private set; }
        /// <summary>
        /// The nine indices here and the twenty-two in IndicesWithoutVolume together cover every
        /// key of AllIndices once, and TriggerListFilter uses this split to decide whether Volume
        /// is offered.
        /// </summary>
        public static List<string> IndicesShowVolume { get; private set; }
        public static List<string> IndicesWithoutVolume { get; private set; }
      
        /// <summary>
        /// Holds exactly two entries, Stock first and then Index; SelectDefaultSecurityType and
        /// CheckIndex look up entries here by Key.
        /// </summary>
        public static List<SecurityTypeItem> TypeList { get; private set; }

        public string Symbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                // The equality check is an ordinal string comparison, so a change in letter case
                // alone still counts as a new symbol and refreshes the trigger list.
                if (_symbol != value)
                {
                    _symbol = value;
                    RaisePropertyChanged("Symbol");
                    // The first Type assignment in the constructor runs before
                    // InitializeConditionalTradeLists has created TriggerList, which is why this
                    // null check is needed.
                    if (TriggerList != null)
                    {
                        TriggerList.View.Refresh();
                    }
                }
            }
        }

        public DirectionTypeItem Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    RaisePropertyChanged("Direction");
                }
            }
        }

        public ContingentTIFItem TIF
        {
            get
            {
                return this._tif;
            }
            set
            {
                if (this._tif != value)
                {
                    this._tif = value;
                    
                    RaisePropertyChanged("TIF");
                }
            }
        }

        public SecurityTypeItem Type
        {
            get 
            {
                return this._type; 
            }
            set 
            {
                // Only the field assignment is guarded; the notifications and the refresh below
                // run on every assignment, even when the same item is assigned again.
                if ( _type != value )
                {
                    _type = value;
                }

                RaisePropertyChanged("Type");
                // IsSymbolVisible is computed from Type, so its binding is re-evaluated only
                // because of this explicit notification.
                RaisePropertyChanged("IsSymbolVisible");
                if (TriggerList != null)
                {
                    TriggerList.View.Refresh();
                }
            }
        }


        public TriggerTypeItem TriggerType
        {
            get
            {
                return _trigger;
            }
            set
            {
                if (_trigger != value)
                {
                    _trigger = value;

                    RaisePropertyChanged("TriggerType");
                    RaisePropertyChanged("IsYearHigh");
                    RaisePropertyChanged("IsYearLow");
                    RaisePropertyChanged("IsAmountVisible");

                    // A direction valid for the old trigger may be filtered out for the new one,
                    // so the selection is cleared before the list is refiltered. For example,
                    // Greater than chosen under Volume has no place under 52 Week Low.
                    Direction = null;
                    // No null check is made here, unlike the TriggerList refresh in the Symbol and
                    // Type setters. This works because the constructor never assigns TriggerType,
                    // so DirectionList already exists whenever this line runs.
                    DirectionList.View.Refresh();
                }
            }
        }
        
        
        public bool IsYearLow
        {
            get 
            {
                if (this.TriggerType != null)
                {
                    if (TriggerType.Key == TriggerTypes.FiftyTwoWeekLow)
                        return true;
                }

                return false;
            }
        }

        public bool IsYearHigh
        {
            get
            {
                if (this.TriggerType != null)
                {
                    if (TriggerType.Key == TriggerTypes.FiftyTwoWeekHigh)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns false when no trigger is selected. Otherwise it is true for every trigger except
        /// the two 52-week ones, which therefore need no amount.
        /// </summary>
        public bool IsAmountVisible
        {
            get 
            {
                if (this.TriggerType != null)
                {
                    if ( (TriggerType.Key != TriggerTypes.FiftyTwoWeekLow) && (TriggerType.Key != TriggerTypes.FiftyTwoWeekHigh) )
                        return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Returns true only when the Stock entry is selected. A null Type or the Index type both
        /// give false.
        /// </summary>
        public bool IsSymbolVisible
        {
            get
            {
                if (this.Type != null)
                {
                    if (Type.Key == SecurityTypes.Stock)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Amount and LimitPrice are plain auto-properties and raise no change notification, so
        /// values set in code, such as the reset in Clear, reach a bound view only when it reads
        /// them again.
        /// </summary>
        public double Amount
        {
            get;
            set;
        }

        public double LimitPrice
        {
            get;
            set;
        }
        
        // collectionviews

        public CollectionViewSource TriggerList { get; set; }
        /// <summary>
        /// Filtered by DirectionListFilter on the current TriggerType and refreshed by the
        /// TriggerType setter.
        /// </summary>
        public CollectionViewSource DirectionList { get; set; }
        #endregion  // Public properties

        #region Constructors

        /// <summary>
        /// Runs once per process before the first instance is created, so TypeList is already
        /// filled when the instance constructor calls SelectDefaultSecurityType.
        /// </summary>
        static TradeCondition()
        {
             AllDirections = new List<DirectionTypeItem>
                    {
                        new DirectionTypeItem(DirectionType.GreaterThan, "G", "Greater than"),
                        new DirectionTypeItem(DirectionType.GreaterThanOrEqual, "U", "Greater than or equal to"),
                        new DirectionTypeItem(DirectionType.LessThan, "L", "Less than"),
                        new DirectionTypeItem(DirectionType.LessThanOrEqual, "D", "Less than or equal to"),
                    };

            TIFList =new List<ContingentTIFItem>
                     { new ContingentTIFItem(ContingentTIFs.Day, "D", "Day", "Day"),
                       new ContingentTIFItem(ContingentTIFs.GoodTilCancelled, "G", "Good ‘til Canceled", "GTC")
                     };


            AllTriggerTypes = new List<TriggerTypeItem>
            {
                new TriggerTypeItem(TriggerTypes.LastTrade, "T", "Last"),
                new TriggerTypeItem(TriggerTypes.BidPrice, "B", "Bid"),
                new TriggerTypeItem(TriggerTypes.AskPrice, "A", "Ask"),
                new TriggerTypeItem(TriggerTypes.Volume, "V", "Day Volume"),
                new TriggerTypeItem(TriggerTypes.PercentageChangeUp, "U", "Day Change % Up"),
                new TriggerTypeItem(TriggerTypes.PercentageChangeDown, "D", "Day Change % Down"),
                new TriggerTypeItem(TriggerTypes.FiftyTwoWeekHigh, "H", "52 Week High"),
                new TriggerTypeItem(TriggerTypes.FiftyTwoWeekLow, "L", "52 Week Low"),
            };


            AllIndices = new Dictionary<string, string>()
                        {
                            {".DJI","Dow Jones 30 Industrial  .DJI"},
                            {".DJT","DJ Trans Average  .DJT"},
                            {".DJU","DJ Util Average  .DJU"},
                            {".DWC","Wilshire 5000  .DWC"},
                            {".FVX","5 Y Tsy Yld  .FVX"},
                            {".GOX", "CBOE GOLD INDEX .GOX"},
                            {".IIX","AMEX Interactive Week  .IIX"},
                            {".IRX","CBOE ShTm Int Rt Cmp  .IRX"},
                            {".IXBK", "NASDAQ/NMS Bank  .IXBK"},
                            {".IXIC","NASDAQ Composite  .IXIC"},
                            {".IXK","NASDAQ Computer  .IXK"},
                            {".MID","Mid-Cap  .MID"},
                            {".NBI","NASDAQ Biotech  .NBI"},
                            {".NDX","CBOE NASDAQ 100  .NDX"},
                            {".NYA","NYSE Composite  .NYA"},
                            {".OEX","S&P 100  .OEX"},
                            {".PSE","PSE Tech  .PSE"},
                            {".RUA","Russell 3000  .RUA"},
                            {".RUI","Russell 1000  .RUI"},
                            {".RUT","Russell 2000  .RUT"},
                            {".SML","S&P 600 Small Cap  .SML"},
                            {".SOXX","Semiconductor  .SOXX"},
                            {".SPX","S&P 500  .SPX"},
                            {".STI.N","NYSE Sht Tm Trading  .STI.N"},
                            {".TNX","10 Y Tsy Yld   .TNX"},
                            {".TXX","CBOE Tech  .TXX"},
                            {".TYX","30 Y Tsy Yld  .TYX"},
                            {".VIX","CBOE Mkt Volatility  .VIX"},
                            {".XAU","PHLX Gold Silver  .XAU"},
                            {".XAX","AMEX Composite  .XAX"},
                            {".XMI","AMEX Major Market  .XMI"}
                        };



            IndicesShowVolume = new List<string>
            {
                ".DJI",".DJT",".DJU",".DWC",".IXIC",".NDX",".OEX",".PSE",".SPX"
            };

            IndicesWithoutVolume = new List<string>
            {
                ".FVX",".GOX",".IIX",".IRX",".IXBK",".IXK",".MID",".NBI",".NYA",
                ".RUA",".RUI",".RUT",".SML",".SOXX",".STI.N",".TNX",".TXX",
                ".TYX",".VIX",".XAU",".XAX",".XMI"
            };



            TypeList = new List<SecurityTypeItem>
            {
                new SecurityTypeItem(SecurityTypes.Stock, "S", "Stock/ETF"),
                new SecurityTypeItem(SecurityTypes.Index, "I", "Index"),
            };


           
        }

        public TradeCondition()
            : base()
        {
            // The security type is chosen first, while TriggerList is still null, and the views
            // are built afterwards, so their first filter pass already sees Type set to Stock.
            SelectDefaultSecurityType();          
            InitializeConditionalTradeLists();
        }

        #endregion  // Constructors
        
        #region Private methods

        private void InitializeConditionalTradeLists()
        {

            // prepare trigger list

            TriggerList = new CollectionViewSource();
            TriggerList.Source = AllTriggerTypes;
            TriggerList.Filter += TriggerListFilter;
            // Moving the current item to null leaves no item preselected, so no trigger or
            // direction is chosen by default.
            TriggerList.View.MoveCurrentTo(null);

            DirectionList = new CollectionViewSource();
            DirectionList.Source = AllDirections;
            DirectionList.Filter += DirectionListFilter;
            DirectionList.View.MoveCurrentTo(null);



            // Both views are replaced through property setters that do not notify, so bindings are
            // told explicitly that new view sources exist.
            RaisePropertyChanged("TriggerList");
            RaisePropertyChanged("DirectionList");

        }

        /// <summary>
        /// When the symbol is null this filter never sets e.Accepted, so CollectionViewSource's
        /// default of accepting applies and every trigger is shown. With a symbol, the Stock type
        /// gets every trigger, while an index gets neither Ask nor Bid, and its other triggers
        /// only when the symbol is one of the listed indices (Volume only for those with volume).
        /// </summary>
        private void TriggerListFilter(object sender, FilterEventArgs e)
        {
            TriggerTypeItem currType = e.Item as TriggerTypeItem;
            if (currType != null)
            {
                // IndicesShowVolume is filled by the static constructor and so is non-null here.
                // The gate that matters is Symbol, because until a symbol is entered e.Accepted
                // keeps its default and every trigger stays listed.
                if (IndicesShowVolume != null && Symbol != null)
                {
                    switch (currType.Key)
                    {
                        case TriggerTypes.AskPrice:

                            // With Type set to Index, Ask is rejected for any symbol, so an index
                            // never offers Ask or Bid.
                            e.Accepted = (Type.Key == SecurityTypes.Stock);
                            break;

                        case TriggerTypes.BidPrice:
                            e.Accepted = (Type.Key == SecurityTypes.Stock);
                            break;

                        case TriggerTypes.LastTrade:
                        case TriggerTypes.FiftyTwoWeekHigh:
                        case TriggerTypes.FiftyTwoWeekLow:
                        case TriggerTypes.PercentageChangeUp:
                        case TriggerTypes.PercentageChangeDown:
                            // Example: with Type Index and Symbol ".SPX", the symbol is in
                            // IndicesShowVolume, so Last is accepted. With Type Index and a symbol
                            // in neither index list, Last is rejected.
                            e.Accepted = (Type.Key == SecurityTypes.Stock) || IndicesShowVolume.Contains(Symbol) || IndicesWithoutVolume.Contains(Symbol);
                            break;

                        case TriggerTypes.Volume:
                            // Example: with Type Index, ".SPX" (volume list) keeps Volume, while
                            // ".VIX" (no-volume list) loses it even though it keeps Last and the
                            // change triggers.
                            e.Accepted = (Type.Key == SecurityTypes.Stock) || IndicesShowVolume.Contains(Symbol);
                            break;

                        default:
                            e.Accepted = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Decides which comparison directions fit the current trigger. With no trigger selected,
        /// e.Accepted is left alone and all four directions show.
        /// </summary>
        private void DirectionListFilter(object sender, FilterEventArgs e)
        {
            DirectionTypeItem currType = e.Item as DirectionTypeItem;
            if (currType != null)
            {
                if (TriggerType != null)
                {
                    switch (currType.Key)
                    {
                        case DirectionType.GreaterThan:
                        case DirectionType.GreaterThanOrEqual:
                            // Greater than and Greater than or equal are offered for every trigger
                            // except 52 Week Low. For example, Volume or either percentage-change
                            // trigger shows only these two.
                            e.Accepted = (TriggerType.Key == TriggerTypes.AskPrice) ||
                                            (TriggerType.Key == TriggerTypes.BidPrice) ||
                                            (TriggerType.Key == TriggerTypes.LastTrade) ||
                                            (TriggerType.Key == TriggerTypes.Volume) ||
                                            (TriggerType.Key == TriggerTypes.PercentageChangeUp) ||
                                            (TriggerType.Key == TriggerTypes.PercentageChangeDown) ||
                                            (TriggerType.Key == TriggerTypes.FiftyTwoWeekHigh);
                            break;

                        case DirectionType.LessThan:
                        case DirectionType.LessThanOrEqual:
                            // Less than and Less than or equal are offered only for Ask, Bid, Last
                            // and 52 Week Low. The 52-week triggers therefore each get a single
                            // side, high comparing upward and low comparing downward.
                            e.Accepted = (TriggerType.Key == TriggerTypes.AskPrice) ||
                                            (TriggerType.Key == TriggerTypes.BidPrice) ||
                                            (TriggerType.Key == TriggerTypes.LastTrade) ||
                                            (TriggerType.Key == TriggerTypes.FiftyTwoWeekLow);
                            break;

                        default:
                            e.Accepted = false;
                            break;
                    }
                }

            }
        }

        private void SelectDefaultSecurityType()
        {
            if (TypeList != null)
            {
                // find the item that matches security type
                this.Type = TypeList.FirstOrDefault(securityType => securityType.Key.Equals(SecurityTypes.Stock));
            }

            RaisePropertyChanged("SecurityType");
        }

        /// <summary>
        /// Returns false for null or empty input without touching the dictionary. Otherwise the
        /// match is exact and case-sensitive on the key, so ".spx" does not match ".SPX".
        /// </summary>
        public bool IsInAllIndices(string index)
        {
            bool isMatching = false;

            if (!string.IsNullOrEmpty(index))
            {
                isMatching = AllIndices.ContainsKey(index);
            }

            return isMatching;
        }

        /// <summary>
        /// Inside this method, Symbol refers to the parameter, which shadows the property of the
        /// same name.
        /// </summary>
        public void CheckIndex(string Symbol)
        {
            // Both tests must pass. Example: ".DJI" matches the pattern and is a key in
            // AllIndices, so Type switches to Index. "IBM" fails the pattern, and ".ABC" fails the
            // lookup.
            if (TradeCondition.IsIndex(Symbol) && IsInAllIndices(Symbol) == true)
            {
                Type = TypeList.FirstOrDefault(securityType => securityType.Key.Equals(SecurityTypes.Index));

            }
            else
            {
                Symbol = string.Empty;
            }

            RaisePropertyChanged("SecurityType");
            RaisePropertyChanged("Symbol");
        }

        /// <summary>
        /// Static and independent of any instance state. Null or empty input returns false before
        /// the regex runs.
        /// </summary>
        public static bool IsIndex(string symbol)
        {
            bool isIndex = false;

            if (!string.IsNullOrEmpty(symbol) )
            {
               
                // The pattern accepts a single leading dot followed by one or more ASCII letters
                // and nothing else. ".SPX" matches, while "SPX", "." and ".SPX1" do not.
                Match matches = Regex.Match(symbol, "^[.][a-zA-Z]+$");

                isIndex = matches.Success;

            }

            return isIndex;
        }

        /// <summary>
        /// Resets the user's choices through the property setters, so each cleared property raises
        /// its notifications. Symbol, Type and LimitPrice are not changed here.
        /// </summary>
        public void Clear(bool clearSymbol = true)
        {
            Direction = null;
            TIF = null;
            // Nulling the trigger also nulls Direction through the TriggerType setter and
            // refreshes DirectionList, if a trigger was selected.
            TriggerType = null;

            Amount = 0;
            
        }


        #endregion  // Private methods

        #region Helper classes

        /// <summary>
        /// The four item classes share one shape: an enum Key used by the filters and lookups, a
        /// short Code and a display Description. Only ContingentTIFItem adds an Abbreviation.
        /// </summary>
        public class TriggerTypeItem
        {
            public TriggerTypes Key { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }

            public TriggerTypeItem(TriggerTypes key, string code, string desc)
            {
                this.Key = key;
                this.Code = code;
                this.Description = desc;
            }
        }

        public class DirectionTypeItem
        {
            public DirectionType Key { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }

            public DirectionTypeItem(DirectionType key, string code, string desc)
            {
                this.Key = key;
                this.Code = code;
                this.Description = desc;
            }
        }

        public class ContingentTIFItem
        {
            public ContingentTIFs Key { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }
            public string Abbreviation { get; set; }

            public ContingentTIFItem(ContingentTIFs key, string code, string desc,string abbrev)
            {
                this.Key = key;
                this.Code = code;
                this.Description = desc;
                this.Abbreviation = abbrev;
            }
        }


        public void SetDefaultTIF()
        {

            // Picks the Day entry from the static list, which raises TIF notifications if TIF was
            // not already that entry.
            this.TIF = TIFList.FirstOrDefault(TIFType => TIFType.Key.Equals(ContingentTIFs.Day));
        }


        public class SecurityTypeItem
        {
            public SecurityTypes Key { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }

            public SecurityTypeItem(SecurityTypes key, string code, string desc)
            {
                this.Key = key;
                this.Code = code;
                this.Description = desc;
            }
        }
        #endregion  // Helper classes


        #region Private fields

        /// <summary>
        /// Backing fields for the notifying properties. They hold references to shared entries of
        /// the static lists, which the setters compare by reference.
        /// </summary>
        private SecurityTypeItem _type;

        private TriggerTypeItem _trigger;
        
        private string _symbol;

        private DirectionTypeItem _direction;

        private ContingentTIFItem _tif;

        #endregion

    }  // class TradeCondition


}
