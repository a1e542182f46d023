/*
 * Declares what a view binds to on an option chain screen: the symbol and its quote, expiration
 * dates and a date range, filter, export and overflow menus, column preferences, diagram and
 * drawer data, the current selection, loading flags and a command to load the chain. It extends
 * IViewModel and IActivate and declares PropertyChanged itself, so code holding only this
 * interface can follow changes. Members with only a getter can be read through the interface but
 * changed only by the implementing class, which must raise PropertyChanged for bound views to see
 * the new value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IOptionChainViewModel : IViewModel, IActivate
    {
        #region Properties

        string SymbolWithNoExchangeCode
        {
            get;
            set;
        }

        string DisplaySymbol
        {
            get;
            set;
        }

        Quote Quote
        {
            get;
        }

        string ErrorText
        {
            get;
            set;
        }

        Visibility ErrorTextVisibility
        {
            get;
        }

        /// <summary>
        /// Both the collection and the reference can change. Adding or removing dates inside this
        /// ObservableCollection notifies bound views by itself, but assigning a new collection is
        /// only seen through a PropertyChanged notice.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<ExpirationData> ExpirationDates
        {
            get;
            set;
        }

        /// <summary>
        /// Typed as an IList of the base item class, so a row may be any subclass; the style
        /// selectors below test items for the multi-side and grouping subclasses to choose their
        /// styles.
        /// </summary>
        IList<BaseOptionChainItemData> OptionChainDisplay
        {
            get;
        }

        string AdjustedOptionFilterToolTipText
        {
            get;
        }

        StrategyFilterMenuItems StrategyFilters
        {
            get;
        }

        OptionStrategy CurrentStrategy
        {
            get;
            set;
        }

        double CurrentOffset
        {
            get;
        }

        StrikeFilter CurrentStrikeFilter
        {
            get;
        }

        bool IsSingleLeg
        {
            get;
        }

        StrikeFilterMenuItems StrikeFilters
        {
            get;
        }

        VolAndOIFilterMenuItems VolAndOIFilters
        {
            get;
        }

        OffsetFilterMenuItems OffsetFilters
        {
            get;
        }

        ExportMenuItems ExportMenu
        {
            get;
        }

        OverflowFilterMenuItems OverflowMenu
        {
            get;
        }

        bool IsDocked
        {
            get;
            set;
        }

        bool IsHistogramToggleVisible
        {
            get;
        }

        List<string> ColumnPreferences
        {
            get;
            set;
        }

        /// <summary>
        /// Per-column preference objects keyed by string, kept beside the plain name list above.
        /// The interface does not link the two, so the implementation decides how they stay
        /// consistent.
        /// </summary>
        Dictionary<string, OptionChainColumnPreference>
        ColumnPreferencesData
        {
            get;
            set;
        }

        List<string> ExportColumnPreferences
        {
            get;
            set;
        }

        List<string> DockedColumns
        {
            get;
        }

        List<DateTime> DatesToFilterBy
        {
            get;
        }

        bool DatesBeenSelected
        {
            get;
            set;
        }

        bool IsVolAndOIFilterVisible
        {
            get;
        }

        bool IsPutCallRatioVisible
        {
            get;
        }

        bool IsOffsetFilterVisible
        {
            get;
        }

        PutCallRatio PutCallRatio
        {
            get;
        }

        bool IsHistogramOn
        {
            get;
            set;
        }

        string HistogramTooltip
        {
            get;
        }

        PLDiagramAndGreeksData PLDiagramAndGreeksData
        {
            get;
            set;
        }

        TimeDecayDiagramData TimeDecayDiagramData
        {
            get;
            set;
        }

        DrawerData DrawerData
        {
            get;
            set;
        }

        /// <summary>
        /// A SortDescription holds one property name and one direction, so this value describes a
        /// sort on a single key.
        /// </summary>
        SortDescription CurrentSort
        {
            get;
            set;
        }

        /// <summary>
        /// Both ends of the range are non-nullable DateTime values, so an implementation cannot
        /// mark a missing end with null.
        /// </summary>
        DateTime StartExpirationDate
        {
            get;
            set;
        }

        DateTime EndExpirationDate
        {
            get;
            set;
        }

        bool ChangedCallsToPutsOrPutsToCalls
        {
            get;
        }

        bool IsAdjustedButtonVisible
        {
            get;
        }

        bool IsAdjustedOn
        {
            get;
            set;
        }

        List<string> DisplayColumns
        {
            get;
            set;
        }

        bool DrawerRequestIsCall
        {
            get;
        }

        bool DrawerRequestIsBid
        {
            get;
        }

        string DrawerRequestBuyRatio
        {
            get;
        }

        BaseOptionChainItemData SelectedItem
        {
            get;
            set;
        }

        Uri FullPlotsUrl
        {
            get;
            set;
        }

        OptionChainItemSideData SelectedSide
        {
            get;
            set;
        }

        IContextViewModel ContextViewModel
        {
            get;
            set;
        }

        bool IsOptionChainLoading
        {
            get;
            set;
        }

        bool IsPLDiagramDataLoading
        {
            get;
            set;
        }

        bool IsPLDiagramDataPopulated
        {
            get;
        }

        bool IsPLDiagramDataMissing
        {
            get;
        }

        string SelectionSymbol
        {
            get;
            set;
        }

        string SelectedColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// Through ICommand, a bound control calls Execute to load the chain and asks CanExecute
        /// whether loading may run now.
        /// </summary>
        ICommand LoadOptionChainCommand
        {
            get;
        }

        OptionTypeMenuItems OptionTypesFilters
        {
            get;
        }

        OptionTypes CurrentOptionType
        {
            get;
            set;
        }
        #endregion // Properties

        /// <summary>
        /// Subscribers learn of changes only through this event. Properties without a setter here
        /// change only from inside the implementation, which must raise this event for bound views
        /// to update.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
