/*
 * Enables or disables a calendar day button by comparing the day it shows with a start date, and
 * makes the button visible. A change to either DisplayDate or StartDate re-runs the check.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class SelectableDayBehavior : Behavior<CalendarDayButton>
    {
        /// <summary>
        /// Bound to the button's DataContext; values that are not a DateTime leave the button
        /// untouched.
        /// </summary>
        public static readonly DependencyProperty DisplayDateProperty = DependencyProperty.Register(
                "DisplayDate",
                typeof(object),
                typeof(SelectableDayBehavior),
                new PropertyMetadata(null, OnDisplayDateChanged)
            );

        public object DisplayDate
        {
            get { return GetValue(DisplayDateProperty); }
            set { SetValue(DisplayDateProperty, value); }
        }

        

        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register(
               "StartDate",
               typeof(DateTime?),
               typeof(SelectableDayBehavior),
               new PropertyMetadata(null, OnStartDateChanged)
           );

        public DateTime? StartDate
        {
            get { return (DateTime?) GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        private static void OnDisplayDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectableDayBehavior _this = (SelectableDayBehavior)d;
            _this.SetControlState();
        }

        private static void OnStartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectableDayBehavior _this = (SelectableDayBehavior)d;
            _this.SetControlState();
        }

        private void SetControlState()
        {
            if (this.AssociatedObject != null && this.DisplayDate is DateTime)
            {
                var displayDate = (DateTime) this.DisplayDate;

                // Assigning today's date raises OnStartDateChanged when the value differs, which
                // runs this method once more; on that nested run the value is already today, so no
                // further callback follows.
                StartDate = DateTime.Today;

                if (StartDate != null)
                {
                    // Only the date parts are compared, so times are ignored: with StartDate set
                    // to today, a day showing yesterday is disabled, while today or any later day
                    // is enabled.
                    if (displayDate.Date >= StartDate.Value.Date)
                    {
                        this.AssociatedObject.IsEnabled = true;
                    }
                    else
                    {
                        this.AssociatedObject.IsEnabled = false;
                    }
                }
                else
                {
                    this.AssociatedObject.IsEnabled = false;
                }

                // Visibility is set to Visible on every evaluation, disabled days included.
                this.AssociatedObject.Visibility = Visibility.Visible;
            }
        }


    }
}
