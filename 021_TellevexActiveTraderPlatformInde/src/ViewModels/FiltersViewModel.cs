/*
 * Hosts the filters tool as a set of tab view models, one per scan context, and tracks which tab
 * is active. The constructor and Initialize give it a fresh ToolLayoutProperties; ActivatePane
 * then has the factory build three items (Markets and Technicals backed by Quotes data, Options
 * backed by OptionsAnalytics), hands each the same layout properties, and restores the previously
 * active tab from the header stored in ToolContext. Deactivate tears down the active item,
 * disposes every item and resets the layout properties, so it expects ActivatePane to have filled
 * Items first.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.CommonUI.Services;

    /// <summary>
    ///     FiltersViewModel.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFiltersViewModel))]
    public class FiltersViewModel : ObservableObject, IFiltersViewModel
    {
        #region Fields

        /// <summary>
        /// Name exposed through ToolsInUseName; Initialize reassigns it on construction and after
        /// every Deactivate.
        /// </summary>
        private const string FiltersToolName = "Filters";

        /// <summary>
        /// Event args are built once and reused on each raise of the matching property change.
        /// </summary>
        private static readonly PropertyChangedEventArgs NeedViewActionPropertyChangedEventArgs = new PropertyChangedEventArgs("NeedViewAction");

        private static readonly PropertyChangedEventArgs ActiveItemPropertyChangedEventArgs = new PropertyChangedEventArgs("ActiveItem");

        private static readonly PropertyChangedEventArgs ItemsPropertyChangedEventArgs = new PropertyChangedEventArgs("Items");

        /// <summary>
        /// Replaced as a whole on each ActivatePane through the Items setter, never changed in
        /// place.
        /// </summary>
        private ReadOnlyCollection<IFiltersItemViewModel> _items;

        private IFiltersItemViewModel _activeItem;

        private readonly IFiltersItemViewModelFactory _viewModelFactory;

        private ViewAction _needViewAction;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FiltersViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public FiltersViewModel(IFiltersItemViewModelFactory viewModelFactory, SessionModel sessionModelData)
        {
            _viewModelFactory = viewModelFactory;
            SessionModelData = sessionModelData;
            IsReuseable = true;

            Initialize();
        }

        #endregion

        #region Public Properties
        public SessionModel SessionModelData { get; set; }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        /// <summary>
        ///     Gets the Items.
        /// </summary>
        public ReadOnlyCollection<IFiltersItemViewModel> Items
        {
            get
            {
                return _items;
            }

            private set
            {
                _items = value;
                RaisePropertyChanged(ItemsPropertyChangedEventArgs);
            }
        }

        /// <summary>
        ///     Gets the active tool
        /// </summary>
        public IFiltersItemViewModel ActiveItem
        {
            get
            {
                return _activeItem;
            }

            set
            {
                // Reassigning the current item does nothing, so it is not deactivated and
                // reactivated.
                if (value != _activeItem)
                {
                    if (_activeItem != null)
                    {
                        _activeItem.Deactivate();
                    }

                    _activeItem = value;

                    if (_activeItem != null)
                    {
                        // The new item takes the docking state of the host tool before listeners
                        // are told about the change.
                        if (_activeItem.IsDocked != ToolLayoutProperties.IsDocked)
                        {
                            _activeItem.IsDocked = ToolLayoutProperties.IsDocked;
                        }
                    }

                    RaisePropertyChanged(ActiveItemPropertyChangedEventArgs);

                    // ActivatePane runs only after the change is raised; the header is then
                    // recorded in ToolContext under CurrentFilterContext, which InitializeItems
                    // reads to reselect the same tab.
                    if (_activeItem != null)
                    {
                        _activeItem.ActivatePane();
                        ToolLayoutProperties.ToolContext["CurrentFilterContext"] = _activeItem.Header;
                    }
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is activated.
        /// </summary>
        public bool IsActivated { get; protected set; }

        /// <summary>
        ///     Gets or sets ToolLayoutProperties.
        /// </summary>
        public ToolProperties ToolLayoutProperties { get; set; }

        /// <summary>
        ///     Gets or sets IsBusy property.
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        ///     Gets the tools in use name.
        /// </summary>
        public string ToolsInUseName {get; private set;}

        #endregion

        #region Explicit Interface Properties

        /// <summary>
        ///     Gets or sets NeedViewAction indicating the view should take some action.
        /// </summary>
        public ViewAction NeedViewAction
        {
            get
            {
                return _needViewAction;
            }

            set
            {
                _needViewAction = value;
                RaisePropertyChanged(NeedViewActionPropertyChangedEventArgs);
            }
        }

        /// <summary>
        ///     Gets or sets LocalContext indicating the menu should display.
        /// </summary>
        public List<Context> LocalContext { get; set; }

        /// <summary>
        ///     Gets WindowFocused.
        /// </summary>
        public bool WindowFocused
        {
            get
            {
                // True for every focus state except Hidden.
                return !ToolLayoutProperties.FocusState.Equals(ToolFocusState.Hidden);
            }
        }

        /// <summary>
        ///     Gets or sets IsReuseable.
        /// </summary>
        public bool IsReuseable { get; set; }

        #endregion

        #region Explicit Interface Methods

        /// <summary>
        /// Activates this instance.
        /// </summary>
        public void ActivatePane()
        {
            // Items are rebuilt on every activation, so each call produces new item view models
            // from the factory.
            IsActivated = true;
            InitializeItems();
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        public void Deactivate()
        {
            // The field is cleared directly rather than through the ActiveItem setter, so no
            // ActiveItem change is raised and ToolContext is not updated.
            if (ActiveItem != null)
            {
                ActiveItem.Deactivate();
                _activeItem = null;
            }

            // Every item is disposed, including the one just deactivated; Items keeps the disposed
            // instances until the next ActivatePane replaces it.
            foreach (var item in Items)
            {
                item.Dispose();
            }

            // Initialize swaps in a new ToolProperties with a new Context, so the next activation
            // reads CurrentFilterContext from the new Context instead of the one that held the
            // last active header.
            Initialize();
        }

        /// <summary>
        /// Method to determine if the view can be deactivated.
        /// </summary>
        /// <returns>bool indicating whether deactivation is permitted</returns>
        public bool CanDeactivate()
        {
            return true;
        }

        /// <summary>
        ///     Method SavingToolInLayout
        /// </summary>
        public void SavingToolInLayout()
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        ///     Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // ContractName matches the export name of FiltersView.
            ToolLayoutProperties = new ToolProperties { ToolContext = new Context(), ContractName = "FiltersView" };
            ToolsInUseName = FiltersToolName;
        }

        private void InitializeItems()
        {
            if (ToolLayoutProperties != null)
            {
                var items = new List<IFiltersItemViewModel>();

                // Order decides the fallback: when no stored header matches, the first item
                // (Markets) becomes active.
                items.AddRange(new[]
                        {
                            _viewModelFactory.Create(new FiltersViewContext("Markets"), new FiltersViewContext("Quotes")),
                            _viewModelFactory.Create(new FiltersViewContext("Technicals"), new FiltersViewContext("Quotes")),
                            _viewModelFactory.Create(new FiltersViewContext("Options"), new FiltersViewContext("OptionsAnalytics"))
                        });

                // Each item gets this view model's layout properties, so their docking state and
                // ToolContext refer to the same settings.
                items.ForEach(x => x.ToolLayoutProperties = ToolLayoutProperties);
                Items = new ReadOnlyCollection<IFiltersItemViewModel>(items);

                // Example: if ToolContext holds Technicals, the second item is selected; the match
                // is an exact, case-sensitive string comparison against Header, and a value that
                // matches no header yields null.
                if (ToolLayoutProperties.ToolContext["CurrentFilterContext"] != null)
                {
                    ActiveItem = items.FirstOrDefault(i => i.Header.Equals(ToolLayoutProperties.ToolContext["CurrentFilterContext"].ToString()));
                }

                if (ActiveItem == null)
                {
                    ActiveItem = items.FirstOrDefault();
                }

                 ActiveItem.IsDocked = ToolLayoutProperties.IsDocked;
            }
            else
            {
                // Reached only when ToolLayoutProperties has been set to null through its public
                // setter, since Initialize always assigns it; the message includes the calling
                // method's name.
                Logger.Value.Error(string.Format(" {0} -> ToolLayoutProperties is null. \n  ToolLayoutProperties: {1}", MethodBase.GetCurrentMethod(), ToolLayoutProperties));
            }
        }

        #endregion
    }
}
