/*
 * Lays out tool windows in a three-column grid: a left dock column, a scrollable center canvas and
 * a right dock column, and it also hands windows off to floating top-level windows. Windows enter
 * through AddWindow, or are placed when the container grid first loads, and each window's Location
 * decides whether it goes to the canvas, a side bar or a floating window. The canvas has no
 * ScrollViewer; instead, two template scroll bars move each window's Position, and the running
 * offset is kept in the two shift fields. Mouse handlers drag a canvas or docked window across all
 * three columns and, on release, dock it to a side bar or drop it on the center canvas. Stacking
 * order is kept in ZIndex bands: canvas windows are low, docked windows are offset by
 * SideBarsChildrenZIndex, and dragged windows by DragZIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The control template must supply these named parts. Each lookup in OnApplyTemplate uses an
    /// "as" cast, so a missing part leaves its field null rather than failing at lookup time.
    /// </summary>
    [TemplatePart(Name = ElementLeftSideBar, Type = typeof(Grid))]
    [TemplatePart(Name = ElementRightDropMarker, Type = typeof(Border))]
    [TemplatePart(Name = ElementHorizontalScrollBar, Type = typeof(ScrollBar))]
    [TemplatePart(Name = ElementVerticalScrollBar, Type = typeof(ScrollBar))]
    [TemplatePart(Name = ElementLeftDropMarker, Type = typeof(Border))]
    [TemplatePart(Name = ElementRightSideBar, Type = typeof(Grid))]
    [TemplatePart(Name = ElementLayoutRootGrid, Type = typeof(Grid))]
    [TemplatePart(Name = ElementContainerGrid, Type = typeof(Grid))]
    public class ToolWindowHost : ListBox, INotifyPropertyChanged
    {
        #region Template Parts

        private const string ElementLeftSideBar = "PART_LeftSideBar";
        private const string ElementRightSideBar = "PART_RightSideBar";
        private const string ElementHorizontalScrollBar = "PART_WindowCanvasHorizontalScrollBar";
        private const string ElementVerticalScrollBar = "PART_WindowCanvasVerticalScrollBar";
        private const string ElementLayoutRootGrid = "PART_LayoutRootGrid";
        private const string ElementContainerGrid = "PART_ContainerGrid";
        private const string ElementLeftDropMarker = "PART_LeftDropMarker";
        private const string ElementRightDropMarker = "PART_RightDropMarker";
        /// <summary>
        /// The collapse toggle buttons are looked up like the other parts but are not declared as
        /// TemplatePart attributes. Their ActualWidth sets the inner margin of a docked window in
        /// SnapToColumn.
        /// </summary>
        private const string ElementButtonLeft = "PART_ToggleButtonLeft";
        private const string ElementButtonRight = "PART_ToggleButtonRight";

        #endregion Template Parts

        #region Fields

        /// <summary>
        /// Cascade offsets for new canvas windows: the first candidate is (3,3), and each occupied
        /// slot moves the candidate 24 further along both axes. The floating cascade in
        /// GetNewFloatingWindowPosition reuses SubsequentOffset.
        /// </summary>
        private const double InitialOffset = 3.0;
        private const double SubsequentOffset = 24.0;
        private const double HorizontalScrollHeight = 12.0;
        /// <summary>
        /// Drop positions are rounded to multiples of this value, and it is also the gap between a
        /// docked window and its column edges.
        /// </summary>
        private const double WindowPixelSnap = 3.0;
        /// <summary>
        /// Scroll step, in pixels, for one mouse-wheel notch and for one auto-scroll step while a
        /// window is dragged past the top or bottom of the grid.
        /// </summary>
        private const double MouseWheelShiftValue = 40.0;

        /// <summary>
        /// Column indices inside ContainerGrid. Docked windows sit in column 0 or 2, canvas windows
        /// in column 1, and a dragged window spans all three.
        /// </summary>
        private const int LeftGrid = 0;
        private const int CenterGrid = 1;
        private const int RightGrid = 2;
        /// <summary>
        /// ZIndex bands. The scroll bars sit at 65435, a docked window's ZIndex is its normal index
        /// plus 65436, and a dragged window's is its normal index plus 65525. IsDragging treats any
        /// ZIndex of 65525 or more as "being dragged".
        /// </summary>
        private const int MAXZIndex = 65535;
        private const int SideBarsZIndex = MAXZIndex - 100; //65435
        private const int SideBarsChildrenZIndex = MAXZIndex - 99; //65436
        private const int DragZIndex = MAXZIndex - 10; //65525
        private const int MenuBarHeight = 20;
        private const double FloatingWindowXOffset = 100.0;
        private const double FloatingWindowYOffset = 100.0;
        /// <summary>
        /// Width subtracted in CalculateMinimizePoint when the minimize target point is worked out.
        /// </summary>
        private const double MinimizedWindowWidth = 56.0;

        /// <summary>
        /// Accepted values of SideBarPreference, matched by ShowSideBar. Any other string,
        /// including null, hides both side bars.
        /// </summary>
        private const string None = "None";
        private const string Left = "Left";
        private const string Right = "Right";
        private const string Both = "Both";

        /// <summary>
        /// A press only turns into a drag once the mouse has moved more than 4 pixels on either
        /// axis from the press point.
        /// </summary>
        private const double MinimumHorizontalDragDistance = 4.0;
        private const double MinimumVerticalDragDistance = 4.0;

        /// <summary>
        /// Gap used twice on each axis when the first floating window position is offset from the
        /// main window's origin.
        /// </summary>
        private const double BorderGap = 3.0;

        /// <summary>
        /// Set at the end of OnContainerGridLoaded and cleared on unload. Size-change handlers and
        /// AddWindow do layout work only while it is true, because before that the template parts
        /// and side bar columns are not wired up.
        /// </summary>
        private bool _isContainerGridLoaded;
        /// <summary>
        /// _isDragging is set once the drag threshold is passed. _isLeftMouseButtonPressed is set
        /// on mouse down over a non-floating window. Mouse up clears both.
        /// </summary>
        private bool _isDragging;
        private bool _isLeftMouseButtonPressed;
        /// <summary>
        /// Accumulated scroll offsets, each the sum of OldValue - NewValue over every scroll bar
        /// change. Scrolling right or down by 40 makes the shift 40 lower, so with the bars at rest
        /// the shift equals minus the bar value. Canvas content coordinates are found by
        /// subtracting the shift from a window's Position.
        /// </summary>
        private double _overallVerticalScrollShift;
        private double _overallHorizontalScrollShift;

        /// <summary>
        /// _previewDragMousePoint is the press position, used only for the drag threshold.
        /// _startDragMousePoint is the position where the drag actually began, and deltas in
        /// DuringDragging are measured from it.
        /// </summary>
        private Point _previewDragMousePoint;
        private Point _startDragMousePoint;

        /// <summary>
        /// Extent of the canvas content as worked out by GetTotalToolWindowSize. It drives the
        /// scroll bar ranges and the visibility and maximum properties.
        /// </summary>
        private Size _totalSize;

        /// <summary>
        /// Margin the dragged window had at drag start, in ContainerGrid coordinates. Each mouse
        /// move adds the mouse delta to it, rather than to the previous margin, so rounding errors
        /// don't build up.
        /// </summary>
        private Thickness _startDragOriginalMargin;

        /// <summary>
        /// Cached event argument instances, so raising PropertyChanged doesn't allocate new ones
        /// each time.
        /// </summary>
        private static PropertyChangedEventArgs VerticalScrollBarVisibilityChangedEventArgs = new PropertyChangedEventArgs("VerticalScrollBarVisibility");
        private static PropertyChangedEventArgs ViewportHeightChangedEventArgs = new PropertyChangedEventArgs("ViewportHeight");
        private static PropertyChangedEventArgs VerticalScrollMaximumChangedEventArgs = new PropertyChangedEventArgs("VerticalScrollMaximum");
        private static PropertyChangedEventArgs HorizontalScrollBarVisibilityChangedEventArgs = new PropertyChangedEventArgs("HorizontalScrollBarVisibility");
        private static PropertyChangedEventArgs ViewportWidthChangedEventArgs = new PropertyChangedEventArgs("ViewportWidth");
        private static PropertyChangedEventArgs HorizontalScrollMaximumChangedEventArgs = new PropertyChangedEventArgs("HorizontalScrollMaximum");
        private static PropertyChangedEventArgs PositionChangedEventArgs = new PropertyChangedEventArgs("Position");

        private Grid _layoutRootGrid;
        private ScrollBar _verticalScrollBar;
        private ScrollBar _horizontalScrollBar;

        /// <summary>
        /// Side bar whose drop indicator is currently shown during a drag, or null when the pointer
        /// is over the center.
        /// </summary>
        private DockWindowHost _lastHoverRegion;
        /// <summary>
        /// Delegates built in OnContainerGridLoaded that bind SnapToColumn to one side bar each.
        /// StopDrag calls them left first, then right.
        /// </summary>
        private Func<ATWindow, Point, bool> _snapToLeftColumn;

        private Func<ATWindow, Point, bool> _snapToRightColumn;
        /// <summary>
        /// Windows added as reused are kept in this set until their Loaded event. OnWindowLoaded
        /// then attaches drag handling for them, instead of the Initialize event doing it.
        /// </summary>
        private bool _recycledWindowInit;
        private readonly HashSet<ATWindow> _recycledWindows = new HashSet<ATWindow>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Backing list for ItemsSource and the list that every placement, scroll and Z-order loop
        /// walks. AddWindow appends to it and RemoveWindow takes windows out of it.
        /// </summary>
        public List<ATWindow> Windows { get; private set; }

        public Grid ContainerGrid { get; private set; }

        /// <summary>
        /// Largest ZIndex among windows whose Location is MainCanvas, or -1 when there are none. So
        /// "HighestToolZIndex + 1" gives 0 to the first canvas window. Docked and floating windows
        /// are ignored, so their large band offsets never raise this value.
        /// </summary>
        public int HighestToolZIndex
        {
            get
            {
                var mainCanvasWindows = Windows.Where(window => window.Location == ToolPlacement.MainCanvas);
                if (mainCanvasWindows != null &&
                    mainCanvasWindows.Count() > 0)
                {
                    return mainCanvasWindows.Select(window => window.ZIndex).Max();
                }

                return -1;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged through a local copy of the delegate, so a handler removed at
        /// the same moment doesn't cause a null call.
        /// </summary>
        private void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// While true, RemoveWindow skips the canvas relayout and refocus that normally follow
        /// removing a canvas window.
        /// </summary>
        public bool Deactivating { get; set; }

        /// <summary>
        /// Height of the whole container grid, or 0 before the template is applied.
        /// </summary>
        public double ViewportHeight
        {
            get
            {
                if (ContainerGrid == null)
                {
                    return 0;
                }

                return ContainerGrid.ActualHeight;
            }
        }

        /// <summary>
        /// Width of the center column only, not of the whole grid, so side bar widths are excluded
        /// from the horizontal extent comparison. Returns 0 before the template is applied.
        /// </summary>
        public double ViewportWidth
        {
            get
            {
                if (ContainerGrid == null)
                {
                    return 0;
                }

                return ContainerGrid.ColumnDefinitions[CenterGrid].ActualWidth;
            }
        }

        /// <summary>
        /// Same test that RefreshScrollBar uses to show or collapse the template's horizontal bar:
        /// shown only when the content extent is strictly wider than the center column.
        /// </summary>
        public Visibility HorizontalScrollBarVisibility
        {
            get
            {
                return _totalSize.Width > ViewportWidth
                   ? Visibility.Visible
                   : Visibility.Collapsed;
            }
        }

        public Visibility VerticalScrollBarVisibility
        {
            get
            {
                return _totalSize.Height > ViewportHeight
                   ? Visibility.Visible
                   : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Negative when the content is smaller than the viewport. In that case the bar is
        /// collapsed, so the value is not used for scrolling.
        /// </summary>
        public double HorizontalScrollMaximum
        {
            get
            {
                return _totalSize.Width - ViewportWidth;
            }
        }

        public double VerticalScrollMaximum
        {
            get
            {
                return _totalSize.Height - ViewportHeight;
            }
        }

        public DockWindowHost LeftSideBar { get; private set; }

        public DockWindowHost RightSideBar { get; private set; }

        public string SideBarPreference { get; set; }

        public bool IsLeftSideBarCollapsed { get; set; }

        public bool IsRightSideBarCollapsed { get; set; }

        #endregion Properties

        #region Construction

        /// <summary>
        /// Overriding DefaultStyleKey makes the control pick up its own default style and template
        /// instead of the ListBox one.
        /// </summary>
        static ToolWindowHost()
        {
            // The template with the side bars and canvas parts is in Themes/Generic.xaml.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolWindowHost), new FrameworkPropertyMetadata(typeof(ToolWindowHost)));
        }

        /// <summary>
        /// Side bar hosts are created here, before any template exists; they only get their
        /// regions, buttons and columns in OnApplyTemplate and OnContainerGridLoaded. ItemsSource
        /// is pointed at the same Windows list that the host manages.
        /// </summary>
        public ToolWindowHost()
        {
            Windows = new List<ATWindow>();
            LeftSideBar = new DockWindowHost();
            RightSideBar = new DockWindowHost();
            ItemsSource = Windows;
            Deactivating = false;
            // Use a single-item selection mode.
            SelectionMode = SelectionMode.Single;
        }

        #endregion Construction

        #region Override

        /// <summary>
        /// Binds the template parts to the fields and side bar hosts, and shares ContainerGrid with
        /// both side bars. Event wiring waits for the grid's Loaded event, because it needs the
        /// scroll bars and columns to be laid out. ContainerGrid is dereferenced directly here, so
        /// the template has to contain PART_ContainerGrid.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            LeftSideBar.DockRegion = GetTemplateChild(ElementLeftSideBar) as FrameworkElement;
            RightSideBar.DockRegion = GetTemplateChild(ElementRightSideBar) as FrameworkElement;

            _horizontalScrollBar = GetTemplateChild(ElementHorizontalScrollBar) as ScrollBar;
            _verticalScrollBar = GetTemplateChild(ElementVerticalScrollBar) as ScrollBar;

            _layoutRootGrid = GetTemplateChild(ElementLayoutRootGrid) as Grid;
            ContainerGrid = GetTemplateChild(ElementContainerGrid) as Grid;
            LeftSideBar.DropIndicator = GetTemplateChild(ElementLeftDropMarker) as Border;
            RightSideBar.DropIndicator = GetTemplateChild(ElementRightDropMarker) as Border;
            LeftSideBar.CollapseButton = GetTemplateChild(ElementButtonLeft) as ToggleButton;
            RightSideBar.CollapseButton = GetTemplateChild(ElementButtonRight) as ToggleButton;

            LeftSideBar.ContainerGrid = ContainerGrid;
            RightSideBar.ContainerGrid = ContainerGrid;

            ContainerGrid.Loaded += OnContainerGridLoaded;
            ContainerGrid.Unloaded += OnContainerGridUnLoaded;
        }

        /// <summary>
        /// First-load setup. It detaches itself, hooks the mouse, size and scroll handlers, raises
        /// the scroll bars into the side bar band, builds the snap delegates, initializes both side
        /// bars and applies SideBarPreference. It then places each window that was added before
        /// loading, according to its Location. A docked window is placed only if its side bar
        /// region is visible, and it gets its ZIndex moved into the docked band. Finally the top
        /// canvas window gets focus, the extent and scroll bars are computed, and the loaded flag
        /// is set.
        /// </summary>
        private void OnContainerGridLoaded(object sender, RoutedEventArgs e)
        {
            ContainerGrid.Loaded -= OnContainerGridLoaded;

            ContainerGrid.MouseLeftButtonDown += OnContainerGridMouseLeftButtonDown;
            ContainerGrid.MouseWheel += OnContainerGridMouseWheel;
            ContainerGrid.SizeChanged += OnContainerGridSizeChanged;

            Panel.SetZIndex(_horizontalScrollBar, SideBarsZIndex);
            Panel.SetZIndex(_verticalScrollBar, SideBarsZIndex);

            _horizontalScrollBar.ValueChanged += OnHorizontalScrollBarValueChanged;
            _verticalScrollBar.ValueChanged += OnVerticalScrollBarValueChanged;

            LeftSideBar.ColumnId = LeftGrid;

            RightSideBar.ColumnId = RightGrid;

            _snapToLeftColumn = (window, windowPosition) =>
            {
                return SnapToColumn(window, windowPosition, LeftSideBar);
            };
            _snapToRightColumn = (window, windowPosition) =>
            {
                return SnapToColumn(window, windowPosition, RightSideBar);
            };

            LeftSideBar.Initialize();
            RightSideBar.Initialize();

            LeftSideBar.SizeChanged += OnLeftSideBarSizeChanged;
            RightSideBar.SizeChanged += OnRightSideBarSizeChanged;

            ShowSideBar();

            if (Windows.Count > 0)
            {
                foreach (ATWindow window in Windows)
                {
                    if (window.Location == ToolPlacement.Floating)
                    {
                        window.Float(window.Position);
                    }
                    else if (window.Location == ToolPlacement.MainCanvas)
                    {
                        AddToMainGrid(window);
                    }
                    else if (window.Location == ToolPlacement.LeftDock)
                    {
                        if (LeftSideBar != null && LeftSideBar.DockRegion.Visibility == Visibility.Visible)
                        {
                            window.ZIndex = GetDockedZIndex(window.ZIndex);

                            LeftSideBar.AddToolsToSideBars(window);
                        }
                    }
                    else if (window.Location == ToolPlacement.RightDock)
                    {
                        if (RightSideBar != null && RightSideBar.DockRegion.Visibility == Visibility.Visible)
                        {
                            window.ZIndex = GetDockedZIndex(window.ZIndex);

                            RightSideBar.AddToolsToSideBars(window);
                        }
                    }
                }

                var mainCanvasWindows = Windows.Where(window => window.IsInMainCanvas);
                int highestIndex = HighestToolZIndex;
                if (mainCanvasWindows != null &&
                    mainCanvasWindows.Count() > 0)
                {
                    var topWindow = mainCanvasWindows.Where(win => win.ZIndex == highestIndex).FirstOrDefault();
                    if (topWindow != null)
                    {
                        topWindow.FocusContent();
                    }
                }
            }

            AdjustCenterGrid();

            _isContainerGridLoaded = true;
        }

        /// <summary>
        /// Side bar size changes alter the content height through TotalHeight, so the extent and
        /// scroll bars are recomputed. This is done only once loading has completed.
        /// </summary>
        private void OnLeftSideBarSizeChanged(object sender, EventArgs e)
        {
            if (_isContainerGridLoaded)
            {
                AdjustCenterGrid();
            }
        }

        private void OnRightSideBarSizeChanged(object sender, EventArgs e)
        {
            if (_isContainerGridLoaded)
            {
                AdjustCenterGrid();
            }
        }

        /// <summary>
        /// A new grid size changes ViewportWidth and ViewportHeight, and with them the scroll
        /// ranges and the size given to maximized windows.
        /// </summary>
        private void OnContainerGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isContainerGridLoaded)
            {
                AdjustCenterGrid();
            }
        }

        /// <summary>
        /// Removes the handlers that OnContainerGridLoaded attached and clears the loaded flag, so
        /// later size and add events do no layout work.
        /// </summary>
        private void OnContainerGridUnLoaded(object sender, RoutedEventArgs e)
        {
            ContainerGrid.Loaded -= OnContainerGridUnLoaded;

            ContainerGrid.MouseWheel -= OnContainerGridMouseWheel;
            ContainerGrid.MouseLeftButtonDown -= OnContainerGridMouseLeftButtonDown;
            ContainerGrid.SizeChanged -= OnContainerGridSizeChanged;

            LeftSideBar.SizeChanged -= OnLeftSideBarSizeChanged;
            RightSideBar.SizeChanged -= OnRightSideBarSizeChanged;

            _horizontalScrollBar.ValueChanged -= OnHorizontalScrollBarValueChanged;
            _verticalScrollBar.ValueChanged -= OnVerticalScrollBarValueChanged;

            _isContainerGridLoaded = false;
        }

        /// <summary>
        /// A left click that reaches the container grid unselects every window and clears
        /// SelectedItem.
        /// </summary>
        void OnContainerGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (ATWindow window in Windows)
            {
                window.Unselect();
            }
            SelectedItem = null;
        }

        /// <summary>
        /// Any item that needs a generated container gets a new ATWindow rather than a ListBoxItem.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ATWindow();
        }

        /// <summary>
        /// Arrow keys are marked handled before the base ListBox handler runs. As a routed event, a
        /// handled KeyDown no longer reaches ordinary handlers further up the tree.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Left)
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }


        #endregion Override

        #region Public Methods

        /// <summary>
        /// Registers a window's events and, if the grid is loaded, places it by Location. Otherwise
        /// OnContainerGridLoaded places it later. A new floating window gets the next free cascade
        /// slot on screen, while an existing one keeps its Position. A new canvas window is placed
        /// first and then given the top ZIndex and a cascade position; because it is not yet in
        /// Windows, it doesn't count against itself in HighestToolZIndex or GetNewWindowPosition.
        /// The window is appended to Windows last in every case.
        /// </summary>
        public void AddWindow(ATWindow window, bool newWindow, bool reusedWindow = false)
        {
            _recycledWindowInit = reusedWindow;
            if (reusedWindow) { _recycledWindows.Add(window); }

            window.Loaded += OnWindowLoaded;
            // Reused windows get their drag handlers when they are loaded, through
            // _recycledWindows, instead of through the Initialize event.
            if (!_recycledWindowInit) { window.Initialize += OnWindowInitialized; }
            window.Closed += OnWindowClosed;
            window.Selected += OnWindowSelected;
            window.Maximizing += OnWindowMaximizing;
            window.SizeOrPositionChanged += OnWindowSizeOrPositionChanged;
            window.ToggleFloating += OnToggleFloating;

            if (_isContainerGridLoaded)
            {
                if (window.Location == ToolPlacement.Floating)
                {
                    var position = newWindow ? GetNewFloatingWindowPosition() : window.Position;
                    window.Float(position);
                }
                else if (window.Location == ToolPlacement.MainCanvas)
                {
                    AddToMainGrid(window);
                    if (newWindow)
                    {
                        window.ZIndex = HighestToolZIndex + 1;
                        window.Position = GetNewWindowPosition();
                    }
                }
                else if (window.Location == ToolPlacement.LeftDock)
                {
                    if (LeftSideBar != null && LeftSideBar.DockRegion.Visibility == Visibility.Visible)
                    {
                        window.ZIndex = GetDockedZIndex(window.ZIndex);
                        LeftSideBar.AddToolsToSideBars(window);
                    }
                }
                else if (window.Location == ToolPlacement.RightDock)
                {
                    if (RightSideBar != null && RightSideBar.DockRegion.Visibility == Visibility.Visible)
                    {
                        window.ZIndex = GetDockedZIndex(window.ZIndex);
                        RightSideBar.AddToolsToSideBars(window);
                    }
                }
            }

            Windows.Add(window);
        }

        /// <summary>
        /// Does nothing for windows not in Windows. Drag handlers are removed first. A floating
        /// window is taken out of its floating panel before its floating window is closed. A docked
        /// or canvas window is undocked from its side bar if needed and taken out of the container
        /// grid. After the list removal, a window that IsInMainCanvas reports as on the canvas
        /// triggers a relayout and focuses the new top window.
        /// </summary>
        private void RemoveWindow(ATWindow windowToRemove)
        {
            if (Windows.Contains(windowToRemove))
            {
                RemoveDragBehavior(windowToRemove);

                if (windowToRemove.Location == ToolPlacement.Floating)
                {
                    // First, remove window from the floating collection.
                    Panel floatingPanel = windowToRemove.FloatingPanel;
                    floatingPanel.Children.Remove(windowToRemove);

                    // Then close it.
                    windowToRemove.FloatingWindow.Close();
                }
                else
                {
                    if (windowToRemove.Location == ToolPlacement.LeftDock)
                    {
                        LeftSideBar.UndockTool(windowToRemove);
                    }
                    else if (windowToRemove.Location == ToolPlacement.RightDock)
                    {
                        RightSideBar.UndockTool(windowToRemove);
                    }

                    // Remove the window from the grid.
                    ContainerGrid.Children.Remove(windowToRemove);
                }

                Windows.Remove(windowToRemove);
                if (windowToRemove.IsInMainCanvas && !Deactivating)
                {
                    AdjustCenterGrid();
                    FocusTopWindow();
                }
            }
        }

        /// <summary>
        /// Puts the window into the center column and turns its Position into a top/left margin.
        /// Coordinates are clamped so that X and Y are not below the current scroll shifts, which
        /// keeps the window from starting left of or above the content origin. For example, with a
        /// vertical shift of -80, a Position.Y of -120 is raised to -80. The clamped values are
        /// written back to Position.
        /// </summary>
        public void AddToMainGrid(ATWindow window)
        {
            ContainerGrid.Children.Add(window);

            window.Location = ToolPlacement.MainCanvas;

            var margin = window.Margin;
            Point position = window.Position;

            margin.Left = position.X;
            margin.Top = window.Position.Y;
            margin.Bottom = 0.0;
            margin.Right = 0.0;

            if (margin.Left < _overallHorizontalScrollShift)
            {
                margin.Left = _overallHorizontalScrollShift;
            }

            margin.Right = 0.0;

            if (margin.Top < _overallVerticalScrollShift)
            {
                margin.Top = _overallVerticalScrollShift;
            }
            window.Position = new Point(margin.Left, margin.Top);

            window.HorizontalAlignment = HorizontalAlignment.Left;
            window.VerticalAlignment = VerticalAlignment.Top;

            Grid.SetColumn(window, CenterGrid);
            Grid.SetColumnSpan(window, 1);
        }

        /// <summary>
        /// Delegates to the window's own CloseWindow and returns its result. Removal from the host
        /// then follows through the Closed event handler.
        /// </summary>
        public bool CloseWindow(ATWindow windowToRemove)
        {
            return windowToRemove.CloseWindow();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Finds a cascade slot for a canvas window. It starts at (3,3), and whenever a visible,
        /// non-maximized canvas window sits exactly on the candidate, it moves 24 along both axes
        /// and rescans the whole list. For example, windows at (3,3) and (27,27) lead to (51,51),
        /// whatever their order in the list. Each step moves the candidate to a strictly larger
        /// value, so the loop ends once no window matches exactly.
        /// </summary>
        private Point GetNewWindowPosition()
        {
            double newVal = InitialOffset;
            int j = 0;

            if (Windows != null && Windows.Count > 0)
            {
                while (j < Windows.Count)
                {
                    if (Windows[j].Position.X == newVal &&
                        Windows[j].Position.Y == newVal &&
                        !Windows[j].IsMinimized &&
                        !Windows[j].IsMaximized &&
                        Windows[j].Location == ToolPlacement.MainCanvas)
                    {
                        newVal += SubsequentOffset;
                        j = 0;
                    }
                    else
                    {
                        j++;
                    }
                }
            }

            return new Point(newVal, newVal);
        }

        /// <summary>
        /// Raises a canvas window to the top while keeping the canvas indices packed. Every canvas
        /// window above it moves down by one, and it takes the old highest value. For example,
        /// indices 0,1,2,3 with the window at 1 become: the windows at 2 and 3 drop to 1 and 2, and
        /// the window becomes 3. Windows that are not on the canvas are left unchanged.
        /// </summary>
        public void BringWindowToFront(ATWindow window)
        {
            // Bring this window to the front if it is located in the main canvas and is not already at the highest index.
            if (window.Location == ToolPlacement.MainCanvas)
            {
                // Get the ZIndex of the top window in the main canvas.
                var windowZIndex = window.ZIndex;
                int highestIndex = HighestToolZIndex;
                if (windowZIndex != highestIndex)
                {
                    Windows.Where(win => (win.Location == ToolPlacement.MainCanvas) && (win.ZIndex > windowZIndex))
                            .ToList().ForEach(win => win.ZIndex = win.ZIndex - 1);

                    // Bring this window to the front.
                    window.ZIndex = highestIndex;
                }
            }
        }

        /// <summary>
        /// Gives content focus to the canvas window with the highest ZIndex, if there is any canvas
        /// window.
        /// </summary>
        private void FocusTopWindow()
        {
            var mainCanvasWindows = Windows.Where(window => window.IsInMainCanvas);
            int highestIndex = HighestToolZIndex;
            if (mainCanvasWindows != null &&
                mainCanvasWindows.Count() > 0)
            {
                var topWindow = mainCanvasWindows.Where(win => win.ZIndex == highestIndex).FirstOrDefault();
                if (topWindow != null)
                {
                    topWindow.FocusContent();
                }
            }
        }

        /// <summary>
        /// One-shot handler: drag handling is attached the first time a non-reused window raises
        /// Initialize, and then the handler removes itself.
        /// </summary>
        private void OnWindowInitialized(object sender, EventArgs e)
        {
            var window = sender as ATWindow;
            if (window != null)
            {
                window.Initialize -= OnWindowInitialized;
                AddDragBehavior(window);
            }
        }

        /// <summary>
        /// One-shot handler. For a window registered as reused, removing it from the set both
        /// confirms it was reused and attaches drag handling. Every loaded window then triggers a
        /// relayout, because its size now counts toward the content extent.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var window = sender as ATWindow;
            if (window != null)
            {
                window.Loaded -= OnWindowLoaded;
                if (_recycledWindows.Remove(window))
                {
                    AddDragBehavior(window);
                    _recycledWindowInit = false;
                }
                AdjustCenterGrid();
            }
        }

        /// <summary>
        /// Keeps selection single: the selected window comes to the front, every other window is
        /// unselected, and SelectedItem is set to the sender.
        /// </summary>
        private void OnWindowSelected(object sender, RoutedEventArgs e)
        {
            if (sender is ATWindow)
            {
                ATWindow window = sender as ATWindow;
                BringWindowToFront(window);

                foreach (ATWindow childWindow in Windows)
                {
                    if (!childWindow.Equals(window))
                    {
                        childWindow.Unselect();
                    }
                }
                SelectedItem = sender as ATWindow;
            }
        }

        /// <summary>
        /// Clears the selection if the closing window held it, removes the handlers this host
        /// attached, cleans up the floating window of a floating window, and removes the window.
        /// The relayout at the end runs even when the sender is not an ATWindow.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            if (sender is ATWindow)
            {
                var window = sender as ATWindow;
                if (window.IsSelected)
                {
                    window.Unselect();
                    ClearValue(Selector.SelectedItemProperty);
                }
                window.Closed -= OnWindowClosed;
                window.Selected -= OnWindowSelected;
                window.Maximizing -= OnWindowMaximizing;
                window.SizeOrPositionChanged -= OnWindowSizeOrPositionChanged;
                window.ToggleFloating -= OnToggleFloating;

                if (window.IsFloating)
                {
                    window.FloatingWindow.CleanUp();
                }

                RemoveWindow(window);
            }

            AdjustCenterGrid();
        }

        private void OnWindowSizeOrPositionChanged(object sender, EventArgs e)
        {
            AdjustCenterGrid();
        }

        /// <summary>
        /// The relayout sequence used after any size, position, scroll range or membership change.
        /// Order matters: the extent is computed first, the scroll bars are then sized from it, and
        /// finally canvas windows receive the viewport size.
        /// </summary>
        private void AdjustCenterGrid()
        {
            _totalSize = GetTotalToolWindowSize();
            RefreshScrollBar();
            ResizeAllMaxChildrenToParent();
        }

        /// <summary>
        /// Sets each bar's range to the part of the content that is outside the viewport, and its
        /// ViewportSize to the visible length. A bar is collapsed when everything fits, and its
        /// Value is then reset to 0. That reset goes through the ValueChanged handlers, which shift
        /// the windows back by the amount that was scrolled. The horizontal shift is also cleared
        /// when the content fits the center column.
        /// </summary>
        private void RefreshScrollBar()
        { 
            _horizontalScrollBar.Minimum = 0;
            _horizontalScrollBar.Maximum = _totalSize.Width - ViewportWidth;
            _horizontalScrollBar.ViewportSize = ViewportWidth;
            _horizontalScrollBar.Visibility = _totalSize.Width > ViewportWidth
                ? Visibility.Visible
                : Visibility.Collapsed;

            if (_horizontalScrollBar.Visibility == Visibility.Collapsed)
            {
                _horizontalScrollBar.Value = 0;
            }

            if (_totalSize.Width <= ViewportWidth)
            {
                _overallHorizontalScrollShift = 0;
            }

            _verticalScrollBar.Minimum = 0;
            _verticalScrollBar.Maximum = _totalSize.Height - ViewportHeight;
            _verticalScrollBar.ViewportSize = ViewportHeight;
            _verticalScrollBar.Visibility = _totalSize.Height > ViewportHeight
                ? Visibility.Visible
                : Visibility.Collapsed;

            if (_verticalScrollBar.Visibility == Visibility.Collapsed)
            {
                _verticalScrollBar.Value = 0;
            }
        }

        /// <summary>
        /// Computes the canvas content extent in unscrolled coordinates: for each visible,
        /// non-maximized canvas window, the furthest right and bottom edge after subtracting the
        /// scroll shift. For example, with a horizontal shift of -40, a window at X 460 and width
        /// 300 reaches 460 + 300 + 40 = 800. Each window's minimize point is refreshed on the way
        /// through.
        /// </summary>
        private Size GetTotalToolWindowSize()
        {
            Size resultSize = new Size();
            foreach (ATWindow window in Windows)
            {
                CalculateMinimizePoint(window);

                if (!window.IsMaximized && !window.IsMinimized &&
                    window.Location == ToolPlacement.MainCanvas)
                {
                    double maxWidth = window.Position.X + window.ToolSize.Width - _overallHorizontalScrollShift;
                    double maxHeight = window.Position.Y + window.ToolSize.Height - _overallVerticalScrollShift;

                    if (resultSize.Width < maxWidth)
                    {
                        resultSize.Width = maxWidth;
                    }

                    if (resultSize.Height < maxHeight)
                    {
                        resultSize.Height = maxHeight;
                    }
                }
                else if (window.IsMaximized && !window.IsMinimized && window.Location == ToolPlacement.MainCanvas)
                {
                     resultSize = new Size(ViewportWidth, ViewportHeight); 
                    break;
                } 
            }

            // Docked tools can stack taller than the canvas content, so a visible side bar's
            // TotalHeight raises the height that the vertical bar has to cover.
            if (LeftSideBar != null &&
                LeftSideBar.Visibility == Visibility.Visible &&
                resultSize.Height < LeftSideBar.TotalHeight)
            {
                resultSize.Height = LeftSideBar.TotalHeight;
            }

            if (RightSideBar != null &&
                RightSideBar.Visibility == Visibility.Visible &&
                resultSize.Height < RightSideBar.TotalHeight)
            {
                resultSize.Height = RightSideBar.TotalHeight;
            }

            // When a horizontal bar will show, its height is added to the extent, so the vertical
            // range can scroll the bottom row out from under the bar.
            if (resultSize.Width > ViewportWidth)
            {
                resultSize.Height += _horizontalScrollBar.ActualHeight;
            }

            return resultSize;
        }

        /// <summary>
        /// Scrolling right by 40 gives a shift of -40. Each canvas window that is neither maximized
        /// nor being dragged is moved left by 40, and the total is added to the horizontal shift.
        /// Docked columns are not affected by horizontal scrolling.
        /// </summary>
        private void OnHorizontalScrollBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var shiftedHorizontal = e.OldValue - e.NewValue;
            _overallHorizontalScrollShift += shiftedHorizontal;

            foreach (ATWindow window in Windows)
            {
                if (window.Location == ToolPlacement.MainCanvas &&
                    !window.IsMaximized &&
                    !IsDragging(window.ZIndex))
                {
                    window.Position = new Point(window.Position.X + shiftedHorizontal, window.Position.Y);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Same scheme as the horizontal handler, but it skips events with no change. It moves
        /// every non-floating window, including docked ones, and then passes the total shift to
        /// both side bars so their own content follows.
        /// </summary>
        private void OnVerticalScrollBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.OldValue == e.NewValue)
            {
                return;
            }
            
            var shiftedVertical = e.OldValue - e.NewValue;
            _overallVerticalScrollShift += shiftedVertical;

            foreach (ATWindow window in Windows)
            {
                // Only canvas windows needs to be adjusted.
                if (window.Location != ToolPlacement.Floating &&
                    !window.IsMaximized &&
                    !IsDragging(window.ZIndex))
                {
                    window.Position = new Point(window.Position.X, window.Position.Y + shiftedVertical);
                }
            }

            LeftSideBar.ShiftScroll(_overallVerticalScrollShift);
            RightSideBar.ShiftScroll(_overallVerticalScrollShift);
            e.Handled = true;
        }

        /// <summary>
        /// A negative wheel delta (scrolling down) increases the vertical value by 40, and a
        /// positive one decreases it. The scroll bar keeps the value within its minimum and
        /// maximum, and the ValueChanged handler does the actual moving.
        /// </summary>
        private void OnContainerGridMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta < 0)
            {
                _verticalScrollBar.Value = _verticalScrollBar.Value + MouseWheelShiftValue;
            }
            else
            {
                _verticalScrollBar.Value = _verticalScrollBar.Value - MouseWheelShiftValue;
            }
        }

        /// <summary>
        /// The zoom level argument is not used; a zoom change only triggers a relayout, because
        /// windows' rendered sizes may have changed.
        /// </summary>
        public void ZoomLevelChanged(double zoomLevel)
        {
            AdjustCenterGrid();
        }

        /// <summary>
        /// Turns a viewport-relative position into a canvas content position by removing the scroll
        /// shift. For example, with a shift of -40, a window at X 20 is at content X 60.
        /// </summary>
        public Point GetAbsolutePosition(Point relativePosition)
        {
            return new Point(relativePosition.X - _overallHorizontalScrollShift,
                             relativePosition.Y - _overallVerticalScrollShift);
        }

        /// <summary>
        /// Scrolls the minimum amount needed to show a window, and returns whether either bar
        /// moved. Right and bottom overflow are fixed first, by aligning the window's far edge with
        /// the viewport. Left and top alignment then win whenever the window starts before the
        /// viewport, or when the new target would cut off its near edge, so a window larger than
        /// the viewport shows its top-left corner. Targets below 0 are clamped to 0, and a bar is
        /// changed only if it is visible, its value differs and the target is not NaN.
        /// </summary>
        public bool BringWindowToView(ATWindow window)
        {

            Point viewportPosition = GetAbsolutePosition(window.Position);
            Rect windowRect = new Rect(viewportPosition.X, viewportPosition.Y, window.Width, window.Height);
            Rect viewportRect = new Rect(-_overallHorizontalScrollShift, -_overallVerticalScrollShift, ViewportWidth, ViewportHeight);
            // The bottom target includes the horizontal bar's height only for canvas windows,
            // because that bar overlays the canvas area.
            double horizontalScrollBarOccupiedHeight = _horizontalScrollBar.Visibility == Visibility.Visible && window.Location == ToolPlacement.MainCanvas
                ? _horizontalScrollBar.ActualHeight
                : 0;

            var targetHorizontalValue = _horizontalScrollBar.Value;
            var targetVerticalValue = _verticalScrollBar.Value;

            if (windowRect.Right > viewportRect.Right)
            {
                targetHorizontalValue = windowRect.Right - ViewportWidth;
            }

            if (windowRect.Bottom > viewportRect.Bottom)
            {
                targetVerticalValue = windowRect.Bottom - ViewportHeight + horizontalScrollBarOccupiedHeight;
            }

            if (windowRect.Left < viewportRect.Left || targetHorizontalValue > windowRect.Left)
            {
                targetHorizontalValue = windowRect.Left;
            }

            if (windowRect.Top < viewportRect.Top || targetVerticalValue > windowRect.Top)
            {
                targetVerticalValue = windowRect.Top;
            }

            if (targetHorizontalValue < 0)
            {
                targetHorizontalValue = 0;
            }

            if (targetVerticalValue < 0)
            {
                targetVerticalValue = 0;
            }

            bool scrolled = false;
            if (_horizontalScrollBar.Visibility == Visibility.Visible &&
                _horizontalScrollBar.Value != targetHorizontalValue && !Double.IsNaN(targetHorizontalValue))
            {
                _horizontalScrollBar.Value = targetHorizontalValue;
                scrolled = true;
            }

            if (_verticalScrollBar.Visibility == Visibility.Visible &&
                _verticalScrollBar.Value != targetVerticalValue && !Double.IsNaN(targetVerticalValue))
            {
                _verticalScrollBar.Value = targetVerticalValue;
                scrolled = true;
            }

            return scrolled;
        }

        /// <summary>
        /// Gives each canvas window the current viewport size as its parent size, and resizes
        /// maximized canvas windows to fill the viewport. Returns whether any maximized canvas
        /// window was found.
        /// </summary>
        private bool ResizeAllMaxChildrenToParent()
        {
            bool hasMaximized = false;
            Size viewportSize = new Size(ViewportWidth, ViewportHeight);

            foreach (var window in Windows)
            {
                // For canvas windows, its parent size is the view port size; for floating windows, its parent
                // size is the screen size. If we draw them on the same canvas, we would have to determine
                // their parent size separately although the set value will be the same. Also, when parent
                // size is set, the ratio size is consistent since the set value is the same. Parent size for
                // floating windows does not change.
                if (window.Location == ToolPlacement.MainCanvas)
                {
                    window.ParentSize = viewportSize;

                    if (window.IsMaximized)
                    {
                        window.ToolSize = viewportSize;
                        hasMaximized = true;
                    }
                }
            }
            return hasMaximized;
        }

        /// <summary>
        /// A maximizing window is raised to the top of the canvas before it maximizes. The relayout
        /// that follows makes the extent equal to the viewport.
        /// </summary>
        private void OnWindowMaximizing(object sender, EventArgs e)
        {
            if (sender is ATWindow)
            {
                BringWindowToFront(sender as ATWindow);
                (sender as ATWindow).MaximizeWindow();
                AdjustCenterGrid();
            }
        }

        /// <summary>
        /// Stores in the window a point equal to the target (ContainerGrid width + left column
        /// width - 56, ViewportHeight) minus the window's center. For example, with a grid width of
        /// 1000, a left column of 200, a window at (100,50) and a tool size of 300x200, the result
        /// is (1000 + 200 - 250 - 56, 600 - 150) = (894, 450) for a viewport height of 600.
        /// </summary>
        public void CalculateMinimizePoint(ATWindow window)
        {
            double leftSideBarWidth = ContainerGrid.ColumnDefinitions[LeftGrid].ActualWidth;

            window.MinimizePoint = new Point(
                ContainerGrid.ActualWidth + leftSideBarWidth - (window.Position.X + window.ToolSize.Width / 2) -
                MinimizedWindowWidth,
                ViewportHeight - (window.Position.Y + window.ToolSize.Height / 2));
        }

        /// <summary>
        /// A minimized window is restored first. The branch follows the window's Location at the
        /// time of the event. MainCanvas re-embeds the window on the canvas, on top of the others
        /// and at a fresh cascade slot. Floating takes the window out of the grid and its previous
        /// side bar, then floats it offset from its current place on screen.
        /// </summary>
        private void OnToggleFloating(object sender, EventArgs e)
        {
            ATWindow window = sender as ATWindow;
            if (window != null)
            {
                if (window.IsMinimized)
                {
                    window.IsMinimized = false;
                }

                if (window.Location == ToolPlacement.MainCanvas)
                {
                    window.Dock();
                    AddToMainGrid(window);
                    window.ZIndex = HighestToolZIndex + 1;
                    window.Position = GetNewWindowPosition();
                }
                else if (window.Location == ToolPlacement.Floating)
                {
                    ContainerGrid.Children.Remove(window);

                    if (window.PreviousLocation == ToolPlacement.LeftDock)
                    {
                        LeftSideBar.UndockTool(window);
                    }
                    else if (window.PreviousLocation == ToolPlacement.RightDock)
                    {
                        RightSideBar.UndockTool(window);
                    }

                    Point floatingPosition = GetFloatingWindowPosition(window);
                    window.Float(floatingPosition);
                }
            }
        }

        /// <summary>
        /// Converts a point in the main window to screen coordinates. While the main window is
        /// minimized, PointToScreen would not give a useful on-screen position, so the restored
        /// bounds' top-left is used instead and the point argument is ignored.
        /// </summary>
        private Point GetMainWindowPoint(Point referencePoint)
        {
            // convert position to main window coordinates
            Point floatPosition = new Point(0.0, 0.0);

            if (Application.Current.MainWindow.WindowState != WindowState.Minimized)
            {
                floatPosition = Application.Current.MainWindow.PointToScreen(referencePoint);
            }
            else
            {
                floatPosition = Application.Current.MainWindow.RestoreBounds.Location;
            }

            return floatPosition;
        }

        /// <summary>
        /// Cascade for new floating windows, using screen coordinates. It starts just inside the
        /// main window's client area, below its border, caption and menu bar. Whenever a visible,
        /// non-maximized floating window's top-left matches the candidate exactly, the candidate
        /// moves 24 along both axes and the scan restarts.
        /// </summary>
        private Point GetNewFloatingWindowPosition()
        {
            double newValX = 0.0;
            double newValY = 0.0;

            Point floatPosition = GetMainWindowPoint(new Point(0.0, 0.0));
            newValX = floatPosition.X + BorderGap * 2;
            newValY = floatPosition.Y +
                        SystemParameters.Border +
                        SystemParameters.WindowCaptionHeight +
                        MenuBarHeight +
                        BorderGap * 2;

            int j = 0;

            if (Windows != null && Windows.Count > 0)
            {
                while (j < Windows.Count)
                {
                    if (Windows[j].FloatingWindow != null &&
                        Windows[j].FloatingWindow.Left == newValX &&
                        Windows[j].FloatingWindow.Top == newValY &&
                        !Windows[j].IsMinimized &&
                        !Windows[j].IsMaximized &&
                        Windows[j].Location == ToolPlacement.Floating)
                    {
                        newValX += SubsequentOffset;
                        newValY += SubsequentOffset;
                        j = 0;
                    }
                    else
                    {
                        j++;
                    }
                }
            }

            return new Point(newValX, newValY);
        }

        /// <summary>
        /// Places a window that is being floated 100 pixels right of and below its on-screen canvas
        /// position, with the system border, caption and frame heights plus the menu bar added
        /// vertically.
        /// </summary>
        private Point GetFloatingWindowPosition(ATWindow window)
        {
            Point floatPosition = GetMainWindowPoint(window.Position);

            return new Point(floatPosition.X + FloatingWindowXOffset,
                            floatPosition.Y +
                            2 * SystemParameters.Border +
                            SystemParameters.BorderWidth +
                            SystemParameters.WindowCaptionHeight +
                            SystemParameters.FixedFrameHorizontalBorderHeight +
                            MenuBarHeight + FloatingWindowYOffset);
        }
#endregion

        #region Sidebar

        /// <summary>
        /// Turns SideBarPreference into show flags for each side, and applies them together with
        /// the stored collapsed state. An unrecognized preference hides both side bars.
        /// </summary>
        public void ShowSideBar()
        {
            bool isShowLeft = false;
            bool isShowRight = false;
            switch (SideBarPreference)
            {
                case ToolWindowHost.None:
                    isShowLeft = false;
                    isShowRight = false;
                    break;
                case ToolWindowHost.Left:
                    isShowLeft = true;
                    isShowRight = false;
                    break;
                case ToolWindowHost.Right:
                    isShowLeft = false;
                    isShowRight = true;
                    break;
                case ToolWindowHost.Both:
                    isShowLeft = true;
                    isShowRight = true;
                    break;
                default:
                    isShowLeft = false;
                    isShowRight = false;
                    break;
            }

            SetLeftSideBarState(isShowLeft, IsLeftSideBarCollapsed);
            SetRightSideBarState(isShowRight, IsRightSideBarCollapsed);
        }
         

        /// <summary>
        /// Does nothing until the template has supplied the left dock region. Showing the side bar
        /// applies the collapsed flag, while hiding it also closes every tool docked there.
        /// </summary>
        public void SetLeftSideBarState(bool isShow, bool isCollapsed)
        {
            if (LeftSideBar == null || (LeftSideBar.DockRegion == null))
                return;

            if (isShow)
            {
                LeftSideBar.Visibility = Visibility.Visible;
                LeftSideBar.IsCollapsed = isCollapsed;
            }
            else
            {
                LeftSideBar.Visibility = Visibility.Collapsed;
                LeftSideBar.CloseAllDockedTools();
            }
        }

        /// <summary>
        /// Mirror of SetLeftSideBarState for the right side bar.
        /// </summary>
        public void SetRightSideBarState(bool isShow, bool isCollapsed)
        {
            if (RightSideBar == null || (RightSideBar.DockRegion == null))
                return;

            if (isShow)
            {
                RightSideBar.Visibility = Visibility.Visible;
                RightSideBar.IsCollapsed = isCollapsed;
            }
            else
            {
                RightSideBar.Visibility = Visibility.Collapsed;
                RightSideBar.CloseAllDockedTools();
            }
        }

        /// <summary>
        /// Expands the side bar that matches the placement, but only when that side bar is visible;
        /// other placements are ignored.
        /// </summary>
        public void ExpandSideBar(ToolPlacement toolPlacement)
        {
            if (toolPlacement == ToolPlacement.LeftDock && (LeftSideBar != null) && (LeftSideBar.Visibility == Visibility.Visible))
            {
                LeftSideBar.IsCollapsed = false;
            }
            else if (toolPlacement == ToolPlacement.RightDock && (RightSideBar != null) && (RightSideBar.Visibility == Visibility.Visible))
            {
                RightSideBar.IsCollapsed = false;
            }
        }

        #endregion

        #region Drag

        /// <summary>
        /// Attaches the press, release and move handlers that drive dragging. AddWindow attaches
        /// them through Initialize or Loaded, and RemoveDragBehavior detaches the same three.
        /// </summary>
        public void AddDragBehavior(ATWindow window)
        {
            window.ATMouseLeftButtonDown += OnToolWindowMouseLeftButtonDown;
            window.MouseLeftButtonUp += OnToolWindowMouseLeftButtonUp;
            window.MouseMove += OnToolWindowMouseMove;
        }

        public void RemoveDragBehavior(ATWindow window)
        {
            window.ATMouseLeftButtonDown -= OnToolWindowMouseLeftButtonDown;
            window.MouseLeftButtonUp -= OnToolWindowMouseLeftButtonUp;
            window.MouseMove -= OnToolWindowMouseMove;
        }

        /// <summary>
        /// Maximized windows can't be dragged. A canvas or docked window captures the mouse so it
        /// keeps receiving moves outside its bounds, and its press point is recorded in grid
        /// coordinates. A floating window instead hands the drag to its top-level window's
        /// DragMove.
        /// </summary>
        public void OnToolWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var window = sender as ATWindow;
            if (window.IsMaximized)
                return;
            if (window.Location != ToolPlacement.Floating)
            {
                window.CaptureMouse();
                _isLeftMouseButtonPressed = true;
                _previewDragMousePoint = e.GetPosition(ContainerGrid);
            }
            else
            {
                // Native window drag behavior.
                if (window.FloatingWindow != null)
                {
                    window.FloatingWindow.DragMove();
                }
            }
        }

        /// <summary>
        /// Before a drag starts, a move becomes a drag only while the button is pressed and the
        /// pointer has moved more than 4 pixels on either axis. The window's normal index is then
        /// recovered, taken as-is for a canvas window or taken out of the docked band, and lifted
        /// into the drag band. For example, a docked window at 65439 has normal index 3 and becomes
        /// 65528. Once dragging, every move repositions the window.
        /// </summary>
        public void OnToolWindowMouseMove(object sender, MouseEventArgs e)
        {
            var window = sender as ATWindow;
            Point currentDragMousePoint = e.GetPosition(ContainerGrid);

            if (!_isDragging)
            {
                if (_isLeftMouseButtonPressed &&
                    (Math.Abs(currentDragMousePoint.X - _previewDragMousePoint.X) > MinimumHorizontalDragDistance ||
                        Math.Abs(currentDragMousePoint.Y - _previewDragMousePoint.Y) > MinimumVerticalDragDistance))
                {
                    _isDragging = true;

                    int originalZIndex = 0;
                    if (window.Location == ToolPlacement.MainCanvas)
                    {
                        originalZIndex = window.ZIndex;
                    }
                    else if (window.Location == ToolPlacement.LeftDock || window.Location == ToolPlacement.RightDock)
                    {
                        originalZIndex = GetUnDockedZIndex(window.ZIndex);
                    }
                    window.ZIndex = DragZIndex + originalZIndex;

                    StartDrag(window, currentDragMousePoint);
                }
            }
            else
            {
                DuringDragging(window, currentDragMousePoint);
            }
        }

        /// <summary>
        /// Capture is always released. The drag ends with a drop only if a press was recorded and
        /// the threshold had been passed; otherwise the press is simply cleared.
        /// </summary>
        public void OnToolWindowMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var window = sender as ATWindow;

            // Release mouse capture
            window.ReleaseMouseCapture();

            if (_isLeftMouseButtonPressed)
            {
                _isLeftMouseButtonPressed = false;
                if (_isDragging)
                {
                    _isDragging = false;
                    StopDrag(window);
                }
            }
        }

        /// <summary>
        /// Undocks the window from whichever side bar holds it, trying the left first. Its current
        /// top-left is converted into ContainerGrid coordinates and becomes its margin. Spanning
        /// all three columns lets the same margin move it freely over both side bars and the
        /// canvas. Always returns true.
        /// </summary>
        private bool StartDrag(ATWindow window, Point currentDragMousePoint)
        {
            if (!LeftSideBar.UndockTool(window))
            {
                RightSideBar.UndockTool(window);
            }

            _startDragMousePoint = currentDragMousePoint;
            var transform = window.TransformToVisual(ContainerGrid);
            Point originalPosition = transform.Transform(new Point(0, 0));

            _startDragOriginalMargin = new Thickness(originalPosition.X, originalPosition.Y, 0, 0);
            window.Margin = _startDragOriginalMargin;
            window.HorizontalAlignment = HorizontalAlignment.Left;
            window.VerticalAlignment = VerticalAlignment.Top;

            Grid.SetColumn(window, LeftGrid);
            Grid.SetColumnSpan(window, 3);

            RaisePropertyChanged(PositionChangedEventArgs);

            return true;
        }

        /// <summary>
        /// Only acts while the window's ZIndex is in the drag band. The new margin is the
        /// drag-start margin plus the total mouse delta. A window that can dock shows the left or
        /// right drop indicator when it is over that column, and clears it over the center. When
        /// the pointer is above or below the grid, the canvas scrolls 40 pixels per move event.
        /// </summary>
        private void DuringDragging(ATWindow window, Point currentDragMousePoint)
        {
            if (IsDragging(window.ZIndex))
            {
                var deltaDragMousePoint = new Point((currentDragMousePoint.X - _startDragMousePoint.X),
                    (currentDragMousePoint.Y - _startDragMousePoint.Y));

                Thickness newMargin = new Thickness(_startDragOriginalMargin.Left + deltaDragMousePoint.X,
                    _startDragOriginalMargin.Top + deltaDragMousePoint.Y, 0, 0);
                window.Margin = newMargin;
                Point windowPosition = new Point(newMargin.Left, newMargin.Top);

                if (window.CanDock) // Hover over either column.
                {
                    if (!HoverLeftSide(window, windowPosition) && !HoverRightSide(window, windowPosition))
                    {
                        HoverCenter();
                    }
                }
                else // Hover over center only if CanDock = false.
                {
                    HoverCenter();
                }

                if (currentDragMousePoint.Y > ContainerGrid.ActualHeight)
                {
                    _verticalScrollBar.Value = _verticalScrollBar.Value + MouseWheelShiftValue;
                }
                else if (currentDragMousePoint.Y < 0)
                {
                    _verticalScrollBar.Value = _verticalScrollBar.Value - MouseWheelShiftValue;
                }
            }
        }

        /// <summary>
        /// The drop point is the window's top-left in grid coordinates, snapped to the 3-pixel
        /// grid. A dockable window tries the left column, then the right, and falls back to the
        /// canvas; a non-dockable window always lands on the canvas. A relayout follows, since the
        /// extent has changed.
        /// </summary>
        private void StopDrag(ATWindow window)
        {
            var transform = window.TransformToVisual(ContainerGrid);
            Point dropPosition = RoundPoint(transform.Transform(new Point(0, 0)));

            if (window.CanDock)
            {
                if (!_snapToLeftColumn(window, dropPosition))
                {
                    if (!_snapToRightColumn(window, dropPosition))
                    {
                        SnapToCenter(window, dropPosition);
                    }
                }
            }
            else
            {
                SnapToCenter(window, dropPosition);
            }

            AdjustCenterGrid();
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of 3, with halves rounded away from zero.
        /// For example, 10 becomes 9 and 10.5 becomes 12.
        /// </summary>
        private Point RoundPoint(Point originalPoint)
        {
            var roundedX = MathExtensions.Round(originalPoint.X / WindowPixelSnap, 0, Extensions.MidpointRounding.AwayFromZero) * WindowPixelSnap;
            var roundedY = MathExtensions.Round(originalPoint.Y / WindowPixelSnap, 0, Extensions.MidpointRounding.AwayFromZero) * WindowPixelSnap;
            return new Point(roundedX, roundedY);
        }

        /// <summary>
        /// Removes the drag band offset. For example, 65528 becomes 3.
        /// </summary>
        public int GetNormalZIndex(int zIndex)
        {
            return zIndex - DragZIndex;
        }

        /// <summary>
        /// Adds the docked band offset. For example, 3 becomes 65439.
        /// </summary>
        public int GetDockedZIndex(int zIndex)
        {
            return zIndex + SideBarsChildrenZIndex;
        }

        public int GetUnDockedZIndex(int zIndex)
        {
            return zIndex - SideBarsChildrenZIndex;
        }

        /// <summary>
        /// True for any index at or above the drag band start, 65525.
        /// </summary>
        private bool IsDragging(int zIndex)
        {
            return zIndex >= DragZIndex;
        }

        /// <summary>
        /// When the position counts as over the left column, the drop indicator moves to follow the
        /// window's Y and height, and the left side bar becomes the hover region.
        /// </summary>
        private bool HoverLeftSide(ATWindow window, Point position)
        {
            if (!IsChildAboveLeftRegion(window, position))
            {
                return false;
            }
            LeftSideBar.TrackDropIndicatorPosition(position.Y, window.Height);
            SetHoverRegion(LeftSideBar);
            return true;
        }

        private bool HoverRightSide(ATWindow window, Point position)
        {
            if (!IsChildAboveRightRegion(window, position))
            {
                return false;
            }
            RightSideBar.TrackDropIndicatorPosition(position.Y, window.Height);
            SetHoverRegion(RightSideBar);
            return true;
        }

        private void HoverCenter()
        {
            SetHoverRegion(null);
        }

        /// <summary>
        /// Changing the hover region clears the previous side bar's drop indicator. Repeated calls
        /// with the same region do nothing, so the indicator is not cleared on every mouse move.
        /// </summary>
        private void SetHoverRegion(DockWindowHost newHoverRegion)
        {
            if (newHoverRegion == _lastHoverRegion)
            {
                return;
            }
            if (_lastHoverRegion != null)
            {
                _lastHoverRegion.ClearDropIndicator();
            }
            _lastHoverRegion = newHoverRegion;
        }

        /// <summary>
        /// Only a visible, expanded left side bar accepts a window. The window counts as over it
        /// when more than half the column's width lies right of the window's left edge, or when the
        /// window's horizontal center is left of the column's right edge. For example, with a
        /// 200-pixel column, X 120 and width 100, the portion is 0.4, but the center at 170 is
        /// under 200, so the result is true.
        /// </summary>
        private bool IsChildAboveLeftRegion(ATWindow window, Point windowPosition)
        {
            if (LeftSideBar == null ||
                LeftSideBar.DockRegion.Visibility != Visibility.Visible ||
                LeftSideBar.IsCollapsed)
            {
                return false;
            }

            double width = ContainerGrid.ColumnDefinitions[LeftGrid].ActualWidth;
            var portionAboveLeftRegion = ((width - windowPosition.X) / ContainerGrid.ColumnDefinitions[LeftGrid].ActualWidth);
            return portionAboveLeftRegion > 0.5 || windowPosition.X + window.Width / 2 < width;
        }

        /// <summary>
        /// The boundary is the right column's left edge, which is the left column width plus the
        /// center width. The window counts as over the right column when the part of it beyond that
        /// edge is more than half the right column's width, or when its center is past the edge.
        /// </summary>
        private bool IsChildAboveRightRegion(ATWindow window, Point windowPosition)
        {
            if (RightSideBar == null ||
                RightSideBar.DockRegion.Visibility != Visibility.Visible ||
                RightSideBar.IsCollapsed)
            {
                return false;
            }

            double width = ContainerGrid.ColumnDefinitions[LeftGrid].ActualWidth + ViewportWidth;
            var portionAboveRightRegion = (((windowPosition.X + window.Width) - width) / ContainerGrid.ColumnDefinitions[RightGrid].ActualWidth);
            return portionAboveRightRegion > 0.5 || windowPosition.X + window.Width / 2 > width;
        }

        /// <summary>
        /// Docks the window if it is over the requested side bar; otherwise returns false without
        /// changes. The window fills the column apart from 3-pixel gaps and the collapse button's
        /// width on the inner side. For example, a 250-pixel column with a 20-pixel button gives a
        /// width of 250 - 3 - 23 = 224. The drag band offset is removed and the docked band offset
        /// added, so a dragged index of 65528 becomes 65439. The window is then handed to the side
        /// bar.
        /// </summary>
        private bool SnapToColumn(ATWindow window, Point windowPosition, DockWindowHost dockRegion)
        {
            var margin = window.Margin;
            var column = ContainerGrid.ColumnDefinitions[dockRegion.ColumnId];

            if (dockRegion.ColumnId == LeftGrid)
            {

                if (!IsChildAboveLeftRegion(window, windowPosition))
                {
                    return false;
                }
                // Snap to left region.
                margin.Left = WindowPixelSnap;
                margin.Right = LeftSideBar.CollapseButton.ActualWidth + WindowPixelSnap;
                margin.Top = WindowPixelSnap;
                margin.Bottom = WindowPixelSnap;

                window.HorizontalAlignment = HorizontalAlignment.Right;
                window.Location = ToolPlacement.LeftDock;
            }
            else
            {
                if (!IsChildAboveRightRegion(window, windowPosition))
                {
                    return false;
                }
                // Snap to right region.
                margin.Left = RightSideBar.CollapseButton.ActualWidth + WindowPixelSnap;
                margin.Right = WindowPixelSnap;
                margin.Top = WindowPixelSnap;
                margin.Bottom = WindowPixelSnap;

                window.HorizontalAlignment = HorizontalAlignment.Left;
                window.Location = ToolPlacement.RightDock;
            }

            window.Width = column.ActualWidth - margin.Left - margin.Right;
            Grid.SetColumn(window, dockRegion.ColumnId);
            Grid.SetColumnSpan(window, 1);

            int originalNormalZIndex = GetNormalZIndex(window.ZIndex);
            window.ZIndex = GetDockedZIndex(originalNormalZIndex);
            window.Margin = margin;
            window.Position = new Point(margin.Left, margin.Top);
            dockRegion.DockTool(window);

            return true;
        }

        /// <summary>
        /// Drops the window on the center column. When the left side bar is visible, the drop point
        /// is moved from grid coordinates into center column coordinates by subtracting the left
        /// column width. Clamping to the scroll shifts works as in AddToMainGrid.
        /// </summary>
        private bool SnapToCenter(ATWindow window, Point windowPosition)
        {
            var leftSideBarWidth = ContainerGrid.ColumnDefinitions[LeftGrid].ActualWidth;
            var margin = window.Margin;

            if (LeftSideBar.Visibility == Visibility.Visible)
            {
                margin.Left = windowPosition.X - leftSideBarWidth;
            }
            else
            {
                margin.Left = windowPosition.X;
            }

            margin.Top = windowPosition.Y;
            margin.Bottom = 0.0;
            margin.Right = 0.0;

            if (margin.Left < _overallHorizontalScrollShift)
            {
                margin.Left = _overallHorizontalScrollShift;
            }

            margin.Right = 0.0;

            if (margin.Top < _overallVerticalScrollShift)
            {
                margin.Top = _overallVerticalScrollShift;
            }

            window.Position = new Point(margin.Left, margin.Top);
            window.HorizontalAlignment = HorizontalAlignment.Left;
            window.VerticalAlignment = VerticalAlignment.Top;

            Grid.SetColumn(window, CenterGrid);
            Grid.SetColumnSpan(window, 1);

            // A window whose Location still reads as docked goes on top of the canvas at
            // HighestToolZIndex + 1; docked windows are not counted in that value. A canvas window
            // gets back its pre-drag index by removing the drag band offset. Any other placement
            // ends with ZIndex 0.
            int normalZIndex = 0;
            if (window.Location == ToolPlacement.LeftDock || window.Location == ToolPlacement.RightDock)
            {
                normalZIndex = HighestToolZIndex + 1;
            }
            else if (window.Location == ToolPlacement.MainCanvas)
            {
                normalZIndex = GetNormalZIndex(window.ZIndex);
            }
            window.ZIndex = normalZIndex;
            window.Location = ToolPlacement.MainCanvas;

            return true;
        }
        #endregion

    }
}
