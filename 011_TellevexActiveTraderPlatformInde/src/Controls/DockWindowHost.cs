namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// One side bar of the ToolWindowHost: a column of the container grid in which tool windows
    /// are docked one below the other in DockingIndex order. It places the docked windows, shows
    /// where a dragged window would land (DropIndicator), follows the host's vertical scrolling,
    /// and collapses (hides its windows) through its CollapseButton.
    /// </summary>
    public class DockWindowHost
    {
        /// <summary>The space in pixels above, between and below docked windows.</summary>
        private const double WindowGap = 3;

        private readonly List<ATWindow> _dockedWindows = new List<ATWindow>();
        private double _scrollShift;
        private int _dropIndex = -1;
        private bool _isCollapsed;

        /// <summary>Raised when the docked windows' total height or the collapsed state changes.</summary>
        public event EventHandler SizeChanged;

        /// <summary>The template element that marks the side bar's area.</summary>
        public FrameworkElement DockRegion { get; set; }

        /// <summary>The line shown where a dragged window would be docked.</summary>
        public Border DropIndicator { get; set; }

        public ToggleButton CollapseButton { get; set; }

        /// <summary>The grid holding the side bars and the canvas; the docked windows are its children.</summary>
        public Grid ContainerGrid { get; set; }

        /// <summary>The index of the side bar's column in ContainerGrid.</summary>
        public int ColumnId { get; set; }

        public Visibility Visibility
        {
            get { return DockRegion == null ? Visibility.Collapsed : DockRegion.Visibility; }
            set
            {
                if (DockRegion != null)
                {
                    DockRegion.Visibility = value;
                }
                if (CollapseButton != null)
                {
                    CollapseButton.Visibility = value;
                }
                UpdateWindowsVisibility();
            }
        }

        /// <summary>
        /// A collapsed side bar keeps its windows docked but hidden; the collapse button shows the
        /// state (checked = collapsed).
        /// </summary>
        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            set
            {
                if (CollapseButton != null && CollapseButton.IsChecked != value)
                {
                    CollapseButton.IsChecked = value;
                }
                if (_isCollapsed != value)
                {
                    _isCollapsed = value;
                    UpdateWindowsVisibility();
                    OnSizeChanged();
                }
            }
        }

        /// <summary>The height the docked windows need, gaps included.</summary>
        public double TotalHeight
        {
            get
            {
                if (_isCollapsed || _dockedWindows.Count == 0)
                {
                    return 0;
                }
                return _dockedWindows.Sum(w => GetWindowHeight(w) + WindowGap) + WindowGap;
            }
        }

        public IList<ATWindow> DockedWindows
        {
            get { return _dockedWindows.AsReadOnly(); }
        }

        /// <summary>
        /// Called once the template parts are set: follows the collapse button and hides the drop
        /// indicator.
        /// </summary>
        public void Initialize()
        {
            if (CollapseButton != null)
            {
                CollapseButton.Checked += (s, e) => IsCollapsed = true;
                CollapseButton.Unchecked += (s, e) => IsCollapsed = false;
                CollapseButton.IsChecked = _isCollapsed;
            }
            ClearDropIndicator();
        }

        /// <summary>
        /// Docks a window restored from the layout at its saved DockingIndex.
        /// </summary>
        public void AddToolsToSideBars(ATWindow window)
        {
            if (window == null || _dockedWindows.Contains(window))
            {
                return;
            }

            int index = _dockedWindows.FindIndex(w => w.DockingIndex > window.DockingIndex);
            InsertWindow(window, index < 0 ? _dockedWindows.Count : index);
        }

        /// <summary>
        /// Docks a dropped window where the drop indicator last stood, or at the end.
        /// </summary>
        public void DockTool(ATWindow window)
        {
            if (window == null)
            {
                return;
            }

            _dockedWindows.Remove(window);
            int index = (_dropIndex < 0 || _dropIndex > _dockedWindows.Count) ? _dockedWindows.Count : _dropIndex;
            ClearDropIndicator();
            InsertWindow(window, index);
        }

        /// <summary>
        /// Takes a window out of the side bar; false when it was not docked here.
        /// </summary>
        public bool UndockTool(ATWindow window)
        {
            if (window == null || !_dockedWindows.Remove(window))
            {
                return false;
            }

            window.Visibility = Visibility.Visible;
            ArrangeWindows();
            OnSizeChanged();
            return true;
        }

        /// <summary>
        /// Closes every docked window (the side bar is being hidden).
        /// </summary>
        public void CloseAllDockedTools()
        {
            foreach (ATWindow window in _dockedWindows.ToList())
            {
                window.CloseWindow();
            }
        }

        /// <summary>
        /// Moves the docked windows by the host's total vertical scroll shift.
        /// </summary>
        public void ShiftScroll(double verticalShift)
        {
            _scrollShift = verticalShift;
            ArrangeWindows();
        }

        /// <summary>
        /// Shows where a window of the given height, dragged with its top at y, would be docked:
        /// before the first docked window whose middle lies below y.
        /// </summary>
        public void TrackDropIndicatorPosition(double y, double height)
        {
            double top = WindowGap + _scrollShift;
            int index = 0;
            foreach (ATWindow window in _dockedWindows)
            {
                double windowHeight = GetWindowHeight(window);
                if (y < top + windowHeight / 2)
                {
                    break;
                }
                top += windowHeight + WindowGap;
                index++;
            }

            _dropIndex = index;
            if (DropIndicator != null)
            {
                DropIndicator.VerticalAlignment = VerticalAlignment.Top;
                DropIndicator.Margin = new Thickness(0, Math.Max(0, top - WindowGap), 0, 0);
                DropIndicator.Visibility = Visibility.Visible;
            }
        }

        public void ClearDropIndicator()
        {
            _dropIndex = -1;
            if (DropIndicator != null)
            {
                DropIndicator.Visibility = Visibility.Collapsed;
            }
        }

        private void InsertWindow(ATWindow window, int index)
        {
            _dockedWindows.Insert(index, window);

            if (ContainerGrid != null)
            {
                if (!ContainerGrid.Children.Contains(window))
                {
                    ContainerGrid.Children.Add(window);
                }
                Grid.SetColumn(window, ColumnId);
                Grid.SetColumnSpan(window, 1);
            }
            window.VerticalAlignment = VerticalAlignment.Top;

            UpdateWindowsVisibility();
            ArrangeWindows();
            OnSizeChanged();
        }

        private void ArrangeWindows()
        {
            double top = WindowGap + _scrollShift;
            for (int i = 0; i < _dockedWindows.Count; i++)
            {
                ATWindow window = _dockedWindows[i];
                window.DockingIndex = i;
                window.Position = new Point(window.Position.X, top);
                top += GetWindowHeight(window) + WindowGap;
            }
        }

        private void UpdateWindowsVisibility()
        {
            var visibility = (_isCollapsed || Visibility != Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            foreach (ATWindow window in _dockedWindows)
            {
                window.Visibility = visibility;
            }
        }

        private static double GetWindowHeight(ATWindow window)
        {
            if (window.IsCollapsed)
            {
                return window.CollapsedHeight;
            }
            return window.ActualHeight > 0 ? window.ActualHeight : window.ToolSize.Height;
        }

        private void OnSizeChanged()
        {
            var handler = SizeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
