/*
 * Hosts an option chain grid bound to an injected view model and turns the view model's property
 * notifications into view work: export or print, closing, one-time creation of embedded controls,
 * and strike column sizing. Exporting briefly shows hidden columns, builds a title from the quote,
 * exports, then hides those columns again, while the ElementExporting handler rewrites cell values
 * row by row. Keyboard handlers let a menu be opened with Tab, Return or Space, cycled with arrow
 * keys or picked by letter and digit shortcuts. Those paths share _menuIndex, _keyRepeat,
 * _lastPressedKey and _isFirstTimePress. A custom sorting handler toggles the direction of a
 * column that is already sorted and keeps at most three sort levels.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    #region SystemUsing

    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using Abstractions;
    using BusinessObjects;
    using Controls;
    using Extensions;
    using Telerik.Windows;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;
    using Utilities;
    using Utility;
    using ViewModels;
    using Key = System.Windows.Input.Key;

    #endregion

    /// <summary>
    /// Interaction logic for OptionChainView.xaml
    /// </summary>.
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("OptionChainView", typeof(UserControl))]
    public partial class OptionChainView : Abstractions.IView
    {
        #region Constants and Fields

        /// <summary>
        /// Represents Option Chain's tool id.
        /// </summary>
        public const string ToolID = "OptionChain";

        /// <summary>
        /// Contains reference to View Model.
        /// </summary>
        private readonly IOptionChainViewModel _viewModel;
      
        /// <summary>
        /// Contains reference to the Export Manager.
        /// </summary>
        private readonly IExportManager _exportManager;
        /// <summary>
        /// Counts how many matching items the current shortcut letter has already stepped past, so
        /// repeated presses of the same key move on to the next match; it is reset to 0 when a
        /// different letter is pressed.
        /// </summary>
        private int _keyRepeat;
        /// <summary>
        /// Upper-case first letter of the last menu item matched by a shortcut; it is null until
        /// the first match and is compared with the next key press.
        /// </summary>
        private string _lastPressedKey;
        /// <summary>
        /// Index into the sub items of the first menu entry, shared by arrow-key and shortcut
        /// navigation so each continues from where the other stopped.
        /// </summary>
        private int _menuIndex;
        /// <summary>
        /// Set when Tab, Return or Space opens the menu; while it is set, a shortcut match at index
        /// 0 is skipped, and it is cleared after a shortcut click.
        /// </summary>
        private bool _isFirstTimePress;
        /// <summary>
        /// Set at the end of LoadUIControls and checked before every call, so the embedded controls
        /// are created and added only once.
        /// </summary>
        private bool _controlsLoaded;
     
        /// <summary>
        /// Updated through IOptionChainViewModelEvents.
        /// </summary>
        private BaseOptionChainItemData _currentItem;
        /// <summary>
        /// An alpha of zero makes this brush fully transparent; because it is static, one instance
        /// is shared by every view.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush _transparentBrush =
            new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color { A = 0, R = 0, G = 0, B = 0 });
        /// <summary>
        /// Records that InsertExportColumns made the symbol columns visible, so RemoveExportColumns
        /// hides them again only in that case.
        /// </summary>
        private bool _wasSymbolAddedForExport;
        
        #endregion

        private Guid _linkedToolId = Guid.Empty;
        private ToggleButton _lastClicked = new ToggleButton();
        private string _linkedSymbol = string.Empty;
        /// <summary>
        /// The first WindowFocused notification only clears this flag; later ones may load the
        /// embedded controls.
        /// </summary>
        private bool _initialWindowFocus = true;

        // This context is used for link logic. We use the link logic to determine
        // if two things ought to be linked or not.
        private Kali.Common.Abstractions.Context _toolContext = new Kali.Common.Abstractions.Context();

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionChainView" /> class.
        /// </summary>
        /// <param name="optionChainViewModel">The option chain view model.</param>
        /// <param name="exportManager">The export manager.</param>
        [ImportingConstructor]
        public OptionChainView(IOptionChainViewModel optionChainViewModel, IExportManager exportManager)
        {
            // Must run first, because optionsChainGrid and Resources come from the XAML and are
            // used by the lines below.
            InitializeComponent();

            #region Attaches event handlers to the UI controls.

            _viewModel = optionChainViewModel;
            // XAML bindings resolve against the view model through this data context.
            this.DataContext = _viewModel;

            _exportManager = exportManager;

            // The proxy resource is optional; when the XAML declares it, it receives the same view
            // model as its DataSource.
            if (Resources.Contains("dataContextProxy"))
            {
                ((Utility.DataContextProxy)Resources["dataContextProxy"]).DataSource = _viewModel;
            }

            if (_viewModel != null)
            {
                // This subscription drives export, printing, closing, lazy control loading and
                // strike column width.
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }

            if (optionsChainGrid != null)
            {
                // Grid Loaded runs the load command, and a double click on the header row
                // auto-sizes the column groups.
                optionsChainGrid.Loaded += OnOptionsChainGridLoaded;
                optionsChainGrid.MouseDoubleClick += OnOptionsChainGridMouseDoubleClick;
            }

            // The view's Loaded handler re-attaches the view model and grid Loaded handlers.
            Loaded += OnOptionChainViewLoaded;

            #endregion
        }
        #endregion

        #region PublicEvent Subscriber

        /// <summary>
        /// Resizes column groups only when the double click lands inside the header band. For
        /// example, with a header 24 high, a click at Y 10 resizes every group, while a click at Y
        /// 30 (in the rows) does nothing.
        /// </summary>
        private void OnOptionsChainGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Header height and mouse position are measured against the first header row found
            // under the grid; without one there is nothing to measure.
            GridViewHeaderRow levelOneHeader = optionsChainGrid.FindVisualDecendant<GridViewHeaderRow>();

            if (levelOneHeader == null)
            {
                return;
            }

            Point mousePosition = e.GetPosition(levelOneHeader);

            if (mousePosition.Y > 0 && mousePosition.Y < levelOneHeader.ActualHeight)
            {
                foreach (var callsPutsGroup in this.optionsChainGrid.ChildrenOfType<CallsPutsGroupRowControl>())
                {
                    callsPutsGroup.ColumnAutoResized();
                }
            }
        }

        /// <summary>
        /// Called when Option Chain view window gets loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void OnOptionChainViewLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // Removing before adding leaves exactly one subscription each time Loaded fires,
                // including when the constructor has already attached it.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }

            if (optionsChainGrid != null)
            {
                optionsChainGrid.Loaded -= OnOptionsChainGridLoaded;
                optionsChainGrid.Loaded += OnOptionsChainGridLoaded;
            }
        }

        /// <summary>
        /// Called when Options Chain Grid is loaded.
        /// This event executes the load options chain command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void OnOptionsChainGridLoaded(object sender, RoutedEventArgs e)
        {
            // The grid itself is the command parameter; the command runs again every time the grid
            // raises Loaded.
            _viewModel.LoadOptionChainCommand.Execute(optionsChainGrid);
        }

        #endregion

        #region _private event handlers_

        /// <summary>
        /// Exports the option chain grid.
        /// </summary>
        /// <param name="exportFormat">The export format.</param>
        private void Export(ExportFormat exportFormat)
        {
            // Decides, for each quote-derived part of the title, whether to use the quote or a
            // fallback.
            var quoteIsPresent = (_viewModel.Quote != null);

            //we should format the harder way since the intelli formatting (GridView.ExportForExcelQuery())
            //can spill into additional cells and pieces don't properly find their way with the manual formatting
            const string fileTitleFormat = "{0} - {1} Last Trade {2}{3} as of {4}";

            // Fills the format with symbol, description, currency symbol, last price and last
            // trade time. With no quote, every slot but the symbol gets a fallback: the
            // description and time are null and format as empty, so DisplaySymbol XYZ gives "XYZ -
            // Last Trade $0.00 as of ". A quote with an empty currency symbol also falls back to
            // "$".
            var exportTitle = string.Format(
                                            fileTitleFormat,
                                            _viewModel.DisplaySymbol,
                                            quoteIsPresent ? _viewModel.Quote.Security.Description : null,
                                            (!quoteIsPresent) || String.IsNullOrEmpty(_viewModel.Quote.CurrencySymbol) ? "$" : _viewModel.Quote.CurrencySymbol,
                                            quoteIsPresent ? _viewModel.Quote.Last : "0.00",
                                            quoteIsPresent ? _viewModel.Quote.LastDateTime : null);

            // Sends the grid, the format chosen by the caller and the composed title to the export
            // manager.
            this._exportManager.Export(this.optionsChainGrid, exportFormat, new[] { exportTitle }, null, true, true);
        }

        /// <summary>
        /// Inserts the export columns.
        /// </summary>
        private void InsertExportColumns()
        {
            // The expiration column is made visible at width 0 and moved to the first position, so
            // it takes part in the export while taking no space on screen.
            var expirationColumn = optionsChainGrid.Columns["ExpirationDate"];
            expirationColumn.Width = 0;
            expirationColumn.IsVisible = true;
            expirationColumn.DisplayIndex = 0;

            var primaryColumn = optionsChainGrid.Columns["PrimaryOption.Symbol"];

            // Symbol columns are restored only when the primary one is hidden; the flag tells
            // RemoveExportColumns to undo exactly this.
            if (!primaryColumn.IsVisible)
            {
                //restore this colum for export
                _wasSymbolAddedForExport = true;

                primaryColumn.Width = 0;
                primaryColumn.IsVisible = true;
                primaryColumn.DisplayIndex = 1;

                // Strategies that are not single-spread also get the secondary symbol column,
                // placed right after the strike column; a strike at display index 5 puts it at 6.
                if (!_viewModel.CurrentStrategy.IsSingleSpreadOptionStrategy())
                {
                    //restore this colum for export
                    var strikeColumn = optionsChainGrid.Columns["StrikePrice"];

                    var secondaryColumn = optionsChainGrid.Columns["SecondaryOption.Symbol"];

                    secondaryColumn.Width = 0;
                    secondaryColumn.IsVisible = true;
                    secondaryColumn.DisplayIndex = strikeColumn.DisplayIndex + 1;
                }   
            }
        }

        /// <summary>
        /// Removes the export columns.
        /// </summary>
        private void RemoveExportColumns()
        {
            var expirationColumn = optionsChainGrid.Columns["ExpirationDate"];
            // The expiration column is hidden unconditionally, since InsertExportColumns always
            // shows it.
            expirationColumn.IsVisible = false;

            //restore this for future loads
            if (_wasSymbolAddedForExport)
            {
                var primaryColumn = optionsChainGrid.Columns["PrimaryOption.Symbol"];
                primaryColumn.IsVisible = false;
                // Width goes back to Auto because InsertExportColumns set it to 0.
                primaryColumn.Width = GridViewLength.Auto;

                // Reads CurrentStrategy again, so it mirrors InsertExportColumns as long as the
                // strategy has not changed between the two calls, which run back to back during
                // export.
                if (!_viewModel.CurrentStrategy.IsSingleSpreadOptionStrategy())
                {
                    var secondaryColumn = optionsChainGrid.Columns["SecondaryOption.Symbol"];

                    secondaryColumn.Width = GridViewLength.Auto;
                    secondaryColumn.IsVisible = false;
                }

                // Clears the flag so a later export decides afresh.
                _wasSymbolAddedForExport = false;
            }
        }

        /// <summary>
        /// Loads the embedded user controls.
        /// </summary>
        private void LoadUIControls()
        {
            // The embedded controls are built in code and added to placeholder grids from the
            // XAML.
            var pcr = new QuoteAndPutCallRatioControl();
            QuoteAndPutCallGrid.Children.Add(pcr);
            var expDateControl = new ExpirationDateControl();
            // Each binding uses the view model as an explicit Source; NearFarDates is two-way so
            // choices made in the control are written back to the view model.
            expDateControl.SetBinding(ExpirationDateControl.CurrentStrategyProperty, new Binding { Source = _viewModel, Path = new PropertyPath("CurrentStrategy") });
            expDateControl.SetBinding(ExpirationDateControl.NearFarDatesProperty, new Binding { Source = _viewModel, Path = new PropertyPath("NearFarDates"), Mode = BindingMode.TwoWay });
            expDateControl.SetBinding(ExpirationDateControl.DisplaySymbolProperty, new Binding { Source = _viewModel, Path = new PropertyPath("SelectionSymbol") });
            expDateControl.SetBinding(ExpirationDateControl.ExpirationDatesProperty, new Binding { Source = _viewModel, Path = new PropertyPath("ExpirationDates") });
            expDateControl.SetBinding(ExpirationDateControl.CommandProperty, new Binding { Source = _viewModel, Path = new PropertyPath("ExpirationDatesChangedCommand") });
            // Tab handling on this control moves focus between the filter menus.
            expDateControl.KeyDown += OnExpirationDateControlKeyDown;
            ExpirationDateControlGrid.Children.Add(expDateControl);
            DrawerGrid.Children.Add(new DrawerControl());
            // Calling this again without the flag would add a second copy of each control to the
            // placeholder grids.
            _controlsLoaded = true;
        }
        
        /// <summary>
        /// Closes the view.
        /// </summary>
        private void CloseView()
        {
            // Detaches every handler the constructor attached, so the view model and grid stop
            // calling into this view.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            if (this.optionsChainGrid != null)
            {
                this.optionsChainGrid.Loaded -= OnOptionsChainGridLoaded;
                this.optionsChainGrid.MouseDoubleClick -= OnOptionsChainGridMouseDoubleClick;
            }

            this.Loaded -= OnOptionChainViewLoaded;
        }

        /// <summary>
        /// Handles the KeyDown event of the RadMenu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void RadMenu_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab, Return and Space open or collapse the menu; Left and Up both step backwards and
            // Right and Down both step forwards; any other key is tried as a shortcut.
            switch (e.Key)
            {
                case Key.Tab:
                case Key.Return:
                case Key.Space:
                    // Set before the menu opens so the next shortcut press skips a match at index
                    // 0.
                    _isFirstTimePress = true;
                    ShowRadMenu((RadMenu)sender, e);
                    break;

                case Key.Left:
                case Key.Up:
                    MoveMenuByArrowKey((RadMenu)sender, Key.Up);
                    break;

                case Key.Right:
                case Key.Down:
                    MoveMenuByArrowKey((RadMenu)sender, Key.Down);
                    break;

                default:
                    HandleMenuShortCut((RadMenu)sender, e);
                    break;
            }
        }

        /// <summary>
        /// Shows the rad menu.
        /// </summary>
        /// <param name="radMenu">The rad menu.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch general exception.")]
        private void ShowRadMenu(RadMenu radMenu, KeyEventArgs e)
        {
            try
            {
                // The container for the first item may not exist yet; without it there is nothing
                // to open or collapse.
                var menuItem = radMenu.ItemContainerGenerator.ContainerFromIndex(0) as RadMenuItem;
                if (menuItem == null)
                {
                    return;
                }

                // The automation peer lets the code open or collapse the menu item as if the user
                // had clicked it.
                var radMenuItemPeer = new RadMenuItemAutomationPeer(menuItem);
                if (radMenuItemPeer == null)
                {
                    return;
                }

               // Return or Space shows the menu and invokes its first item to open it.
               if (e.Key == Key.Return || e.Key == Key.Space)
                {
                    radMenu.Visibility = Visibility.Visible;
                    if ((radMenu != null) && (menuItem != null))
                    {
                        radMenuItemPeer.Invoke();
                    }
                }
                else if (e.Key == Key.Tab ||
                         (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.Shift))
                {
                    // Tab collapses the menu only when it is currently visible.
                    if ((radMenu != null) && (menuItem != null) && radMenu.Visibility == Visibility.Visible)
                    {
                        radMenuItemPeer.Collapse();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the menu by arrow key.
        /// </summary>
        /// <param name="radMenu">The rad menu.</param>
        /// <param name="keyPresed">The key presed.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not much further we can divide.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch general exception.")]
        private void MoveMenuByArrowKey(RadMenu radMenu, Key keyPresed)
        {
            try
            {
                // Only the sub items of the first top-level entry are navigated.
                var menuItem = radMenu.Items[0] as MenuItemData;
                if (menuItem == null)
                {
                    return;
                }

                // Moving up from index 0 wraps to the last item (with 4 items, 0 becomes 3);
                // moving down from 3 wraps to 0.
                if (Key.Up == keyPresed)
                {
                    _menuIndex--;
                    if (_menuIndex < 0)
                    {
                        _menuIndex = menuItem.Items.Count - 1;
                    }
                }
                else if (Key.Down == keyPresed)
                {
                    _menuIndex++;
                    if (_menuIndex >= menuItem.Items.Count)
                    {
                        _menuIndex = 0;
                    }
                }

                var subMenuItem = menuItem.Items[_menuIndex];
                // The newly selected item is clicked at once, so arrow keys apply a choice without
                // a further confirmation key.
                subMenuItem.OnClick();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the menu short cut.
        /// </summary>
        /// <param name="radMenu">The rad menu.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The method can not be further sub divided.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to catch general exception.")]
        private void HandleMenuShortCut(RadMenu radMenu, KeyEventArgs e)
        {
            //here _keyRepeat variable is used for moving to next item with the same shortcut, after each key press.

            try
            {
                // Digit keys map to their character (Key.D7 becomes '7') and letter keys to their
                // letter (Key.K becomes 'K'); any other key ends handling.
                char keyPressesd = ' ';

                //only letters and numbers are allowed
                if ((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9)
                {
                    keyPressesd = ((int)e.Key - (int)Key.D0).ToString()[0];
                }
                else if ((int)e.Key >= (int)Key.A && (int)e.Key <= (int)Key.Z)
                {
                    keyPressesd = e.Key.ToString()[0];
                }
                else
                {
                    return;
                }

                if (!char.IsLetterOrDigit(keyPressesd))
                {
                    return;
                }

                var menuItem = radMenu.Items[0] as MenuItemData;
                if (menuItem == null)
                {
                    return;
                }

                // Shortcuts are ignored while a custom strike filter item has a From or To strike
                // set.
                var customMenuData = menuItem.Items.OfType<StrikeFilterMenuItem>();
                if (customMenuData.Any(m => m.FilterType == StrikeFilter.Custom && (m.FromStrike != null || m.ToStrike != null)))
                {
                    return;
                }

                #region Logic of handle shortcuts

                // A different letter starts the search again from the first match; the same letter
                // keeps the count and moves on to the next match.
                if (_lastPressedKey != null && _lastPressedKey.ToUpper() != keyPressesd.ToString().ToUpper())
                {
                    _keyRepeat = 0;
                }

                // A local copy is consumed while skipping matches already visited, so _keyRepeat
                // itself changes only when an item is clicked.
                var repeatCount = _keyRepeat;
                int firstIndex = -1;
                bool itemFound = false;

                for (int index = 0; index < menuItem.Items.Count; index++)
                {
                    var subMenuItem = menuItem.Items[index];
                    if (subMenuItem == null)
                    {
                        continue;
                    }

                    string shortCut = string.Empty;

                    // The shortcut is the first character of the item text; texts shorter than two
                    // characters get an empty shortcut and never match.
                    if (subMenuItem.Text != null && subMenuItem.Text.Length > 1)
                    {
                        shortCut = subMenuItem.Text.Substring(0, 1);
                    }

                    if (shortCut.ToUpper() != keyPressesd.ToString().ToUpper())
                    {
                        continue;
                    }

                    _lastPressedKey = shortCut.ToUpper();

                    if (firstIndex == -1)
                    {
                        firstIndex = index;
                    }

                    // Skips matches already visited by earlier presses of the same letter.
                    if (repeatCount != 0)
                    {
                        repeatCount--;
                        continue;
                    }

                    itemFound = true;
                    // Right after the menu is opened, a match at index 0 is passed over; itemFound
                    // stays true, so the wrap-around below does not run.
                    if (index == 0 && _isFirstTimePress)
                    {
                        continue;
                    }

                    // Keeps _menuIndex in step so arrow keys continue from the item just picked.
                    _menuIndex = index;
                    subMenuItem.OnClick();
                    _isFirstTimePress = false;
                    _keyRepeat++;
                    break;
                }

                // Wraps to the first match when presses have gone past the last one. For example,
                // with items Near, Next and All, pressing N picks Near (count 1), then Next (count
                // 2), then wraps back to Near with the count reset to 1.
                if (!itemFound && firstIndex >= 0 && firstIndex < menuItem.Items.Count)
                {
                    var subMenuItem = menuItem.Items[firstIndex];
                    if (subMenuItem != null)
                    {
                        subMenuItem.OnClick();
                        _keyRepeat = 1;
                        _menuIndex = firstIndex;
                     }
                }

                #endregion Logic of  handleing shortcuts
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region _PRIVATE EVENT HANDLERS_

        /// <summary>
        /// Called when [view model property changed].
        /// </summary>
        /// <param name="sender">The src.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                switch (_viewModel.NeedViewAction)
                {
                    case ViewAction.Export:
                    case ViewAction.PrintFromHost:
                        // A print request from the host exports HTML, and a plain export request
                        // produces text.
                        var exportFormat = _viewModel.NeedViewAction == ViewAction.PrintFromHost
                                               ? ExportFormat.Html
                                               : ExportFormat.Text;
 
                        //temporarily restore the columns we don't care about for export
                        var columnWidth = optionsChainGrid.MinColumnWidth;
                        // Minimum width is cleared so the zero-width export columns stay at zero;
                        // the original minimum is restored after RemoveExportColumns, and the
                        // columns must be removed only after Export returns.
                        optionsChainGrid.MinColumnWidth = 0;
                        InsertExportColumns();
                        this.Export(exportFormat);
                        RemoveExportColumns();
                        optionsChainGrid.MinColumnWidth = columnWidth;
                        break;

                    case ViewAction.Close:
                        // Closing detaches every handler the view attached.
                        CloseView();
                        break;
                }
            }
            else if (e.PropertyName.Equals("SelectionSymbol"))
            {
                // Headers are shown once a symbol is selected, and the first selection also
                // creates the embedded controls.
                optionsChainGrid.ShowColumnHeaders = true;

                if (!_controlsLoaded)
                {
                    LoadUIControls();
                }
            }
            else if (e.PropertyName.Equals("WindowFocused"))
            {
                // Controls already loaded by a symbol selection are not created again here.
                if (!_controlsLoaded)
                {
                    // Do not load the control now because preferences service reports that the tool controls have been loaded.
                    // Instead wait until the user clicks the tool window then we will load it (up above).
                    if (_initialWindowFocus)
                    {
                        _initialWindowFocus = false;
                    }
                    else
                    {
                        LoadUIControls();
                    }
                }
            }
            else if (e.PropertyName.Equals("CurrentStrategy"))
            {
                // Far/near strategies use a fixed strike width of 117 and skip the leg-count rule.
                if (_viewModel.CurrentStrategy.IsFarNear())
                {
                    optionsChainGrid.Columns["StrikePrice"].Width = 117;
                    return;
                }

                var strikeColWidth = 0;

                // One or two legs give 65, three give 92 and four give 121; any other count leaves
                // the width at 0. For example, a three-leg strategy gets 92.
                switch (_viewModel.CurrentStrategy.GetLegCount())
                {
                    case 1:
                        strikeColWidth = 65;
                        break;

                    case 2:
                        strikeColWidth = 65;
                        break;

                    case 3:
                        strikeColWidth = 92;
                        break;

                    case 4:
                        strikeColWidth = 121;
                        break;
                }

                optionsChainGrid.Columns["StrikePrice"].Width = strikeColWidth;
            }
        }

        private void OnExpirationDateControlKeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Tab moves back to the first visible control among the adjusted toggle, the
            // offset filter and the volume/OI filter, otherwise to the strike filter; plain Tab
            // moves to the strategy filter.
            if (e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    if (_viewModel.IsAdjustedButtonVisible)
                    {
                        AdjustedToggle.Focus();
                    }
                    else if (_viewModel.IsOffsetFilterVisible)
                    {
                        OffsetFilterMenu.Focus();
                    }
                    else if (_viewModel.IsVolAndOIFilterVisible)
                    {
                        VolAndOIFilterMenu.Focus();
                    }
                    else
                    {
                        StrikeFilterMenu.Focus();
                    }
                }
                else
                {
                    this.StrategyFilterMenu.Focus();
                }
                // Marking the event handled stops the default focus traversal from overriding the
                // target chosen above.
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Gets the startup focus element.
        /// </summary>
        /// <value>The startup focus element.</value>
        public Control StartupFocusElement
        {
            // Same element that plain Tab from the expiration control moves to.
            get { return StrategyFilterMenu; }
        }

        private void optionsChainGrid_ElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            // Row events store the row item and cell events read it, so each cell is handled
            // against the most recently exported row.
            switch (e.Element)
            {
                //this is basically supposed to be setting the row binding (we already do this
                //for the whole grid) unless its a child grid
                //we store the value in this.currentItem and then use it in an ExportElement.Cell call
                case ExportElement.Row:
                    this._currentItem = e.Value as BaseOptionChainItemData;
                    break;

                //we need to process the cell item here to get the values that are in the datacomponent
                //here we should get only one cell value at a time 
                case ExportElement.Cell:
                    var clmn = e.Context as IOptionChainGridViewColumn;
                    // Cells from columns that are not option chain columns, or cells seen before
                    // any row, keep their exported value.
                    if ((clmn == null) || (this._currentItem == null))
                    {
                        return;
                    }

                    //some things don't export with bindings so we'll set up
                    //the symbol column seperately for each side
                    if (e.Format == ExportFormat.Html)
                    {
                        // In HTML output, leading dashes are removed from Symbol cells.
                        var rowHeader = (GridViewBoundColumnBase)e.Context;
                        if (rowHeader.Header.ToString().Equals("Symbol"))
                        {
                            //"Symbol" includes the dash in HTML format
                            //this is because of the dash column isn't being exported properly
                            e.Value = e.Value.ToString().TrimStart(new[] { '-' });
                        }
                    }

                    // Columns without an option side keep their value.
                    if (clmn.Side == OptionSide.None)
                    {
                        break;
                    }

                    // Primary columns read the first option side of the row, and all others read
                    // the second.
                    var sideData = clmn.Side == OptionSide.Primary
                                       ? this._currentItem.OptionSide
                                       : this._currentItem.OptionSecondSide;

                    // An invalid side exports as "--"; for example, a row whose primary side is
                    // invalid shows "--" in every primary-side cell.
                    if (!sideData.IsValid)
                    {
                        e.Value = "--";
                    }

                    break;
            }
        }

        private void optionsChainGrid_Sorting(object sender, GridViewSortingEventArgs e)
        {
            // Clicking a column that already has a sort descriptor flips its direction instead of
            // adding a new level.
            var existingDescriptor = optionsChainGrid.SortDescriptors
                                                     .OfType<ColumnSortDescriptor>()
                                                     .FirstOrDefault(desc => desc.Column == e.Column);

            if (existingDescriptor != null)
            {
                existingDescriptor.SortDirection = existingDescriptor.SortDirection != ListSortDirection.Ascending
                                                       ? ListSortDirection.Ascending
                                                       : ListSortDirection.Descending;
                // Cancelling stops the grid from applying its own sort on top of the change made
                // here.
                e.Cancel = true;
                return;
            }

            //keep only the first two sort levels before adding the new one
            for (var index = optionsChainGrid.SortDescriptors.Count - 1; index > 1; index--)
            {
                // Removing from the end down to index 2 keeps indexes 0 and 1; with four
                // descriptors, 3 and 2 go, and the new one becomes the third level.
                optionsChainGrid.SortDescriptors.RemoveAt(index);
            }

            // A newly added sort column always starts ascending.
            optionsChainGrid.SortDescriptors.Add(new ColumnSortDescriptor { Column = e.Column, SortDirection = ListSortDirection.Ascending });
            e.Cancel = true;
        }
    }
}
