/*
 * Hosts a slide-out drawer with a profit/loss chart and a time-decay chart inside a horizontally
 * scrolling viewer with left and right step buttons. The constructor sets the starting button
 * state and InitPanel layers the profit/loss lines and shows or hides the buttons. The SizeChanged
 * handler keeps the buttons' visibility in step with whether the content overflows, and the click
 * handlers move the view 20 units at a time and disable whichever button has reached its edge.
 * OpenDrawer and CloseDrawer switch visual states, and Dispose detaches the event handlers.
 */
using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Charting;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    
    public partial class DrawerControl : UserControl, IDisposable
    {
        /// <summary>
        /// Line shapes found in the profit/loss chart's visual tree, matched by index to the view
        /// model's data points.
        /// </summary>
        private List<Line> lineElements;

        public DrawerControl()
        {
            InitializeComponent();
            InitPanel();
            // The viewer starts at offset 0, so only scrolling right is possible at first.
            ScrollLeft.IsEnabled = false;
            ScrollRight.IsEnabled = true;
            ScrollLeft.Visibility = Visibility.Visible;
            ScrollRight.Visibility = Visibility.Visible;
            // Layout passes run many times, so the handler below guards itself instead of being
            // removed after one run.
            TimeDecayChart.LayoutUpdated += TimeDecayChart_LayoutUpdated;
        }

        /// <summary>
        /// Runs only while the chart has series and nothing is selected, so once a selection exists
        /// later layout passes skip the work; if no point is flagged, the empty selection lets it
        /// run again on the next pass.
        /// </summary>
        private void TimeDecayChart_LayoutUpdated(object sender, EventArgs e)
        {
            
            //* Reselect the carrot type ticks now that the graph has been initialised.
            if (TimeDecayChart.DefaultView.ChartArea.DataSeries.Count > 0 && TimeDecayChart.DefaultView.ChartArea.SelectedItems.Count == 0)
            {
                TimeDecayChart.DefaultView.ChartArea.ClearSelection();
                List<DataPoint> points = new List<DataPoint>();
                foreach (DataSeries s in TimeDecayChart.DefaultView.ChartArea.DataSeries)
                {
                    foreach (DataPoint pt in s)
                    {
                        // Points whose data item is not a TimeDecayData are skipped rather than
                        // causing an error.
                        TimeDecayData d = pt.DataItem as TimeDecayData;
                        if (d != null)
                        {
                            if (d.IsSelected)
                            {
                                points.Add(pt);
                            }
                        }
                    }
                }
                // All flagged points across every series are selected in one call, after the
                // earlier clear.
                TimeDecayChart.DefaultView.ChartArea.SelectItems(points);
                //* Lets kind of hack the X axis as radchart does not support spaces in the labels ....
                foreach (TickPoint t in TimeDecayChart.DefaultView.ChartArea.AxisX.TickPoints)
                {
                    // Tick labels lose all spaces here, so "1 Day" is shown as "1Day".
                    t.Label = t.Label.Replace(" ", "");
                }
            }
        }

        #region Helper functions

        private void InitPanel()
        {
            // Lines are matched to data points purely by order, so the i-th line is taken to draw
            // the i-th data point.
            lineElements = ProfitLossRadChart.ChildrenOfType<Line>().ToList();
            Panel.SetZIndex(ContentGridHeader, 5);

            InfoBar.Margin = new Thickness(0, 4, 0, -4);
            if (lineElements != null && lineElements.Count > 0)
            {
                IOptionChainViewModel viewModel = (IOptionChainViewModel)ProfitLossRadChart.DataContext;
                // Without a view model or its P/L data there is nothing to layer, so the method
                // stops here and skips the scroll-button check below.
                if (viewModel == null || viewModel.PLDiagramAndGreeksData == null || viewModel.PLDiagramAndGreeksData == null)
                {
                    return;
                }
                for (int i = 0; i < ((IOptionChainViewModel)ProfitLossRadChart.DataContext).PLDiagramAndGreeksData.DataPoints.Count; i++)
                {
                    // Data points beyond the number of lines found are ignored.
                    if (lineElements.Count > i)
                    {
                        if (((IOptionChainViewModel)ProfitLossRadChart.DataContext).PLDiagramAndGreeksData.DataPoints[i].IsMax)
                        {
                            // Higher z-index draws on top, so where lines overlap the max line
                            // covers the min line, which covers the breakeven line; other lines
                            // keep their default.
                            Panel.SetZIndex(lineElements[i], 3);
                        }
                        else if (((IOptionChainViewModel)ProfitLossRadChart.DataContext).PLDiagramAndGreeksData.DataPoints[i].IsMin)
                        {
                            Panel.SetZIndex(lineElements[i], 2);
                        }
                        else if (((IOptionChainViewModel)ProfitLossRadChart.DataContext).PLDiagramAndGreeksData.DataPoints[i].IsBreakeven)
                        {
                            Panel.SetZIndex(lineElements[i], 1);
                        }
                    }
                }
            }
            // Both buttons appear only when there is something to scroll, and hide again when
            // there is not.
            if (DrawerScrollViewer.ScrollableWidth > 0)
            {
                if (ScrollLeft.Visibility == Visibility.Hidden && ScrollRight.Visibility == Visibility.Hidden)
                {
                    ScrollLeft.Visibility = Visibility.Visible;
                    ScrollRight.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (ScrollLeft.Visibility == Visibility.Visible && ScrollRight.Visibility == Visibility.Visible)
                {
                    ScrollLeft.Visibility = Visibility.Hidden;
                    ScrollRight.Visibility = Visibility.Hidden;
                }
            }
        }

        // Hack to fix Scroll Button width after first draw.
        private static bool initDraw = true;
        /// <summary>
        /// Keeps both buttons shown only while the content is wider than the viewport, and treats
        /// the first size change as a special case.
        /// </summary>
        private void DrawerScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (initDraw)
            {
                // Being static, this flag is shared by every DrawerControl, so only the first size
                // change of any instance takes this branch.
                initDraw = false;
                //execute the first time you run
                ScrollLeft.Visibility = Visibility.Visible;
                ScrollRight.Visibility = Visibility.Visible;
            }
            else
            {
                if (DrawerScrollViewer.ScrollableWidth > 0)
                {
                    if (ScrollLeft.Visibility == Visibility.Hidden && ScrollRight.Visibility == Visibility.Hidden)
                    {
                        ScrollLeft.Visibility = Visibility.Visible;
                        ScrollRight.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (ScrollLeft.Visibility == Visibility.Visible && ScrollRight.Visibility == Visibility.Visible)
                    {
                        ScrollLeft.Visibility = Visibility.Hidden;
                        ScrollRight.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            // Scroll steps are a fixed 20 units.
            DrawerScrollViewer.ScrollToHorizontalOffset(DrawerScrollViewer.HorizontalOffset - 20);
            // Left is disabled once another full step is not available, for example offset 30
            // becomes 10, which is under 20.
            if (DrawerScrollViewer.HorizontalOffset < 20)
            {
                ScrollLeft.IsEnabled = false;
            }
            ScrollRight.IsEnabled = true;
        }

        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            DrawerScrollViewer.ScrollToHorizontalOffset(DrawerScrollViewer.HorizontalOffset + 20);
            // Right is disabled when nothing scrolls or the viewport's right edge has reached the
            // extent, for example offset 200 plus viewport 300 equals extent 500.
            if (!(DrawerScrollViewer.ScrollableWidth > 0) || !((DrawerScrollViewer.HorizontalOffset + DrawerScrollViewer.ViewportWidth) < DrawerScrollViewer.ExtentWidth))
            {
                ScrollRight.IsEnabled = false;
            }
            ScrollLeft.IsEnabled = true;
        }
        #endregion

        /// <summary>
        /// Animation opening the ProfitLossDrawer
        /// </summary>
        public void OpenDrawer(bool isSingleLeg)
        {
            VisualStateManager.GoToState(this, "DrawerOpen", true);
        }

        /// <summary>
        /// Animation closing the Profit/Loss Drawer
        /// </summary>
        public void CloseDrawer()
        {
            VisualStateManager.GoToState(this, "DrawerClosed", true);
        }
        public void Dispose()
        {
            // Detaches the size, click and layout handlers so the control stops reacting once it
            // is disposed.
            this.DrawerScrollViewer.SizeChanged -= DrawerScrollViewer_SizeChanged;
            this.ScrollLeft.Click -= ScrollLeft_Click;
            this.ScrollRight.Click -= ScrollRight_Click;
            this.TimeDecayChart.LayoutUpdated -= TimeDecayChart_LayoutUpdated;
        }
    }

    public class SpaceRemoverConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "1";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, so binding back from the target is refused.
            throw new NotSupportedException();
        }

    }
}
