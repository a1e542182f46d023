/*
 * Watches the chart's size and, unless the view model says the chart is a miniature, turns toolbar
 * parts on or off and sets overflow flags on the chart options by comparing the chart's actual
 * width with fixed pixel thresholds. Attaching subscribes to SizeChanged and detaching
 * unsubscribes.
 */
using Tellevex.WealthLab.Chart.UserControls;
using System.Windows;
using System.Windows.Interactivity;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class ChartResizingBehavior : Behavior<Chart>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SizeChanged += OnChartSizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.SizeChanged -= OnChartSizeChanged;
        }

        private void OnChartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var chart = AssociatedObject;
            var viewModel = chart?.DataContext as ViewModels.AdvancedChartViewModel;
            // A miniature chart is skipped, so its options keep whatever values the last full-size
            // resize left.
            if (viewModel != null && !viewModel.ChartViewExpandedState.IsChartMiniature)
            {
                RearrangeChart(viewModel.AdvancedChartOptions, chart.ActualWidth);
            }
        }

        /// <summary>
        /// Each flag depends only on the current width, so repeated resizes never build on earlier
        /// results. For example, a width of 500 hides frequency text, the time-period panel and
        /// zoom text, and shows the time-period menu and the overflow menu. It also marks zoom as
        /// overflowed but leaves settings, abbreviated labels, technical analysis and compare as
        /// they are at full size, and keeps the date pickers visible.
        /// </summary>
        private void RearrangeChart(Models.AdvancedChartOptions advancedChartOptions, double actualWidth)
        {
            advancedChartOptions.Visibilities.IsTimeFrameButtonVisible = true;
            advancedChartOptions.Visibilities.IsMainFrequencyGridVisible = true;
            advancedChartOptions.Visibilities.IsFrequencyTextVisible = (actualWidth >= 720);
            advancedChartOptions.Visibilities.IsTimePeriodPanelVisible = (actualWidth >= 670);
            advancedChartOptions.Visibilities.IsTimePeriodMenuVisible = (actualWidth < 670);
            advancedChartOptions.Visibilities.IsZoomTextVisible = (actualWidth >= 580);
            advancedChartOptions.Visibilities.IsOverflowMenuVisible = (actualWidth < 535);
            advancedChartOptions.ZoomOverflowed = (actualWidth < 535);
            advancedChartOptions.SettingsOverflowed = (actualWidth < 485);
            advancedChartOptions.ShowAbbreviateLabels = (actualWidth < 470);
            advancedChartOptions.TechnicalAnalysisOverflowed = (actualWidth < 420);
            advancedChartOptions.Visibilities.IsDatePickersVisible = (actualWidth >= 355);
            advancedChartOptions.CompareOverflowed = (actualWidth < 295);
        }
    }
}
