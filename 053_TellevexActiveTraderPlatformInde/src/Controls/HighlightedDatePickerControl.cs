/*
 * A date picker that carries two bindable values, HighlightedDates and SelectionStartDate, for the
 * calendar day behaviors to read. CalendarDay finds this control as an exact-type ancestor of each
 * day button and binds to these properties by name.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class HighlightedDatePickerControl : ATDatePicker
    {
        /// <summary>
        /// With no metadata the default is null and no change callback runs here; day buttons react
        /// through their own bindings.
        /// </summary>
        public static readonly DependencyProperty HighlightedDatesProperty = DependencyProperty.Register(
            "HighlightedDates",
            typeof(IEnumerable<DateTime>),
            typeof(HighlightedDatePickerControl),
            null);

        public IEnumerable<DateTime> HighlightedDates
        {
            get { return (IEnumerable<DateTime>) GetValue(HighlightedDatesProperty); }
            set { SetValue(HighlightedDatesProperty, value); }
        }

        public static readonly DependencyProperty SelectionStartDateProperty = DependencyProperty.Register(
            "SelectionStartDate",
            typeof(DateTime?),
            typeof(HighlightedDatePickerControl),
            null);

        public DateTime? SelectionStartDate
        {
            get { return (DateTime?)GetValue(SelectionStartDateProperty); }
            set { SetValue(SelectionStartDateProperty, value); }
        }
    }
}
