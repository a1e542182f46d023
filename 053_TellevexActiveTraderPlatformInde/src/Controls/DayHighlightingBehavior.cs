/*
 * Puts a calendar day button into a HighlightedDay or NotHighlightedDay visual state, depending on
 * whether its date is in a list of highlighted dates. A new Date or a new HighlightedDates value
 * triggers a re-evaluation, and the date actually tested is the button's DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class DayHighlightingBehavior : Behavior<CalendarDayButton>
    {

        public static readonly DependencyProperty HighlightedDatesProperty = DependencyProperty.Register(
            "HighlightedDates",
            typeof(IEnumerable<DateTime>),
            typeof(DayHighlightingBehavior),
            new PropertyMetadata(null, OnHighlightedDatesChanged));

        /// <summary>
        /// Typed as object because it is bound to the button's DataContext; its value is never
        /// read, and it serves only to re-run the state check when the DataContext changes.
        /// </summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register(
            "Date",
            typeof(object),
            typeof(DayHighlightingBehavior),
            new PropertyMetadata(null, OnDateChanged)
        );

        static DayHighlightingBehavior()
        {
            
        }

        private static void OnDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = (DayHighlightingBehavior)d;
            _this.SetHighlightedState();
        }

        public IEnumerable<DateTime> HighlightedDates
        {
            get { return (IEnumerable<DateTime>)GetValue(HighlightedDatesProperty); }
            set { SetValue(HighlightedDatesProperty, value); }
        }

        private static void OnHighlightedDatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = (DayHighlightingBehavior)d;
            _this.SetHighlightedState();
        }

        private void SetHighlightedState()
        {
            // Changes that arrive before the behavior is attached to a button are not applied
            // until the next change.
            if (this.AssociatedObject != null)
            {
                 VisualStateManager.GoToState(this.AssociatedObject, GetVisualState(), true);
            }
        }

        private string GetVisualState()
        {
            var result = "NotHighlightedDay";
            // Anything other than a DateTime, including null, yields NotHighlightedDay.
            if (this.AssociatedObject.DataContext is DateTime)
            {
                var date = (DateTime)this.AssociatedObject.DataContext;
                // Contains uses DateTime equality, so an entry for the same day with a different
                // time of day does not match; a null list highlights nothing.
                if (this.HighlightedDates != null && this.HighlightedDates.Contains(date))
                {
                    
                    result = "HighlightedDay";
                    
                }
            }

            return result;
        }
    }
}
