/*
 * Moves a user's preferences from the old per-category format into the new preference objects that
 * ClassFactory provides. The old format is read from the ROW elements of a
 * GET_PERSON_PREFERENCESResponse XML document. MigratePreferences loads every old row into one
 * PreferencesCache. It then passes each category (SYSTEM, QUICKTRADE, WATCHLIST, ORDERS, CHART,
 * NEWS, OPTIONCHAIN) to its own Migrate method, and most of these copy values onto the new object
 * by hand or through AutoMapper. The AutoMapper steps all use the static Mapper, so each one
 * resets and reconfigures that single shared configuration before it maps, and these calls must
 * run one after another, never concurrently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Solvenor.Commons.Enums;
using Solvenor.Infrastructure.BusinessObject;
using Solvenor.Infrastructure.Logger;
using Solvenor.Infrastructure.Preferences;
using AutoMapper;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Preferences.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    // move from a large number of preference files down to 1
    public static class PreferenceMigration
    {
        #region preferences migration

        /// <summary>
        /// Keyed by short names such as Chart, with values such as ChartView; the dictionary uses
        /// the default comparer, so lookups are case-sensitive.
        /// </summary>
        private static Dictionary<string,string> _viewNameMapper = new Dictionary<string,string>()
            {
                {
                "MessageCenter", "AlertsCenterView"},
                {
                "Orders", "OrderStatusView"},
                {
                "SetAlert", "SetAlertView"},
                {
                "OptionChain", "OptionChainView"},
                {
                "Chart", "ChartView"},
                {
                "WatchList", "AccountBrowserView"},
                {
                "MLOTrade", "MLOTradeManagerView"},
                {
                "News", "NewsView"},
                {
                "Quotes", "QuoteView"},
                {
                "Trade", "TradeView"}
            };
        

        /// <summary>
        /// Entry point. A true isLayoutMigration limits the work to the system step. The Trade,
        /// WatchList, Orders and News steps catch and log their own errors, so one failing category
        /// does not stop the others. The System and Chart steps do not catch, and an exception
        /// there leaves every later step unrun.
        /// </summary>
        public static void MigratePreferences(XDocument xmlData, bool isLayoutMigration = false)
        {
                       //load all preferences
            PreferencesCache cache = LoadOldPreferences(xmlData);


            // Resolved once and passed to each step that logs its own failures.
            ILog logger = ClassFactory.CreateInstance<ILog>();


            //map preferences
            MigrateSystemPreferences((ISystemPreferences)cache.GetPreferences("SYSTEM", false), ClassFactory.CreateInstance<IGlobalPreferences>(), isLayoutMigration);
            // The system step has already run with the same flag, so zoom and theme were skipped
            // there while ticker, timeout, layout saving and sidebar were copied.
            if (isLayoutMigration)
            {
                // if only layout migration, remain preferences wont be migrated.
                return;
            }
            // The trade step needs two targets: the global object for the default account and the
            // trade object for ticket settings.
            MigrateTradePreferences((IQuickTradePreferences)cache.GetPreferences("QUICKTRADE", false), ClassFactory.CreateInstance<IGlobalPreferences>(), ClassFactory.CreateInstance<ITradePreferences>(), logger);
            // The old interface is written with its full namespace because the new one has the
            // same short name.
            MigrateWatchListPreferences((Solvenor.Infrastructure.Preferences.IWatchListPreferences)cache.GetPreferences("WATCHLIST", false), ClassFactory.CreateInstance<IWatchListPreferences>(), logger);
            // Here the new interface is the one qualified, because the old one is in scope under
            // the short name.
            MigrateOrderPreferences((IOrdersPreferences)cache.GetPreferences("ORDERS", false), ClassFactory.CreateInstance<Microsoft.Preferences.IOrdersPreferences>(), logger);

            // The chart step takes no logger and has no try/catch.
            MigrateChartPreferences((Solvenor.Infrastructure.Preferences.IChartPreferences)cache.GetPreferences("CHART", false), ClassFactory.CreateInstance<IChartPreferences>());
            MigrateNewsPreferences((Solvenor.Infrastructure.Preferences.INewsPreferences)cache.GetPreferences("NEWS", false), ClassFactory.CreateInstance<INewsPreferences>(), logger);
            // The option chain lookup still runs, but the method it feeds does nothing with either
            // object.
            MigrateOptionChainPreferences((Solvenor.Infrastructure.Preferences.IOptionChainPreferences)cache.GetPreferences("OPTIONCHAIN", false), ClassFactory.CreateInstance<IOptionChainPreferences>(), logger);
        }

        /// <summary>
        /// Turns every ROW under the first GET_PERSON_PREFERENCESResponse element into a Preference
        /// holding a name, version and value, and lets PreferencesCache parse them by category. The
        /// document must contain that response element. A ROW that lacks one of the three child
        /// elements gives null for that property, because the explicit string cast of a missing
        /// XElement yields null.
        /// </summary>
        private static PreferencesCache LoadOldPreferences(XDocument xmlData)
        {
            //Load prefs
            XNamespace ns = "http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08";
            XElement getPrefsElement = xmlData.Descendants(ns + "GET_PERSON_PREFERENCESResponse").FirstOrDefault();

            // Select is lazy: the rows become Preference objects only when ReadAllPreferences
            // enumerates them.
            IEnumerable<Preference> preferences = getPrefsElement.Descendants(ns + "ROW").Select(row => new Preference
                {
                    Name = (string)row.Element(ns + "PREFERENCE_NM_CD"),
                    Version = (string)row.Element(ns + "PREFERENCE_VERSION_NO"),
                    Value = (string)row.Element(ns + "PREFERENCE_VAL_TXT")
                });

            //use code from DataService
            PreferencesCache cache = new PreferencesCache(new OldLoggerWrapper(ClassFactory.CreateInstance<Tellevex.Kali.Common.Abstractions.ILog>()));

            cache.ReadAllPreferences(preferences);

            return cache;
        }

        /// <summary>
        /// Copies the old system settings onto the global object. When isLayoutMigration is true,
        /// zoom level and theme are left untouched. Ticker, session timeout, layout saving and
        /// sidebar are copied in both cases.
        /// </summary>
        private static void MigrateSystemPreferences(ISystemPreferences oldPrefs, IGlobalPreferences newPrefs, bool isLayoutMigration)
        {
            if (!isLayoutMigration)
            {
                newPrefs.ZoomLevel = (double)oldPrefs.Scale;
                // Only the exact string Light gives WhiteTheme. Dark, null or any other value
                // gives BlackTheme, and because the match is case-sensitive, light also becomes
                // BlackTheme.
                switch (oldPrefs.Color)
                {
                    case "Light":
                        newPrefs.ThemePreference = "WhiteTheme";
                        break;
                    case "Dark":
                    default:
                        //old name Dark new name BlackTheme
                        newPrefs.ThemePreference = "BlackTheme";
                        break;
                }
            }

            newPrefs.ShowMarketTicker = oldPrefs.Ticker;

            // Old interval codes become text: 0 gives 30 minutes, 1 gives 2 hours, and 2 or any
            // other number gives 4 hours, so a stored 7 becomes 4 hours.
            switch (oldPrefs.InactiveInterval)
            {
                case  0:
                    newPrefs.SessionTimeout = "30 minutes";
                    break;
                case  1:
                    newPrefs.SessionTimeout = "2 hours";
                    break;
                case 2:
                default:
                    newPrefs.SessionTimeout = "4 hours";
                    break;
            }
            // There is no default branch, so an unrecognized value leaves AutoSaveLayout and
            // PromptSaveLayout as they were. Only the PromptSaveLayout case writes
            // PromptSaveLayout, setting it to true; the other two cases leave it alone.
            switch (oldPrefs.LayoutSaveSetting)
            {
                case "LayoutAutoSave":
                    newPrefs.AutoSaveLayout = true;
                    break;
                case "LayoutDisableSave":
                    newPrefs.AutoSaveLayout = false;
                    break;
                case "PromptSaveLayout":
                    newPrefs.AutoSaveLayout = false;
                    newPrefs.PromptSaveLayout = true;
                    break;
            }
            // Horizontal to Both, HorizontalLeft to Left and HorizontalRight to Right. Vertical
            // and any other value, including null, give None.
            switch (oldPrefs.Layout)
            {
                case "Horizontal":
                    newPrefs.SideBarPreference = "Both";
                    break;
                case "HorizontalLeft":
                    newPrefs.SideBarPreference = "Left";
                    break;
                case "HorizontalRight":
                    newPrefs.SideBarPreference = "Right";
                    break;
                case "Vertical":
                default:
                    newPrefs.SideBarPreference = "None";
                    break;
            }

        }

        /// <summary>
        /// Copies the default account to the global object. It then flattens the old stock and
        /// option ticket sub-objects onto the flat trade preferences through AutoMapper. A mapping
        /// error is logged and swallowed, so the caller goes on to the next category.
        /// </summary>
        private static void MigrateTradePreferences(IQuickTradePreferences oldPrefs, IGlobalPreferences newGlobalPrefs, ITradePreferences newPrefs, ILog log)
        {
            // A null or empty old account leaves whatever default account the global object
            // already holds.
            if (!string.IsNullOrEmpty(oldPrefs.DefaultAccount))
            {
                newGlobalPrefs.DefaultAccountNumber = oldPrefs.DefaultAccount;
            }
            try
            {
                // The static Mapper holds a single configuration, and Reset drops whatever an
                // earlier step installed before this one is set up.
                Mapper.Reset();
                Mapper.Initialize(cfg =>
                {
                // The ForMember calls cover destination members whose values sit inside the two
                // ticket objects; for example, StockQuantity reads
                // StockTradeTicketPreferences.DefaultQuantity and OptionTIF reads
                // OptionTradeTicketPreferences.DefaultTimeInForce.
                cfg.CreateMap<IQuickTradePreferences, ITradePreferences>()
                    //stock
                    .ForMember(dest => dest.StockQuantity, opt => opt.MapFrom(src => src.StockTradeTicketPreferences.DefaultQuantity))
                    .ForMember(dest => dest.StockOrderType, opt => opt.MapFrom(src => src.StockTradeTicketPreferences.DefaultOrderType))
                    .ForMember(dest => dest.StockTIF, opt => opt.MapFrom(src => src.StockTradeTicketPreferences.DefaultTimeInForce))
                    .ForMember(dest => dest.PresetStockBuyLimit, opt => opt.MapFrom(src => src.StockTradeTicketPreferences.PresetBuyLimit))
                    .ForMember(dest => dest.PresetStockSellLimit, opt => opt.MapFrom(src => src.StockTradeTicketPreferences.PresetSellLimit))
                    .ForMember(dest => dest.PresetStockBuyLimitValue, opt => opt.MapFrom(src => src.StockTradeTicketPreferences.PresetBuyLimitValue))
                    .ForMember(dest => dest.PresetStockSellLimitValue, opt => opt.MapFrom(src => src.StockTradeTicketPreferences.PresetSellLimitValue))
                    //options
                    .ForMember(dest => dest.OptionQuantity, opt => opt.MapFrom(src => src.OptionTradeTicketPreferences.DefaultQuantity))
                    .ForMember(dest => dest.OptionOrderType, opt => opt.MapFrom(src => src.OptionTradeTicketPreferences.DefaultOrderType))
                    .ForMember(dest => dest.OptionTIF, opt => opt.MapFrom(src => src.OptionTradeTicketPreferences.DefaultTimeInForce))
                    .ForMember(dest => dest.PresetOptionBuyLimit, opt => opt.MapFrom(src => src.OptionTradeTicketPreferences.PresetBuyLimit))
                    .ForMember(dest => dest.PresetOptionSellLimit, opt => opt.MapFrom(src => src.OptionTradeTicketPreferences.PresetSellLimit))
                    .ForMember(dest => dest.PresetOptionBuyLimitValue, opt => opt.MapFrom(src => src.OptionTradeTicketPreferences.PresetBuyLimitValue))
                    .ForMember(dest => dest.PresetOptionSellLimitValue, opt => opt.MapFrom(src => src.OptionTradeTicketPreferences.PresetSellLimitValue));
                });
                // Maps into the existing newPrefs instance rather than creating a new object.
                Mapper.Map(oldPrefs, newPrefs);

            }
            catch (Exception ex)
            {
                log.Error("Failed to migrate Trade preferences.", ex);
            }
        }

        /// <summary>
        /// Maps the whole watch list structure (data, items, columns and sorted columns) with
        /// AutoMapper and renames old column ids to new ones on the way. It then clears the sort of
        /// the BrowserDefault list. Any exception is logged and swallowed.
        /// </summary>
        private static void MigrateWatchListPreferences(Solvenor.Infrastructure.Preferences.IWatchListPreferences oldPrefs, IWatchListPreferences newPrefs, ILog log)
        {
            try
            {

                // Maps old column id to new column id. Ids not listed keep their old text, and
                // lookups are case-sensitive; for example, LastPrice becomes Last and TenDayVol
                // becomes 10DayVolume.
                Dictionary<string, string> columnMigrationNameMap = new Dictionary<string, string>()
                   {

                        {"LastPrice","Last"},
                        {"LastTick","Tick"},
                        {"DayChange","Change"},
                        {"DayChangePct","PercentChange"},
                        {"TodayGL","TodaysGainLoss"},
                        {"TodayGLPct","TodaysGainLossPercentage"},
                        {"GL","GainLoss"},
                        {"GLPct","GainLossPercentage"},
                        {"W52Range","YearRange"},
                        {"LastExch","LastExchange"},
                        {"Type","AccountType"},
                        {"Account","AccountName"},
                        {"CostBasis","PositionCostBasis"},
                        {"BidExch","BidExchange"},
                        {"AskExch","AskExchange"},
                        {"TenDayVol","10DayVolume"},
                        {"NinetyDayVol","90DayVolume"},
                        {"Open","OpenPrice"},
                        {"PrevClose","ClosePrice"},
                        {"Week52HiDate","YearHighDate"},
                        {"Week52LoDate","YearLoDate"},
                        {"DivDate","DividendDate"},
                        {"ExDate","ExDividendDate"},
                        {"Split","SplitFactor"},
                        {"BlockVol","BlockTradeVolume"},
                        {"Expiration","ExpirationDate"},
                        {"CallPut","CallPutFlag"},
                        {"OpenInt","OpenInterest"},
                        {"CloseQty","CloseQuantity"},
                        {"Basket","BasketIndicator"},
                        {"Primary","PrimaryExchange"},
                        {"MarginReq","HouseRequirementPercentage"},
                        {"Cond","Condition"},
                        {"FSI","FinancialStat"},
                        {"FactorAmt","FactorAmount"},
                        {"FaceAmt","FaceAmount"},
                        {"AsOfTradeDateTime","LastActivityTime"},
                        {"IVBid","IV Bid"},
                        {"IVAsk","IV Ask"},
                        {"IVMid","IV Mid"}          
                        
                   };

                // Replaces whatever configuration the trade step left in the static Mapper.
                Mapper.Reset();
                Mapper.Initialize(cfg =>
                {
                // The data object has a different member name on each side, PreferenceData versus
                // WatchListPreferencesData, so it must be named explicitly.
                cfg.CreateMap<Solvenor.Infrastructure.Preferences.IWatchListPreferences, IWatchListPreferences>()
                    .ForMember(dest => dest.WatchListPreferencesData, opt => opt.MapFrom(src => src.PreferenceData));


                cfg.CreateMap<Solvenor.Infrastructure.Preferences.WatchListPreferencesData, WatchListPreferencesData>();


                //create mappers
                cfg.CreateMap<Solvenor.Infrastructure.Preferences.WatchListPreferenceItem, WatchListPreferenceItem>()
                    .BeforeMap((src, dest) =>
                    {
                        // Runs before each item's members are copied and rewrites ColumnID on the
                        // old column objects themselves, so the column map that follows copies the
                        // new id. As a side effect, the old preferences are changed too.
                        foreach (var col in src.Columns)
                        {
                            string newColumnId = "";
                            // TryGetValue leaves an id that is not in the map unchanged; for
                            // example, an id already in new form, such as Last, stays Last.
                            if (columnMigrationNameMap.TryGetValue(col.ColumnID, out newColumnId))
                            {
                                col.ColumnID = newColumnId;
                            }
                        }
                    });
                cfg.CreateMap<Solvenor.Infrastructure.Preferences.WatchListColumnPreference, WatchListColumnPreference>();
                cfg.CreateMap<Solvenor.Infrastructure.Preferences.WatchListSortedColumnPreference, WatchListSortedColumnPreference>();

                // Descending stays Descending; Ascending and any other value become Ascending.
                cfg.CreateMap<SortType, ListSortDirection>().ConvertUsing((context, destination) =>
                {
                    switch (context)
                    {
                        case SortType.Descending:
                            return ListSortDirection.Descending;
                        case SortType.Ascending:
                        default:
                            return ListSortDirection.Ascending;
                    }
                });

                });
                // Nested items, columns and sorted columns are converted with the maps configured
                // above.
                Mapper.Map(oldPrefs, newPrefs);


                // Only the first BrowserDefault item has its migrated sort columns removed. If no
                // such item exists, nothing is cleared, and any later BrowserDefault items keep
                // their sort.
                WatchListPreferenceItem defaultList = newPrefs.WatchListPreferencesData.PreferenceItems.FirstOrDefault(item => item.PreferenceType == WatchListPreferenceTypes.BrowserDefault);
                if (defaultList != null)
                {
                    defaultList.SortedBy.Clear();
                }


            }
            catch (Exception ex)
            {
                log.Error("Failed to migrate WatchList preferences.", ex);
            }
        }


        /// <summary>
        /// Moves order columns, settings and sorted columns out of the old PreferenceData wrapper
        /// onto three top-level members of the new orders preferences. Errors are logged and
        /// swallowed.
        /// </summary>
        private static void MigrateOrderPreferences(IOrdersPreferences oldPrefs, Microsoft.Preferences.IOrdersPreferences newPrefs, ILog log)
        {

            try
            {

                Mapper.Reset();
                Mapper.Initialize(cfg =>
                {
                cfg.CreateMap<IOrdersPreferences, Microsoft.Preferences.IOrdersPreferences>().ForMember(dest => dest.OrderColumns,
                    opt => opt.MapFrom(src => src.PreferenceData.Columns))
                    .ForMember(dest => dest.OrderSettings,
                    opt => opt.MapFrom(src => src.PreferenceData.Settings))
                    .ForMember(dest => dest.OrderSortedBy,
                    opt => opt.MapFrom(src => src.PreferenceData.SortedBy))
                    .BeforeMap((src, dest) =>
                        {
                            // Emptying these two lists first means the result holds only migrated
                            // columns and sort entries, not the ones the new object started with.
                            // OrderSettings is not cleared.
                            dest.OrderColumns.Clear();
                            dest.OrderSortedBy.Clear();
                        });
                // Element maps for the three collections, with members matched by name.
                cfg.CreateMap<OrdersColumnPreference, Microsoft.Preferences.OrdersColumnPreference>();
                cfg.CreateMap<OrdersSettingsPreference, Microsoft.Preferences.OrdersSettingsPreference>();
                cfg.CreateMap<OrdersSortedColumnPreference, Microsoft.Preferences.OrdersSortedColumnPreference>();
                });
                Mapper.Map(oldPrefs, newPrefs);

            }
            catch (Exception ex)
            {
                log.Error("Failed to migrate Orders preferences.", ex);
            }
        }

        /// <summary>
        /// Writes a fixed version and copies known entries of the old SavedChartViews dictionary
        /// onto matching string properties. An exception here reaches MigratePreferences and stops
        /// the News and OptionChain steps.
        /// </summary>
        private static void MigrateChartPreferences(Solvenor.Infrastructure.Preferences.IChartPreferences oldPrefs, IChartPreferences newPrefs)
        {
            newPrefs.ChartPreferenceVersion = "1.0";//hardcode version to 1.0
            // When there are no saved views, only the version is written.
            if (oldPrefs.SavedChartViews != null)
            {
                foreach (string key in oldPrefs.SavedChartViews.Keys)
                {
                    // Keys must match exactly, and any key other than these six is ignored. Each
                    // value is copied as it is; for example, the CHART_VIEWS entry becomes
                    // ChartViews.
                    switch (key)
                    {
                        case "DEFAULT_VIEW_NAME":
                            newPrefs.DefaultViewName = oldPrefs.SavedChartViews[key];
                            break;
                        case "LAST_USED_VIEW_NAME":
                            newPrefs.LastUsedViewName = oldPrefs.SavedChartViews[key];
                            break;
                        case "RECENT_INDICATORS":
                            newPrefs.RecentIndicators = oldPrefs.SavedChartViews[key];
                            break;
                        case "CURRENT_CHART_STATE":
                            newPrefs.CurrentChartState = oldPrefs.SavedChartViews[key];
                            break;
                        case "CHART_VIEWS":
                            newPrefs.ChartViews = oldPrefs.SavedChartViews[key];
                            break;
                        case "DRAWING_OBJECTS":
                            newPrefs.DrawingObjects = oldPrefs.SavedChartViews[key];
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps saved searches and open news bands, which are two different old types, into
        /// NewsPreferenceData lists on the new object. It then renames the display text of the
        /// three default bands. Errors are logged and swallowed.
        /// </summary>
        private static void MigrateNewsPreferences(Solvenor.Infrastructure.Preferences.INewsPreferences oldPrefs, INewsPreferences newPrefs, ILog log)
        {
            try
            {

                Mapper.Reset();
                Mapper.Initialize(cfg =>
                {
                cfg.CreateMap<Solvenor.Infrastructure.Preferences.INewsPreferences, INewsPreferences>().ForMember(dest => dest.SavedSearches,
                   opt => opt.MapFrom(src => src.SavedSearches))
                   .ForMember(dest => dest.OpenBands,
                   opt => opt.MapFrom(src => src.NewsBandList))
                   .ForMember(dest => dest.ProvidersInPreferences,
                   opt => opt.MapFrom(src => src.ProviderSelected))
                   .BeforeMap((src, dest) =>
                   {
                       // Fresh collections are set on every run, so the mapped entries replace
                       // anything the new object held instead of being added to it.
                       dest.SavedSearches = new System.Collections.ObjectModel.ObservableCollection<NewsPreferenceData>();
                       dest.OpenBands = new System.Collections.ObjectModel.ObservableCollection<NewsPreferenceData>();
                   });
                //saved searches and Search tab prefs are from different class types but merged into 
                // one class type in the new preferences type (NewsPreferenceData)
                cfg.CreateMap<NewsSavedSearches, NewsPreferenceData>()
                .ForMember(dest => dest.DisplayName,
                opt => opt.MapFrom(src => src.Name))
                .ForMember(dest => dest.SaveSearchKeyName,
                opt => opt.MapFrom(src => src.Profile.SearchKey))
                .ForMember(dest => dest.Providers,
                opt => opt.MapFrom(src => src.Profile.Providers))
                .ForMember(dest => dest.NewsTypes,
                opt => opt.MapFrom(src => src.Profile.NewsTypes))
                .ForMember(dest => dest.IsFilterOn,
                opt => opt.MapFrom(src => src.Profile.FilterOn))
                .ForMember(dest => dest.DisplaySearchText,
                opt => opt.MapFrom(src => src.Profile.DisplayKeywords))
                .ForMember(dest => dest.NewsTypes,
                opt => opt.MapFrom(src => src.Profile.NewsTypes))
                .ForMember(dest => dest.Sectors,
                opt => opt.MapFrom(src => src.Profile.Sectors))
                 .ForMember(dest => dest.FromDate,
                opt => opt.MapFrom(src => src.Profile.CustomDate.FromDate))//profile saved search
                .ForMember(dest => dest.ToDate,
                opt => opt.MapFrom(src => src.Profile.CustomDate.ToDate))
                .ForMember(dest => dest.IsCollapsed,
                opt => opt.MapFrom(src => src.Profile.DisplayInfo.IsCollapsed));
                // Band entries come from NewsBandList and, unlike saved searches, also carry Type
                // and DisplayOrder. DisplayOrder is the band's position in oldPrefs.NewsBandList
                // found by IndexOf, so the third band gets 2. If the same entry appears twice,
                // both copies get the first index.
                cfg.CreateMap<ProfileRequest, NewsPreferenceData>()
                    .ForMember(dest => dest.SaveSearchKeyName,
                      opt => opt.MapFrom(src => src.SearchTypeKeyName))
                    .ForMember(dest => dest.Providers,
                    opt => opt.MapFrom(src => src.Providers))
                    .ForMember(dest => dest.NewsTypes,
                    opt => opt.MapFrom(src => src.NewsTypes))
                    .ForMember(dest => dest.IsFilterOn,
                    opt => opt.MapFrom(src => src.FilterOn))
                    .ForMember(dest => dest.DisplaySearchText,
                    opt => opt.MapFrom(src => src.DisplayKeywords))
                    .ForMember(dest => dest.NewsTypes,
                    opt => opt.MapFrom(src => src.NewsTypes))
                    .ForMember(dest => dest.Sectors,
                    opt => opt.MapFrom(src => src.Sectors))
                    .ForMember(dest => dest.FromDate,
                    opt => opt.MapFrom(src => src.CustomDate.FromDate))//search tab with custom prefs
                    .ForMember(dest => dest.ToDate,
                    opt => opt.MapFrom(src => src.CustomDate.ToDate))
                    .ForMember(dest => dest.Type,
                    opt => opt.MapFrom(src => src.SearchType))
                    .ForMember(dest => dest.DisplayOrder,
                     opt => opt.MapFrom(src => oldPrefs.NewsBandList.IndexOf(src)))
                      .ForMember(dest => dest.IsCollapsed,
                    opt => opt.MapFrom(src => src.DisplayInfo.IsCollapsed));//profile w/o saved search
                });
                // OpenBands must be filled by this call before the renames below can find any
                // bands.
                Mapper.Map(oldPrefs, newPrefs);

                // the default lists (Watchlist, Position and OpenOrder) are saved w/o display info
                // but they have type - WATCHLIST
                // Migrate it as Search Tab News
                // Do not want to create a list with same name, add Suffix "(All Lists)" in the names

                //convert Watchlist news display info
                IEnumerable<NewsPreferenceData> watchListNewsBands = newPrefs.OpenBands.Where(ob => ob.DisplaySearchText != null && ob.DisplaySearchText.ToUpper().Equals("ALL WATCHLIST NEWS"));
                // Matching goes through ToUpper, so it ignores case, and bands with null text are
                // skipped. For example, All Watchlist News becomes Watch List News (All Lists).
                // The query is lazy and runs again inside the foreach.
                if (watchListNewsBands != null && watchListNewsBands.Count() > 0)
                {
                    foreach (var item in watchListNewsBands)
                    {
                        item.DisplaySearchText = "Watch List News (All Lists)";
                    }
                }
                //convert Open Order news display info
                IEnumerable<NewsPreferenceData> openOrderNewsBands = newPrefs.OpenBands.Where(ob => ob.DisplaySearchText != null && ob.DisplaySearchText.ToUpper().Equals("OPEN ORDER NEWS (ALL ACCOUNTS)"));
                // Same pattern: OPEN ORDER NEWS (ALL ACCOUNTS), in any case, becomes Open Order
                // News (All Lists).
                if (openOrderNewsBands != null && openOrderNewsBands.Count() > 0)
                {
                    foreach (var item in openOrderNewsBands)
                    {
                        item.DisplaySearchText = "Open Order News (All Lists)";
                    }
                }
                //convert Position news display info
                IEnumerable<NewsPreferenceData> positionNewsBands = newPrefs.OpenBands.Where(ob => ob.DisplaySearchText != null && ob.DisplaySearchText.ToUpper().Equals("ALL ACCOUNTS NEWS"));
                // ALL ACCOUNTS NEWS, in any case, becomes Position News (All Accounts); other
                // bands keep their text.
                if (positionNewsBands != null && positionNewsBands.Count() > 0)
                {
                    foreach (var item in positionNewsBands)
                    {
                        item.DisplaySearchText = "Position News (All Accounts)";
                    }
                }
                
            }

            catch (Exception ex)
            {
                log.Error("Failed to migrate News preferences.", ex);
            }
        }


        /// <summary>
        /// The body is empty, so the new option chain object keeps whatever values ClassFactory
        /// gave it and nothing is logged.
        /// </summary>
        private static void MigrateOptionChainPreferences(Solvenor.Infrastructure.Preferences.IOptionChainPreferences oldPrefs, IOptionChainPreferences newPrefs, ILog log)
        {
            // none of the first 10 chars in OP Chain matches to new names, hence leave it
            // Also the default columns in new ones are different, hence will not migrate OP Chain prefs
        }

        #endregion

    }
}
