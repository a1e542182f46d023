/*
 * Calls the view model's PostChartDataContextSet once, on the chart's first Loaded event, using
 * whatever DataContext the chart holds at that moment. Both handlers unsubscribe themselves, so a
 * chart that is unloaded and loaded again is not initialized a second time.
 */
using Tellevex.WealthLab.Chart.UserControls;
using System.Windows;
using System.Windows.Interactivity;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class InitializeChartBehavior : Behavior<Chart>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;
        }

        private void OnLoaded(object sender, System.EventArgs e)
        {
            var chart = AssociatedObject;

            // A DataContext of any other type, or none, makes this step a no-op, and the handler
            // is still removed below.
            var viewModel = chart?.DataContext as ViewModels.AdvancedChartViewModel;

            viewModel?.PostChartDataContextSet();

            AssociatedObject.Loaded -= OnLoaded;
        }

        private void OnUnloaded(object sender, System.EventArgs e)
        {
            // The Unloaded handler does nothing but detach itself.
            AssociatedObject.Unloaded -= OnUnloaded;
        }
    }
}
