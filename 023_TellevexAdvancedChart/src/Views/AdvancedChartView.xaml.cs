/*
 * Forwards chart events and user actions from this view to the AdvancedChartViewModel held in its
 * DataContext, so the view keeps no chart state of its own. The constructor subscribes to the
 * chart's events once the XAML parts exist. The other handlers are attached from XAML and cover
 * page resizing, container layout, period buttons, indicator picks and the dual-axis toggle. Every
 * handler goes through Call, which does nothing while the DataContext is not that view model.
 */
#region Using directives
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.AdvancedChart.ViewModels;
using static Tellevex.WealthLab.Chart.UserControls.Chart;
#endregion
namespace Tellevex.AdvancedChart.Views
{
    /// <summary>
    /// WPF UserControl Class for the AdvancedChartView View.
    /// </summary>
    public partial class AdvancedChartView : UserControl
    {
        /// <summary>
        /// Constructor for the AdvancedChartView
        /// </summary>
        public AdvancedChartView()
        {
            // Required to initialize variables
            InitializeComponent();
            // The glyph manager's property is registered under another name than its accessor,
            // which XAML can't bind.
            chart.SetBinding(ChartGlyphManagerProperty, new System.Windows.Data.Binding("ChartGlyphs"));

            // The chart view model follows the chart through its events: loading, resizing,
            // scrolling, padding, panes, zooming and indicators added.
            chart.Loaded += (sender, e) => Call(viewModel => viewModel.OnChartLoaded(e));
            chart.SizeChanged += (sender, e) => Call(viewModel => viewModel.OnChartSizeChanged());
            chart.Scrolled += (sender, e) => Call(viewModel => viewModel.OnChartScrolled());
            chart.ChartPaddingChanged += (sender, e) => Call(viewModel => viewModel.OnChartPaddingChanged());
            chart.PaneCountChanged += (sender, e) => Call(viewModel => viewModel.OnChartPaneCountChanged());
            chart.BeforeZoom += (sender, e) => Call(viewModel => viewModel.OnChartBeforeZoom());
            chart.AfterZoom += (sender, e) => Call(viewModel => viewModel.OnChartAfterZoom());
            chart.IndicatorAdded += (sender, e) => Call(viewModel => viewModel.OnChartAddedIndicator(e));
        }

        /// <summary>
        /// Call reads the DataContext each time an event fires, not when the handlers are attached,
        /// so a view model set or replaced later still receives the calls. A null or other-typed
        /// DataContext makes every forwarded action a silent no-op.
        /// </summary>
        private void Call(Action<AdvancedChartViewModel> action)
        {
            var viewModel = DataContext as AdvancedChartViewModel;
            if (viewModel != null)
            {
                action(viewModel);
            }
        }

        private void LayoutRootSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Call(viewModel => viewModel.PageSizeChanged(e));
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so the view model can receive this call
        /// many times.
        /// </summary>
        private void ChartContainerLayoutUpdated(object sender, EventArgs e)
        {
            Call(viewModel => viewModel.ChartContainerLayoutUpdated());
        }

        /// <summary>
        /// A period button or menu item holds its TimePeriodInfo as data context.
        /// </summary>
        private void TimePeriodClick(object sender, RoutedEventArgs e)
        {
            // The cast throws if the sender is not a FrameworkElement. A sender whose data context
            // is not a TimePeriodInfo is ignored.
            var timePeriod = ((FrameworkElement)sender).DataContext as TimePeriodInfo;
            if (timePeriod != null)
            {
                Call(viewModel => viewModel.OnTimePeriod(timePeriod));
            }
        }

        private void IndicatorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only IndicatorInfo selections are forwarded. A null selection, such as the one
            // produced by the reset below, falls through the check.
            var indicator = lstIndicatorList.SelectedItem as Models.IndicatorInfo;
            if (indicator != null)
            {
                Call(viewModel => viewModel.OnIndicatorAdded(indicator));
                // Clearing the selection lets the same indicator be picked again. It raises
                // SelectionChanged once more with no selection, which the null check ignores.
                lstIndicatorList.SelectedItem = null;
            }
        }

        /// <summary>
        /// The checked and unchecked states go to separate view model methods rather than passing a
        /// flag.
        /// </summary>
        private void DualAxisComparisonChecked(object sender, RoutedEventArgs e)
        {
            Call(viewModel => viewModel.OnDualAxisComparisonChecked());
        }

        private void DualAxisComparisonUnchecked(object sender, RoutedEventArgs e)
        {
            Call(viewModel => viewModel.OnDualAxisComparisonUnchecked());
        }
    }
}
