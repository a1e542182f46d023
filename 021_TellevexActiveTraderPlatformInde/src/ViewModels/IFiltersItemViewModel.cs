namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.CommonUI.Services;

    /// <summary>
    /// Interface for the view model for individual scan types (Quotes, Options etc) on the left tab headers in the filters view.
    /// </summary>
    public interface IFiltersItemViewModel : IActivate, IDisposable
    {
        /// <summary>
        /// Gets the collection of primary filters available to the user.
        /// </summary>
        ReadOnlyCollection<FiltersMenuItem> PrimaryFilters { get; }

        /// <summary>
        /// Gets the collection of secondary filters available to the user based on their primary filter selection.
        /// </summary>
        ReadOnlyCollection<FiltersMenuItem> SecondaryFilters { get; }

        /// <summary>
        /// Gets or sets NeedViewAction indicating the view should take some action.
        /// </summary>
        ViewAction NeedViewAction { get; set; }

        /// <summary>
        ///     Gets the export command.
        /// </summary>
        ICommand ExportCommand { get; }

        /// <summary>
        /// Gets or sets the currently selected primary filter.
        /// </summary>
        FiltersMenuItem SelectedPrimaryFilter { get; set; }

        /// <summary>
        ///     Gets or sets SelectedSecondaryFilter.
        /// </summary>
        FiltersMenuItem SelectedSecondaryFilter { get; set; }

        /// <summary>
        ///     Gets Header
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets or sets IsDocked.
        /// </summary>
        bool IsDocked { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has secondary filters associated with it at this time.
        /// </summary>
        bool HasSecondaryFilters { get; }

        /// <summary>
        /// Gets a value indicating whether or not the sort field infotext should be visible.
        /// </summary>
        bool IsSortFieldVisible { get; }

        /// <summary>
        /// Gets info text indicating which item type we're sorting by.
        /// </summary>
        string SortFieldHeaderText { get; }

        /// <summary>
        /// Gets or sets a value indicating whether filter data is available.
        /// </summary>
        bool IsFilterDataAvailable { get; set; }

        /// <summary>
        /// Gets the list of quotes found based on our search.
        /// </summary>
        ReadOnlyObservableCollection<FilterQuoteItem> Quotes { get; }

        /// <summary>
        /// Gets or sets the item selected from the results.
        /// </summary>
        FilterQuoteItem SelectedQuote { get; set; }

        /// <summary>
        /// Gets or sets ToolLayoutProperties.
        /// </summary>
        ToolProperties ToolLayoutProperties { get; set; }

        /// <summary>
        /// Gets or sets the currently selected custom scan.
        /// </summary>
        CustomScan SelectedCustomScan { get; set; }
    }
}
