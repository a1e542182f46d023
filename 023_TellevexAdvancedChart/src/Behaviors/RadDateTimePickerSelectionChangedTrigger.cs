/*
 * Fires the trigger's actions when the attached Telerik RadDateTimePicker replaces one selected
 * value with another, after pushing its SelectedDate binding to the source.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class RadDateTimePickerSelectionChangedTrigger : TriggerBase<RadDateTimePicker>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a value from nothing, or clearing it, leaves one list empty and fires
            // nothing.
            if (e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
            {
                var dateTimePicker = sender as RadDateTimePicker;
                // The binding is pushed before the actions run, so they read the newly selected
                // date from the source.
                dateTimePicker.GetBindingExpression(RadDateTimePicker.SelectedDateProperty).UpdateSource();
                InvokeActions(sender);
            }
        }
    }
}
