/*
 * Fires the trigger's actions when the attached DatePicker's selected date changes, first pushing
 * the SelectedDate binding to its source so the actions see the new value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class DatePickerSelectedDateChangedTrigger : TriggerBase<DatePicker>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectedDateChanged += OnSelectedDateChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectedDateChanged -= OnSelectedDateChanged;
        }

        void OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a change from one date to another passes this check; clearing the date or
            // setting it from empty leaves one of the lists empty and fires nothing.
            if (e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
            {
                var dateTimePicker = sender as DatePicker;
                if (dateTimePicker != null)
                {
                    dateTimePicker.GetBindingExpression(DatePicker.SelectedDateProperty).UpdateSource();

                    InvokeActions(sender);
                }
            }
        }
    }
}
