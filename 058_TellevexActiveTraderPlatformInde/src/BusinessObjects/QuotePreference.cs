/*
 * Keeps the quote layout preferences: six lists of quote fields, one per asset class, each field
 * holding a template ID, a visibility flag and a display name, plus a tick-arrow flag and a
 * used-symbols list. All of these are read and written through the inherited indexer under
 * PreferenceType.QuotePreference. Construction first fills a fixed map from template ID to label.
 * InitializeDefaults then builds any list the store did not supply, adds hidden newer fields to
 * lists that lack them, and stamps a label on every field. Only after that does the constructor
 * hook change forwarding and the language-change message, which stamps the labels again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Exported to MEF as IQuotePreference with a shared creation policy, so one container hands
    /// every importer the same instance and the constructor's two subscriptions are made once per
    /// container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IQuotePreference))]
    public class QuotePreference : BasePreferenceData, IQuotePreference
    {
        /// <summary>
        /// True only while InitializeDefaults runs. SetFieldsDisplayName does nothing while it is
        /// set, because some of the six lists may still be null at that point.
        /// </summary>
        private Boolean _isInitializationInProgress;
        /// <summary>
        /// Lookup from template ID to the text written into QuoteField.DisplayName. Every template
        /// ID that can appear in any field list needs an entry here, or the indexer in
        /// SetFieldsDisplayName throws KeyNotFoundException. Dictionary.Add throws on a repeated
        /// key, so each ID may be added only once.
        /// </summary>
        private readonly Dictionary<QuoteDataTemplateType, String> templateIdDisplayNameMap = new Dictionary<QuoteDataTemplateType, String>();

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        public QuotePreference([Import] IPreferenceDataStore preferenceDataStore, [Import] ILog logger)
            : base(preferenceDataStore, logger, true)
        {
            //intialize display name
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Open, "Open");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.DayRange, "Day Range");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Close, "Close");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.FiftTwoWkHi, "52 Wk Hi");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.FiftyTwoWkLo, "52 Wk Lo");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.LastTradeSize, "Last Trade Size");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.TenDayVol, "10-Day Vol");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.NintyDayVol, "90-Day Vol");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.PrimaryExch, "Primary Exch");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.LastTradeExch, "Last Trade Exch");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.BidExch, "Bid Exch");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.AskExch, "Ask Exch");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.BlockTrades, "Block Trades");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.BlockVol, "Block Vol");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Condition, "Condition");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.PERatio, "P/E Ratio");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.EPS, "EPS");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.DivAndYield, "Div/Yield");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.LocalDiv, "Local Div");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.DivDate, "Div Date");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.ExDivDate, "Ex Div Date");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.SplitFactor, "Split Factor");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.UPCRestricted, "UPC Restricted");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.ShortableShare, "Shortable Shares");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.ContractHi, "Contract Hi");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.ContractLo, "Contract Lo");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.OpenInt, "Open Interest");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Delta, "Delta");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Gamma, "Gamma");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Theta, "Theta");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Vega, "Vega");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Rho, "Rho");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.IV, "Implied Volatility");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.PrevNav, "Prev Nav");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Yield30Day, "30-Day Yield");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Dividend, "Dividend");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Load, "Load %");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Prospectus, "Prospectus");
            // FundPrevNav gets the same label as PrevNav. Labels may repeat; only the keys must be
            // unique.
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.FundPrevNav, "Prev Nav");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Yield7Day, "7 Day Yield");
            // The Last template is labelled "Latest Headline", and that is the text shown for the
            // last default field in the equity and international lists.
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Last, "Latest Headline");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.VWap, "VWAP");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Sector, "Sector");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.IndustryGroup, "Industry Group");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.Industry, "Industry");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.SubIndustry, "Sub-Industry");
            // IV30 through HV60, and IntrinsicValue and TimeValue below, are the IDs
            // InitializeDefaults adds hidden to saved lists, so they need entries before those
            // lists are stamped.
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.IV30, "IV30");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.IV60, "IV60");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.IV90, "IV90");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.HV10, "HV10");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.HV20, "HV20");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.HV30, "HV30");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.HV60, "HV60");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.IntrinsicValue, "Intrinsic Value");
            templateIdDisplayNameMap.Add(QuoteDataTemplateType.TimeValue, "Time Value");

            // Runs before both subscriptions below. Because of that, the assignments made while
            // building defaults are not re-raised through OnQuotePreferencePropertyChanged, and no
            // language message can reach SetFieldsDisplayName while lists are half built.
            InitializeDefaults();
            // The base indexer with only a preference type returns the stored group for quote
            // preferences. Its PropertyChanged events are filtered and re-raised from this object.
            this[PreferenceType.QuotePreference].PropertyChanged += OnQuotePreferencePropertyChanged;

            //handle subject for language change event
            MessagingService<ApplicationStateSubject>.Instance.Subscribe((subject) =>
            {
                // Only LanguageChanged is acted on; every other application-state message passes
                // through with no effect.
                if (subject.Equals(ApplicationStateSubject.LanguageChanged))
                {
                    // Runs after construction has finished, so the initialization flag is false
                    // and every field in all six lists gets its DisplayName from the map again.
                    SetFieldsDisplayName();
                }
            });
        }

        #region Observable Collections
        /// <summary>
        /// Quote equity fields
        /// </summary>
        public ObservableCollection<QuoteField> EquityFields
        {
            get
            {
                // The as cast yields null when nothing is stored under this name or the stored
                // value is of another type. InitializeDefaults tests for exactly that null.
                return this[PreferenceType.QuotePreference, "EquityFields"] as ObservableCollection<QuoteField>;
            }
            set
            {
                // Writes through the base indexer. If the stored group then raises PropertyChanged
                // for "EquityFields", OnQuotePreferencePropertyChanged re-raises it from this
                // object.
                this[PreferenceType.QuotePreference, "EquityFields"] = value;
            }
        }

        /// <summary>
        /// Quote international equity fields
        /// </summary>
        public ObservableCollection<QuoteField> IntlEquityFields
        {
            get
            {
                // Same pattern as EquityFields. A null result here makes InitializeDefaults build
                // the 22-field international default.
                return this[PreferenceType.QuotePreference, "IntlEquityFields"] as ObservableCollection<QuoteField>;
            }
            set
            {
                this[PreferenceType.QuotePreference, "IntlEquityFields"] = value;
            }
        }

        /// <summary>
        /// Quote index fields
        /// </summary>
        public ObservableCollection<QuoteField> IndexFields
        {
            get
            {
                // A null result makes InitializeDefaults build the five-field index default.
                return this[PreferenceType.QuotePreference, "IndexFields"] as ObservableCollection<QuoteField>;
            }
            set
            {
                this[PreferenceType.QuotePreference, "IndexFields"] = value;
            }
        }

        /// <summary>
        /// Quote money market fields
        /// </summary>
        public ObservableCollection<QuoteField> MoneyMarketFields
        {
            get
            {
                // A null result makes InitializeDefaults build the three-field money market
                // default.
                return this[PreferenceType.QuotePreference, "MoneyMarketFields"] as ObservableCollection<QuoteField>;
            }
            set
            {
                this[PreferenceType.QuotePreference, "MoneyMarketFields"] = value;
            }
        }

        /// <summary>
        /// Quote mutual fund fields
        /// </summary>
        public ObservableCollection<QuoteField> MutualFundFields
        {
            get
            {
                // A null result makes InitializeDefaults build the six-field mutual fund default.
                return this[PreferenceType.QuotePreference, "MutualFundFields"] as ObservableCollection<QuoteField>;
            }
            set
            {
                this[PreferenceType.QuotePreference, "MutualFundFields"] = value;
            }
        }

        /// <summary>
        /// Quote option fields
        /// </summary>
        public ObservableCollection<QuoteField> OptionFields
        {
            get
            {
                // A null result makes InitializeDefaults build the fourteen-field option default.
                return this[PreferenceType.QuotePreference, "OptionFields"] as ObservableCollection<QuoteField>;
            }
            set
            {
                this[PreferenceType.QuotePreference, "OptionFields"] = value;
            }
        }

        /// <summary>
        /// Quote tick arrow flag
        /// </summary>
        public Boolean IsTickArrowVisible
        {
            get
            {
                // Unboxes directly, so the stored value must be a Boolean. InitializeDefaults
                // stores true when the slot is null, so that reads made after construction find a
                // value.
                return (Boolean)this[PreferenceType.QuotePreference, "IsTickArrowVisible"];
            }
            set
            {
                this[PreferenceType.QuotePreference, "IsTickArrowVisible"] = value;
            }
        }

        /// <summary>
        /// Used symbols list
        /// </summary>
        public ObservableCollection<String> UsedSymbolsList
        {
            get
            {
                // This name is not among those OnQuotePreferencePropertyChanged forwards, so a
                // change stored under it is not re-raised from this object by that handler.
                return this[PreferenceType.QuotePreference, "UsedSymbolsList"] as ObservableCollection<String>;
            }
            set
            {
                this[PreferenceType.QuotePreference, "UsedSymbolsList"] = value;
            }
        }

        #endregion

        /// <summary>
        /// Event on quote preference property changed
        /// </summary>
        private void OnQuotePreferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes on only the six field-list names; IsTickArrowVisible and UsedSymbolsList
            // changes in the group are dropped. String.Equals here is an ordinal, case-sensitive
            // comparison, so the names must match exactly.
            if (e.PropertyName.Equals("EquityFields")
              || e.PropertyName.Equals("IntlEquityFields")
              || e.PropertyName.Equals("IndexFields")
              || e.PropertyName.Equals("MoneyMarketFields")
              || e.PropertyName.Equals("MutualFundFields")
              || e.PropertyName.Equals("OptionFields"))
            {
                // Re-raised under the same name, so bindings to this object's list properties see
                // the change.
                RaisePropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Provide initialization for defaults
        /// </summary>
        private void InitializeDefaults()
        {
            // Set first so that no stamping can happen inside this method until the lists below
            // are complete.
            _isInitializationInProgress = true;

            if (UsedSymbolsList == null)
            {
                // A new symbols list always starts empty; nothing here adds symbols.
                UsedSymbolsList = new ObservableCollection<String>();
            }

            // This is assigned only when nothing was saved, so a value saved earlier is kept.
            if (this[PreferenceType.QuotePreference, "IsTickArrowVisible"] == null)
            {
                // Goes through the property setter, which stores a boxed true under the same name
                // the null test reads.
                IsTickArrowVisible = true;
            }

            // Null means no equity list was stored, or the stored value was not an
            // ObservableCollection<QuoteField>. A stored list is kept as it is, even an empty one,
            // and only receives the additions below.
            if (EquityFields == null)
            {
                // Each Add below goes back through the getter, so it adds to whatever object the
                // store now returns under "EquityFields".
                EquityFields = new ObservableCollection<QuoteField>();
                // Default equity layout is 24 fields, all visible, in display order from Open to
                // Last.
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Open, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DayRange, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Close, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.FiftTwoWkHi, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.FiftyTwoWkLo, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.LastTradeSize, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.TenDayVol, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.NintyDayVol, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.PrimaryExch, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.LastTradeExch, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.BidExch, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.AskExch, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.BlockTrades, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.BlockVol, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Condition, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.PERatio, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.EPS, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DivAndYield, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DivDate, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.ExDivDate, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.SplitFactor, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.UPCRestricted, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.ShortableShare, IsVisible = true });
                EquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Last, IsVisible = true });
            }

            //Fields added in latest version of ATP, but still we need to overwrite
            //any preferences saved with the shared API call - which do not contain all field information
            //can add in order to specify it will render before/after what field
            QuoteFieldOrder.AddIfMissing(
                EquityFields,
                new QuoteField() { DataTemplateID = QuoteDataTemplateType.VWap, IsVisible = false },
                new QuoteFieldOrder(QuoteDataTemplateType.TenDayVol, QuoteFieldOrder.FieldOrder.BeforeRelativeField));

            // The seven volatility fields are added hidden and anchored before PrimaryExch. These
            // calls run whether the list was just built or loaded, so a new default list and an
            // older saved list both end up with the fields. In the defaults, PrimaryExch comes
            // right after NintyDayVol.
            QuoteFieldOrder.AddManyIfMissing(EquityFields,
                        new List<QuoteField>()
                        {
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IV30,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IV60,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IV90,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV10,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV20,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV30,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV60,         IsVisible = false}
                        },
                        new QuoteFieldOrder(QuoteDataTemplateType.PrimaryExch, QuoteFieldOrder.FieldOrder.BeforeRelativeField));

            //ensure that field exists
            //this function only sets values if the specified TemplateID doesn't exist
            QuoteFieldOrder.AddManyIfMissing(EquityFields,
                        new List<QuoteField>()
                        {
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.Sector,   IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IndustryGroup,    IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.Industry,    IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.SubIndustry, IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.LocalDiv,  IsVisible = false}
                        },
                        new QuoteFieldOrder(QuoteDataTemplateType.ShortableShare, QuoteFieldOrder.FieldOrder.AfterRelativeField));

            // International lists get VWap and the volatility block like equities, but not the
            // Sector, IndustryGroup, Industry, SubIndustry and LocalDiv block added to equity
            // lists just above.
            if (IntlEquityFields == null)
            {
                IntlEquityFields = new ObservableCollection<QuoteField>();
                // The 22 defaults are the equity defaults minus UPCRestricted and ShortableShare.
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Open, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DayRange, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Close, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.FiftTwoWkHi, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.FiftyTwoWkLo, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.LastTradeSize, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.TenDayVol, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.NintyDayVol, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.PrimaryExch, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.LastTradeExch, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.BidExch, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.AskExch, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.BlockTrades, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.BlockVol, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Condition, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.PERatio, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.EPS, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DivAndYield, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DivDate, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.ExDivDate, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.SplitFactor, IsVisible = true });
                IntlEquityFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Last, IsVisible = true });
            }

            //Fields added in latest version of ATP, but still we need to overwrite
            //any preferences saved with the shared API call - which do not contain all field information
            //can add in order to specify it will render before/after what field
            QuoteFieldOrder.AddIfMissing(
                IntlEquityFields,
                new QuoteField() { DataTemplateID = QuoteDataTemplateType.VWap, IsVisible = false },
                new QuoteFieldOrder(QuoteDataTemplateType.TenDayVol, QuoteFieldOrder.FieldOrder.BeforeRelativeField));

            // Same volatility block and PrimaryExch anchor as the equity list, so both layouts
            // place these fields alike.
            QuoteFieldOrder.AddManyIfMissing(IntlEquityFields,
                        new List<QuoteField>()
                        {
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IV30,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IV60,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IV90,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV10,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV20,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV30,         IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.HV60,         IsVisible = false}
                        },
                        new QuoteFieldOrder(QuoteDataTemplateType.PrimaryExch, QuoteFieldOrder.FieldOrder.BeforeRelativeField));

            // Index lists get no later additions, so a saved index list is left exactly as loaded.
            if (IndexFields == null)
            {
                // Five visible price fields: Open, DayRange, Close and the two 52-week values.
                IndexFields = new ObservableCollection<QuoteField>();
                IndexFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Open, IsVisible = true });
                IndexFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DayRange, IsVisible = true });
                IndexFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Close, IsVisible = true });
                IndexFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.FiftTwoWkHi, IsVisible = true });
                IndexFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.FiftyTwoWkLo, IsVisible = true });
            }

            // Option lists are checked before mutual fund and money market ones, but the order of
            // these null checks is independent; each touches only its own slot.
            if (OptionFields == null)
            {
                OptionFields = new ObservableCollection<QuoteField>();
                // Fourteen visible defaults that end with IV. Hidden VWap is then anchored before
                // LastTradeExch, the seventh default.
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Open, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DayRange, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Close, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.ContractHi, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.ContractLo, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.LastTradeSize, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.LastTradeExch, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.OpenInt, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Delta, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Gamma, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Theta, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Vega, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Rho, IsVisible = true });
                OptionFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.IV, IsVisible = true });
            }

            //Fields added in latest version of ATP, but still we need to overwrite
            //any preferences saved with the shared API call - which do not contain all field information
            //can add in order to specify it will render before/after what field
            QuoteFieldOrder.AddIfMissing(
                OptionFields,
                new QuoteField() { DataTemplateID = QuoteDataTemplateType.VWap, IsVisible = false },
                new QuoteFieldOrder(QuoteDataTemplateType.LastTradeExch, QuoteFieldOrder.FieldOrder.BeforeRelativeField));

            // IntrinsicValue and TimeValue are added hidden and anchored after IV, the last
            // default option field, so for a new list they come at the end.
            QuoteFieldOrder.AddManyIfMissing(OptionFields,
                        new List<QuoteField>()
                        {
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.IntrinsicValue,   IsVisible = false},
                            new QuoteField() { DataTemplateID = QuoteDataTemplateType.TimeValue,        IsVisible = false}
                        },
                        new QuoteFieldOrder(QuoteDataTemplateType.IV, QuoteFieldOrder.FieldOrder.AfterRelativeField));

            // Mutual fund and money market lists get no later additions; only these null checks
            // decide what they contain.
            if (MutualFundFields == null)
            {
                MutualFundFields = new ObservableCollection<QuoteField>();
                // Six visible defaults; DivDate, ExDivDate and Prospectus are shared with other
                // lists, while the rest are fund-only IDs.
                MutualFundFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.PrevNav, IsVisible = true });
                MutualFundFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Yield30Day, IsVisible = true });
                MutualFundFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Dividend, IsVisible = true });
                MutualFundFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.DivDate, IsVisible = true });
                MutualFundFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.ExDivDate, IsVisible = true });
                MutualFundFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Prospectus, IsVisible = true });
            }

            if (MoneyMarketFields == null)
            {
                MoneyMarketFields = new ObservableCollection<QuoteField>();
                // Uses FundPrevNav rather than PrevNav. Both map to the label "Prev Nav", so the
                // two lists show the same text for different IDs.
                MoneyMarketFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.FundPrevNav, IsVisible = true });
                MoneyMarketFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Yield7Day, IsVisible = true });
                MoneyMarketFields.Add(new QuoteField { DataTemplateID = QuoteDataTemplateType.Prospectus, IsVisible = true });
            }

            // Cleared before stamping, because SetFieldsDisplayName does nothing while the flag is
            // set. With these two lines swapped, no field would have a label after construction.
            _isInitializationInProgress = false;
            // Overwrites any DisplayName already on loaded fields, so labels always come from the
            // map rather than from the store.
            SetFieldsDisplayName();
        }

        /// <summary>
        /// Set the display names for the fields
        /// </summary>
        private void SetFieldsDisplayName()
        {
            // While the flag is set the method simply returns, and callers cannot tell whether
            // labels were applied.
            if (!_isInitializationInProgress)
            {
                // Every list must be non-null here; InitializeDefaults creates any that were
                // missing before it clears the flag.
                foreach (QuoteField quoteFieldEq in EquityFields)
                {
                    // Example: a field with DataTemplateID DivAndYield gets "Div/Yield", and one
                    // with Last gets "Latest Headline". An ID missing from the map throws
                    // KeyNotFoundException and leaves this list and all later ones partly or
                    // wholly unstamped.
                    quoteFieldEq.DisplayName = templateIdDisplayNameMap[quoteFieldEq.DataTemplateID];
                }

                foreach (QuoteField quoteFieldIntlEq in IntlEquityFields)
                {
                    quoteFieldIntlEq.DisplayName = templateIdDisplayNameMap[quoteFieldIntlEq.DataTemplateID];
                }

                // Lists are stamped in the order equity, international, option, index, mutual
                // fund, money market. That order matters only when a lookup throws part way
                // through.
                foreach (QuoteField quoteFieldOpt in OptionFields)
                {
                    quoteFieldOpt.DisplayName = templateIdDisplayNameMap[quoteFieldOpt.DataTemplateID];
                }

                foreach (QuoteField quoteFieldIndx in IndexFields)
                {
                    quoteFieldIndx.DisplayName = templateIdDisplayNameMap[quoteFieldIndx.DataTemplateID];
                }

                foreach (QuoteField quoteFieldMf in MutualFundFields)
                {
                    quoteFieldMf.DisplayName = templateIdDisplayNameMap[quoteFieldMf.DataTemplateID];
                }

                foreach (QuoteField quoteFieldMm in MoneyMarketFields)
                {
                    quoteFieldMm.DisplayName = templateIdDisplayNameMap[quoteFieldMm.DataTemplateID];
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation. The unqualified call resolves to the class's own or
        /// inherited UpdatePreference and not back to this method, because an explicit
        /// implementation cannot be called by its simple name.
        /// </summary>
        void IQuotePreference.UpdatePreference(PreferenceType type)
        {
            // The preference type is passed through unchanged.
            UpdatePreference(type);
        }
    }
}
