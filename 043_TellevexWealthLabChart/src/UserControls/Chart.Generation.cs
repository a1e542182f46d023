/*
 * Builds and rebuilds the chart's WPF layout. Chart panes and the splitters between them sit on
 * alternating rows of gridPanes. The code works out which bars fit the visible width, counting
 * back from the newest bar minus the scroll offset, and then has each pane plot that bar range.
 * Regenerate is the outer entry point: it runs GenerateChart once, then again after the next
 * layout pass so that ActualWidth and ActualHeight readings are current. GenerateChart takes
 * either the point-and-figure path or the path for all other styles; both add panes, compute the
 * bar range, set the x axis, plot every pane, then draw grid lines, the cross hair and overlay
 * elements. Clear tears the pane grid down, so the next generation starts from no panes, which is
 * also when symbol drawing objects are loaded.
 */
namespace Tellevex.WealthLab.Chart.UserControls
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Threading;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Data;
   using System.Windows.Input;
   using System.Windows.Media;
   using System.Windows.Shapes;

   using Events;
   using Contracts;
   using ChartStyles;
   using Models;

   /// <summary>
   /// Interaction logic for Chart.xaml
   /// </summary>
   public partial class Chart : UserControl, IChartHost
   {
      /// <summary>
      /// Backing delegate for ChartRegenerated; null means no subscribers. The accessors below
      /// never lock; they replace this field with a new combined delegate.
      /// </summary>
      private EventHandler<EventArgs> _chartRegeneratedEvent;

      public event EventHandler<EventArgs> ChartRegenerated
      {
         // Adds by compare-and-swap. It takes the current delegate and builds a combined copy with
         // Delegate.Combine, which returns the other operand when one is null. The copy is
         // published only if the field still holds the delegate that was read.
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _chartRegeneratedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            // CompareExchange returns the field's value from before the call. If that is not the
            // snapshot, another thread changed the list in between, so the loop rebuilds from the
            // fresh value instead of overwriting that change.
            while (Interlocked.CompareExchange(
                  ref _chartRegeneratedEvent, newHandler, handler)
                  != handler);
         }
         // Removal uses the same loop with Delegate.Remove, which leaves the list unchanged when
         // the handler is not in it and yields null once the last handler is gone.
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _chartRegeneratedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _chartRegeneratedEvent, newHandler, handler)
                  != handler);
         }
      }

      /// <summary>
      /// ModeChanged and each event after it repeat the same lock-free add and remove loop against
      /// their own backing field.
      /// </summary>
      private EventHandler<EventArgs> _modeChangedEvent;

      public event EventHandler<EventArgs> ModeChanged
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _modeChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _modeChangedEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _modeChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _modeChangedEvent, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<EventArgs> _paneResizedEvent;

      public event EventHandler<EventArgs> PaneResized
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _paneResizedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _paneResizedEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _paneResizedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _paneResizedEvent, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<EventArgs> _paneCountChangedEvent;

      public event EventHandler<EventArgs> PaneCountChanged
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _paneCountChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _paneCountChangedEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _paneCountChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _paneCountChangedEvent, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<EventArgs> _chartPaddingChangedEvent;

      public event EventHandler<EventArgs> ChartPaddingChanged
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _chartPaddingChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _chartPaddingChangedEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _chartPaddingChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _chartPaddingChangedEvent, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<EventArgs> _offsetChangedEvent;

      public event EventHandler<EventArgs> OffsetChanged
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _offsetChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _offsetChangedEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _offsetChangedEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _offsetChangedEvent, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<EventArgs> _beforeZoomEvent;

      public event EventHandler<EventArgs> BeforeZoom
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _beforeZoomEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _beforeZoomEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _beforeZoomEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _beforeZoomEvent, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<EventArgs> _afterZoomEvent;

      public event EventHandler<EventArgs> AfterZoom
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _afterZoomEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _afterZoomEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _afterZoomEvent;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _afterZoomEvent, newHandler, handler)
                  != handler);
         }
      }

      /// <summary>
      /// The two streaming events carry SymbolEventArgs instead of plain EventArgs; their accessors
      /// otherwise match the ones above.
      /// </summary>
      private EventHandler<SymbolEventArgs> _startStreamingForSymbol;

      public event EventHandler<SymbolEventArgs> StartStreamingForSymbol
      {
         add
         {
            EventHandler<SymbolEventArgs> handler;
            EventHandler<SymbolEventArgs> newHandler;
            do
            {
               handler = _startStreamingForSymbol;
               newHandler = (EventHandler<SymbolEventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _startStreamingForSymbol, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<SymbolEventArgs> handler;
            EventHandler<SymbolEventArgs> newHandler;
            do
            {
               handler = _startStreamingForSymbol;
               newHandler = (EventHandler<SymbolEventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _startStreamingForSymbol, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<SymbolEventArgs> _stopStreamingForSymbol;

      public event EventHandler<SymbolEventArgs> StopStreamingForSymbol
      {
         add
         {
            EventHandler<SymbolEventArgs> handler;
            EventHandler<SymbolEventArgs> newHandler;
            do
            {
               handler = _stopStreamingForSymbol;
               newHandler = (EventHandler<SymbolEventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _stopStreamingForSymbol, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<SymbolEventArgs> handler;
            EventHandler<SymbolEventArgs> newHandler;
            do
            {
               handler = _stopStreamingForSymbol;
               newHandler = (EventHandler<SymbolEventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _stopStreamingForSymbol, newHandler, handler)
                  != handler);
         }
      }

      private EventHandler<EventArgs> _streamingBarAdded;

      public event EventHandler<EventArgs> StreamingBarAdded
      {
         add
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _streamingBarAdded;
               newHandler = (EventHandler<EventArgs>)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _streamingBarAdded, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler<EventArgs> handler;
            EventHandler<EventArgs> newHandler;
            do
            {
               handler = _streamingBarAdded;
               newHandler = (EventHandler<EventArgs>)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _streamingBarAdded, newHandler, handler)
                  != handler);
         }
      }

      /// <summary>
      /// Uses the non-generic EventHandler; HistoryScrollerchanged raises it with a null sender and
      /// null arguments.
      /// </summary>
      private EventHandler _historyScrollerChangedEvent;

      public event EventHandler HistoryScrollerChangedEvent
      {
         add
         {
            EventHandler handler;
            EventHandler newHandler;
            do
            {
               handler = _historyScrollerChangedEvent;
               newHandler = (EventHandler)Delegate.Combine(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _historyScrollerChangedEvent, newHandler, handler)
                  != handler);
         }
         remove
         {
            EventHandler handler;
            EventHandler newHandler;
            do
            {
               handler = _historyScrollerChangedEvent;
               newHandler = (EventHandler)Delegate.Remove(handler, value);
            }
            while (Interlocked.CompareExchange(
                  ref _historyScrollerChangedEvent, newHandler, handler)
                  != handler);
         }
      }

      /// <summary>
      /// The scroll bar runs opposite to the offset: its maximum corresponds to offset 0, with the
      /// newest bar at the right edge. With Maximum 500 and offset 20 the thumb goes to 480. The
      /// scroll value is set before Offset.
      /// </summary>
      public void ScrollToOffset(int offset)
      {
         scroll.Value = scroll.Maximum - offset;
         Offset = offset;
      }

      /// <summary>
      /// Creates a pane and inserts it at position index in both gridPanes and Panes; an index
      /// below zero or past the end appends. Grid children keep their attached row numbers when
      /// RowDefinitions are inserted, so every splitter and pane at or below the insertion point is
      /// moved down two rows by hand.
      /// </summary>
      public ChartPane CreatePane(int height, string monikor, int index = -1)
      {
         index = (index < 0 || index >= Panes.Count) ? Panes.Count : index;

         ChartPane pane = ChartPane.CreateInstance(this);
         pane.Monikor = monikor;
         pane.Background = new SolidColorBrush(Colors.Transparent);
         // The right margin column gets RightMarginWidth only while the right axis margin is
         // visible, otherwise zero width.
         pane.cdGridMargin.Width = new GridLength(IsRightAxisMarginVisible ? RightMarginWidth : 0);
         pane.ShowHideMessage(false, string.Empty);

         // Panes sit on even grid rows and splitters on the odd rows between them: pane i is on
         // row 2i and the splitter above it on row 2i-1. The first pane has no splitter; a pane
         // inserted at the top gets its splitter below it, on row 1.
         int splitRowIndex = Math.Max((index * 2) - 1, 0);

         // A splitter is added only when the grid already has rows, so the first pane gets none.
         // Worked case, inserting at index 1 into pane(0), splitter(1), pane(2): the old splitter
         // moves to row 3, the new splitter row goes in at 1, the new pane row at 2, and the old
         // pane moves to 4.
         if (gridPanes.RowDefinitions.Count > 0)
         {
            GridSplitter splitter = new GridSplitter();
            splitter.Style = this.Resources["GridSplitterStyle"] as Style;
            // Background and foreground both follow the chart's GridSplitterBrush.
            splitter.SetBinding(
                            GridSplitter.BackgroundProperty,
                            new Binding
                            {
                              Path = new PropertyPath("GridSplitterBrush"),
                              Source = this,
                              Mode = BindingMode.TwoWay,
                            });
            splitter.SetBinding(
                            GridSplitter.ForegroundProperty,
                            new Binding
                            {
                              Path = new PropertyPath("GridSplitterBrush"),
                              Source = this,
                              Mode = BindingMode.TwoWay,
                            });
            splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            splitter.VerticalAlignment = VerticalAlignment.Stretch;
            splitter.ShowsPreview = true;
            // Passing true registers the handler for handled events too, so it still runs when the
            // splitter itself has already marked the mouse-up as handled.
            splitter.AddHandler(
                  GridSplitter.MouseLeftButtonUpEvent,
                  new MouseButtonEventHandler(OnSplitterMouseLeftButtonUp),
                  true);
            splitter.LayoutUpdated += OnSplitterLayoutUpdated;

            // Existing splitters move only when inserting before the end; an appended pane has
            // nothing after it.
            if (index < Panes.Count)
            {
               IEnumerable<GridSplitter> splitters = this.gridPanes.Children.OfType<GridSplitter>();
               var aboveSplitters = splitters.Where(spl => Grid.GetRow(spl) >= splitRowIndex);
               aboveSplitters.ToList().ForEach(spl => Grid.SetRow(spl, Grid.GetRow(spl) + 2));
            }

            RowDefinition splitRow = new RowDefinition();
            splitRow.Height = new GridLength(2);
            gridPanes.RowDefinitions.Insert(splitRowIndex, splitRow);
            // For index 0, splitRowIndex is 0 but the splitter goes on row 1. Once the pane row is
            // inserted at 0 below, the splitter row added here sits at 1, between the new pane and
            // the old first pane pushed down to row 2.
            Grid.SetRow(splitter, index == 0 ? 1 : splitRowIndex);
            gridPanes.Children.Add(splitter);
         }

         RowDefinition paneRow = new RowDefinition();
         // A pane whose moniker is in CollapsedPanes starts collapsed at a fixed 27 pixels.
         // Otherwise its height is a star weight, so panes share the vertical space in proportion:
         // heights 3 and 1 split it 75% to 25%.
         if (CollapsedPanes.ContainsKey(pane.Monikor))
         {
            pane.IsCollapsed = true;
            paneRow.Height = new GridLength(27);
         }
         else
         {
            paneRow.Height = new GridLength(height, GridUnitType.Star);
         }
         // Every pane row takes the chart's own MinHeight as its minimum.
         paneRow.MinHeight = MinHeight;

         int row = (index * 2);
         gridPanes.RowDefinitions.Insert(row, paneRow);
         // Panes at or after the new row, including the one that held this index, move down two
         // rows to make room for the new pane and its splitter.
         if (index < Panes.Count)
         {
            IEnumerable<ChartPane> panes = this.gridPanes.Children.OfType<ChartPane>();
            var abovePanes = panes.Where(pn => Grid.GetRow(pn) >= row);
            abovePanes.ToList().ForEach(pn => Grid.SetRow(pn, Grid.GetRow(pn) + 2));
         }

         if (this.Panes != null)
         {
            this.Panes.Insert(index, pane);
         }

         Grid.SetRow(pane, row);
         gridPanes.Children.Add(pane);

         // The pane keeps a reference to the RowDefinition it was placed in.
         pane.ParentRowDef = paneRow;

         return pane;
      }

      public void HistoryScrollerchanged()
      {
         // Invoking a null delegate would throw, hence the subscriber check.
         if (_historyScrollerChangedEvent != null)
         {
            this._historyScrollerChangedEvent(null, null);
         }
      }

      /// <summary>
      /// Resets the chart to an empty grid. Panes, splitters, rows and x-axis labels are removed.
      /// Indicator labels and panes are passed to RetainInstance after being reset, and the price
      /// and volume pane references are dropped. Because Panes ends empty, the next
      /// GenerateOtherCharts sees a pane count of 0 and reloads the symbol's drawing objects.
      /// </summary>
      public void Clear()
      {
         gridPanes.Children.Clear();
         gridPanes.RowDefinitions.Clear();
         canvasXAxisMargin.Children.Clear();

         if (_lastPriceLine != null)
         {
            // The last price line lives on the tooltip canvas, outside gridPanes, so it needs its
            // own removal.
            this.canvasTooltips.Children.Remove(_lastPriceLine);
         }

         if (this.Panes != null)
         {
            foreach (ChartPane pane in this.Panes)
            {
               // Walks backwards so RemoveAt does not shift children still to be visited. Only
               // IndicatorLabel children are removed; other menu items stay.
               for (int index = pane.pnlPaneMenu.Children.Count - 1; index >= 0; index--)
               {
                  UIElement element = pane.pnlPaneMenu.Children[index];
                  if (element is IndicatorLabel)
                  {
                     IndicatorLabel label = pane.pnlPaneMenu.Children[index] as IndicatorLabel;
                     pane.pnlPaneMenu.Children.RemoveAt(index);
                     IndicatorLabel.RetainInstance(label);
                  }
               }
               // Each pane is reset with Initialize before it goes to RetainInstance.
               pane.Initialize();
               ChartPane.RetainInstance(pane);
            }
            this.Panes.Clear();
         }

         _pricePane = null;
         _volumePane = null;

         if (this.Indicators != null)
         {
            // Marks the indicators for recalculation now that the panes showing them are gone.
            this.Indicators.RecalculateIndicators = true;
         }
      }

      /// <summary>
      /// With -1 the enforced start never applies. CalculateStartEndBar leaves its loop when the
      /// index drops below 0, before comparing it with _enforcedStartBar, so no index that reaches
      /// the comparison is below -1.
      /// </summary>
      public void UnlockEnforcedStartBar()
      {
         _enforcedStartBar = -1;
      }

      /// <summary>
      /// Same for the point-and-figure range computed by CalculateStartEndBarForPnF.
      /// </summary>
      public void UnlockEnforcedPnFStartBar()
      {
         _enforcedPnFStartBar = -1;
      }

      /// <summary>
      /// Entry point for a full redraw; it does nothing while _ignoreRegenerateChart is set.
      /// GenerateChart relies on ActualWidth and ActualHeight, which change only after layout, so a
      /// one-shot LayoutUpdated handler runs it a second time. Any exception from either step is
      /// swallowed, leaving the chart as far as it got.
      /// </summary>
      public void Regenerate()
      {
         if (_ignoreRegenerateChart)
         {
            return;
         }

         try
         {
            GenerateChart();

            this.LayoutUpdated += OnChartLayoutUpdated;

            try
            {
               this.UpdateLayout();
            }
            catch
            {
               // If UpdateLayout throws, the handler is detached so that a later, unrelated layout
               // pass does not trigger a stray regeneration.
               this.LayoutUpdated -= OnChartLayoutUpdated;
            }
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Detaches itself before regenerating. It therefore runs once per Regenerate call, and
      /// layout changes made by GenerateChart do not call it again.
      /// </summary>
      private void OnChartLayoutUpdated(object sender, EventArgs e)
      {
         this.LayoutUpdated -= OnChartLayoutUpdated;
         GenerateChart();
      }

      public void InitiateHandleDrag(ChartDrawingObjectHandle handle)
      {
         HandleMouseOver = handle;
         Mode = ChartMode.DragHandle;
      }

      /// <summary>
      /// Finds the pane under a vertical position. It walks the gridPanes rows top-down,
      /// subtracting each row's ActualHeight from y until y falls inside a row, then returns the
      /// element on that row. With rows of 200, 2 and 100 and y = 250: 250 is past row 0, leaving
      /// 50; 50 is past the 2-pixel splitter row, leaving 48; 48 is inside row 2, so that pane is
      /// returned.
      /// </summary>
      public ChartPane GetPaneAtY(double y)
      {
         if (this.Panes.Count == 0)
         {
            return null;
         }

         int index = 0;

         foreach (RowDefinition def in gridPanes.RowDefinitions)
         {
            if (y < def.ActualHeight)
            {
               foreach (FrameworkElement child in this.gridPanes.Children)
               {
                  var row = Grid.GetRow(child);
                  if (row == index)
                  {
                     // On a splitter row the child is a GridSplitter, so the cast yields null; a y
                     // past the last row also ends in null.
                     return child as ChartPane;
                  }
               }
            }
            else
            {
                y = y - def.ActualHeight;
                index = index + 1;
            }
         }

         return null;
      }

      public void GenerateChart()
      {
         // The same guard as in Regenerate is needed because this method is also reached without
         // Regenerate, from OnChartLayoutUpdated or as a public call.
         if (_ignoreRegenerateChart)
         {
            return;
         }

         if (IsPnFChartStyle)
         {
            GeneratePnFChart();
         }
         else
         {
            GenerateOtherCharts();
         }
      }

      /// <summary>
      /// Generation for every style other than point-and-figure. Panes must exist and the visible
      /// bar range must be known before extended-hours zones, the x axis and plotting use StartBar
      /// and EndBar. If the range cannot be computed, nothing after that step runs.
      /// </summary>
      private void GenerateOtherCharts()
      {
         if (this.Bars == null || this.Bars.Count == 0 || this.ChartStyle == null)
         {
            return;
         }

         this.ChartStyle.Bars = this.Bars;
         this.ChartStyle.ChartHost = this;
         // Pane count before AddPanes. A value of 0 means the chart is being built from scratch,
         // as after Clear, and only then are the symbol's drawing objects loaded.
         int tmpPaneCount = Panes.Count;

         AvoidLabelsPlottingOutside();

         AddPanes();

         if (!CalculateStartEndBar())
         {
            return;
         }

         CreateExtendedHours();

         // The x axis spans the dates of the first and last visible bars.
         _xAxis.SetMinMax(this.Bars.Date[StartBar], this.Bars.Date[EndBar]);

         // The same width that CalculateStartEndBar divided into bars: the grid width minus
         // whatever GetRightMarginActualWidthByVisibility returns.
         PlotAreaWidth = gridPanes.ActualWidth - GetRightMarginActualWidthByVisibility();

         if (tmpPaneCount == 0)
         {
            this.DrawingObjects.LoadSymbolDrawingObjects();
         }

         StackChartGlyphs();

         if (IsPriceVolumeDistributionVisible)
         {
            RegeneratePriceVolumeDistributionGlyphs();
         }

         PlotObjectsForPanes();
         AddVerticalGridLinesAndXAxisLabels();

         // The cross hair is redrawn after grid lines and labels, and only in cross-hair mode.
         if (this.Mode == ChartMode.CrossHair)
         {
            RenderCrossHairCursor();
         }

         PositionPadSpaceElements();
         AddWaterMarkToPricePane();
      }

      /// <summary>
      /// Point-and-figure generation. It needs Bars and a non-empty PnFBars, and ChartStyle must be
      /// a PnFChartStyle; otherwise nothing is drawn. It may plot twice: first at the current bar
      /// width, then with narrower columns if a column is wider than the price pane's horizontal
      /// line spacing.
      /// </summary>
      private void GeneratePnFChart()
      {
         if (this.Bars == null || this.PnFBars == null || this.PnFBars.Count == 0 || this.ChartStyle == null)
         {
            return;
         }

         PnFChartStyle chartStyle = this.ChartStyle as PnFChartStyle;
         if (chartStyle == null)
         {
            return;
         }

         chartStyle.PnFBars = this.PnFBars;
         chartStyle.Bars = this.Bars;
         chartStyle.ChartHost = this;

         AvoidLabelsPlottingOutside();

         AddPanesForPnF();

         if (!CalculateStartEndBarForPnF())
         {
            return;
         }

         // The axis runs from the start date of the first visible column to the end date of the
         // last, since each column has its own start and end date.
         _pnfXAxis.SetMinMax(this.PnFBars[PnFStartBar].StartDate, this.PnFBars[PnFEndBar].EndDate);

         PlotAreaWidth = gridPanes.ActualWidth - GetRightMarginActualWidthByVisibility();

         this.ChartGlyphs.Clear<PriceVolumeDistributionGlyph>(); //clean old glyphs, since x axis has been changed

         // Every pane is plotted, but only the first pane's result is returned, so okBarWidth
         // reflects that pane alone.
         bool okBarWidth = PlotObjectsForPnFPanes();

         // Vertical spacing between the price pane's horizontal lines. It serves as a floor and as
         // the cap on column width. Below 8 pixels, unless the price pane is still being created,
         // generation stops and the user is asked to change the box settings.
         double maxLinesSpace = _pricePane.CalculateHorizontalLinesSpace();
         if (!_isCreatingPricePane && maxLinesSpace < 8)
         {
            // ShowingPnFModifyWindow is set before the message box so that repeated generations do
            // not stack more prompts; it is not cleared here.
            if (!ShowingPnFModifyWindow)
            {
               ShowingPnFModifyWindow = true;
               var result = MessageBox.Show("Point and figure bars are out of vertical range, please modify box size or reversal boxes!");
               if (result == MessageBoxResult.OK)
               {
                  PnFChartSettingsView pnFChartSettingsView = new PnFChartSettingsView(this);
                  pnFChartSettingsView.Show();
               }
            }
            return;
         }

         // A false result from the first pane that plotted ends generation here, before grid lines
         // and labels.
         if (!okBarWidth)
         {
            return;
         }

         // Columns wider than the line spacing are narrowed to it; 12-pixel columns with 9-pixel
         // spacing become 9 wide. Because the width changed, panes are reinitialized, the visible
         // range is recomputed, and glyphs are stacked and plotted again.
         if (XAxis.BarWidth > maxLinesSpace)
         {
            _pnfXAxis.BarWidth = maxLinesSpace;

            InitializePanes();
            if (!CalculateStartEndBarForPnF())
            {
               return;
            }

            this.ChartGlyphs.Clear<PriceVolumeDistributionGlyph>(); //clean old glyphs, since x axis has been changed
            StackChartGlyphs();

            okBarWidth = PlotObjectsForPnFPanes();
            if (!okBarWidth)
            {
               return;
            }
         }

         AddVerticalGridLinesForPnF();
         AddYearLabelsForPnF();

         if (this.Mode == ChartMode.CrossHair)
         {
            RenderCrossHairCursor();
         }

         PositionPadSpaceElements();
         AddWaterMarkToPricePaneForPnF();
      }

      /// <summary>
      /// Clips the x-axis margin canvas to its current size, so labels placed past its edges are
      /// cut off instead of drawing over neighbouring elements. The rectangle comes from
      /// ActualWidth and ActualHeight, so it reflects the last layout pass.
      /// </summary>
      private void AvoidLabelsPlottingOutside()
      {
         RectangleGeometry canvasClip = new RectangleGeometry();
         canvasClip.Rect = new Rect(0, 0, this.canvasXAxisMargin.ActualWidth, this.canvasXAxisMargin.ActualHeight);
         this.canvasXAxisMargin.Clip = canvasClip;
      }

      /// <summary>
      /// Works out the visible bar range from right to left. EndBar is the last bar minus Offset;
      /// each step spends BarSpacing pixels of plot width, and StartBar becomes the earliest bar
      /// that fitted. With width 100, BarSpacing 30, 50 bars and Offset 0: EndBar is 49, the width
      /// falls to 70, 40 and 10 as the index steps to 46, then to -20, so StartBar is 47 and bars
      /// 47 to 49 are shown.
      /// </summary>
      private bool CalculateStartEndBar()
      {
         double widthToBePlotted = gridPanes.ActualWidth - GetRightMarginActualWidthByVisibility();

         // Returns false only here, when the width is negative or Bars is null, or just below,
         // when Offset reaches past the first bar.
         if (widthToBePlotted < 0 || this.Bars == null)
         {
            return false;
         }

         int index = this.Bars.Count - 1 - Offset;
         if (index < 0)
         {
            return false;
         }

         StartBar = 0;
         EndBar = this.Bars.Count - 1 - Offset;
         while (widthToBePlotted > 0)
         {
            double localBarWidth = BarSpacing;
            // If the High or Low series is shorter than the index, the walk stops with StartBar
            // left at 0.
            if (index >= this.Bars.High.Count || index >= this.Bars.Low.Count)
            {
               break;
            }

            widthToBePlotted -= localBarWidth;

            if (widthToBePlotted <= 0)
            {
               // When not even EndBar fits, it is still shown alone, so the range is never empty.
               if (index == EndBar)
               {
                  StartBar = EndBar;
                  break;
               }
               else
               {
                  StartBar = index + 1;
                  break;
               }
            }

            --index;
            // Running out of bars before the width is used up starts the range at bar 0.
            if (index < 0)
            {
               StartBar = 0;
               break;
            }

            // An enforced start bar stops the walk once the index passes below it, pinning
            // StartBar there even if width remains. It is ignored when it lies after EndBar.
            if (index < _enforcedStartBar && _enforcedStartBar <= EndBar)
            {
               StartBar = _enforcedStartBar;
               break;
            }
         }

         return true;
      }

      /// <summary>
      /// The same right-to-left walk over PnFBars, using PnFBarSpacing and PnFOffSet, with
      /// _enforcedPnFStartBar as the pin. Unlike CalculateStartEndBar it checks neither Bars nor
      /// series lengths; it returns false when the width is negative or the offset leaves no
      /// column.
      /// </summary>
      private bool CalculateStartEndBarForPnF()
      {
         double widthToBePlotted = gridPanes.ActualWidth - GetRightMarginActualWidthByVisibility();

         if (widthToBePlotted < 0)
         {
            return false;
         }

         PnFStartBar = 0;
         PnFEndBar = this.PnFBars.Count - 1 - PnFOffSet;

         if (PnFEndBar < 0)
         {
            return false;
         }

         int index = PnFEndBar;
         while (widthToBePlotted > 0)
         {
            double localBarWidth = PnFBarSpacing;
            widthToBePlotted -= localBarWidth;

            if (widthToBePlotted <= 0)
            {
               if (index == PnFEndBar)
               {
                  PnFStartBar = PnFEndBar;
                  break;
               }
               else
               {
                  PnFStartBar = index + 1;
                  break;
               }
            }

            --index;
            if (index < 0)
            {
               PnFStartBar = 0;
               break;
            }

            if (index < _enforcedPnFStartBar && _enforcedPnFStartBar <= PnFEndBar)
            {
               PnFStartBar = _enforcedPnFStartBar;
               break;
            }
         }

         return true;
      }

      /// <summary>
      /// Prepares each pane's menu canvas and marks runs of extended-hours bars. Each menu canvas
      /// is emptied and given a transparent rectangle the size of gridPaneMenu at z-index -3, below
      /// children left at the default 0.
      /// </summary>
      private void CreateExtendedHours()
      {
         if (this.Panes != null)
         {
            Rectangle rectFirst;

            foreach (ChartPane pane in this.Panes)
            {
               pane.menuCanvas.Children.Clear();
               rectFirst = new Rectangle();
               rectFirst.Stroke = null;
               rectFirst.Fill = new SolidColorBrush(Colors.Transparent);
               rectFirst.Width = pane.gridPaneMenu.ActualWidth;
               rectFirst.Height = pane.gridPaneMenu.ActualHeight;
               Panel.SetZIndex(rectFirst, -3);
               pane.menuCanvas.Children.Add(rectFirst);
            }
         }

         int start;

         // Zones appear only for intraday, non-international bars with extended hours shown.
         // Consecutive extended-hours bars from StartBar to EndBar - 1 are grouped, and each run
         // ends at the bar before the next regular one. A run still open at the end is stretched
         // to EndBar, which the loop never tests: with bars 10 to 20 and extended hours at 10-12
         // and 18-19, the zones are 10-12 and 18-20.
         if (this.Bars.IsIntraday && !this.Bars.IsInternational && this.IsExtendedHoursVisible)
         {
            start = -1;
            for (int index = this.StartBar; index <= this.EndBar - 1; index++)
            {
               if (this.Bars.IsExtendedHoursBar(index))
               {
                  // start is -1 while no run is open.
                  if (start == -1)
                  {
                     start = index;
                  }
               }
               else 
               {
                  if (start != -1)
                  {
                     CreateExtendedHoursZone(start, index - 1);
                     start = -1;
                  }
               }
            }
            if (start != -1)
            {
               CreateExtendedHoursZone(start, this.EndBar);
            }
         }
      }

      /// <summary>
      /// Plots the PnF bar range on every pane. A pane that throws is skipped so the others still
      /// plot. The returned flag comes from the first pane that did not throw; with no panes, or if
      /// all throw, it is false.
      /// </summary>
      private bool PlotObjectsForPnFPanes()
      {
         bool okBarWidth = false;
         bool plotted = false;
         try
         {
            if (this.Panes != null)
            {
               foreach (ChartPane pane in this.Panes)
               {
                  try
                  {
                     bool result = pane.PlotObjects(this.PnFStartBar, this.PnFEndBar);
                     if (!plotted)
                     {
                        okBarWidth = result;
                        plotted = true;
                     }
                  }
                  catch (System.Exception)
                  {
                  }
               }
            }
         }
         catch
         {
         }

         return okBarWidth;
      }

      /// <summary>
      /// Same per-pane plotting for other styles; exceptions are swallowed per pane and no result
      /// is returned.
      /// </summary>
      private void PlotObjectsForPanes()
      {
         try
         {
            if (this.Panes != null)
            {
               foreach (ChartPane pane in this.Panes)
               {
                  try
                  {
                     pane.PlotObjects(this.StartBar, this.EndBar);
                  }
                  catch (System.Exception)
                  {
                  }
               }
            }
         }
         catch
         {
         }
      }

      /// <summary>
      /// Finishing step for non-PnF charts, run only when at least one pane exists. It adds the
      /// watermark on the first pane when enabled, the last price line, the track ball on every
      /// pane, indicator label values and price labels, then calls GeneratedChart. With no panes,
      /// none of these run, GeneratedChart included.
      /// </summary>
      private void AddWaterMarkToPricePane()
      {
         if ((this.Panes != null) && (this.Panes.Count > 0)) // watermark is only for price pane
         {
            if (IsWaterMarkVisible)
            {
               this.Panes[0].AddWaterMark();
            }

            this.GenerateLastPriceLine();

            // The track ball is drawn only for non-PnF styles and only when TrackBallBar is above
            // 0.
            if (this.IsTrackBallVisible && !this.IsPnFChartStyle && TrackBallBar > 0)
            {
               foreach (ChartPane pane in this.Panes)
               {
                  pane.RenderTrackBall(TrackBallBar);
               }
            }

            // Indicator labels show values at the bar under the mouse, or at the last bar when
            // BarMouseIsOver is negative; with -1 and 300 bars that is bar 299.
            int barIndex = BarMouseIsOver < 0 ? this.Bars.Count - 1 : BarMouseIsOver;

            foreach (ChartPane pane in this.Panes)
            {
               pane.UpdateIndicatorLabelValues(barIndex);
            }

            ShowHidePriceLabels();

            GeneratedChart();
         }
      }
   }
}
