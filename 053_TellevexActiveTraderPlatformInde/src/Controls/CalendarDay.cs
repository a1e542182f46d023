/*
 * Attached boolean properties that, when set to true on a calendar day button, add a highlighting
 * behavior or a selectable-day behavior to that button's behavior collection through
 * System.Windows.Interactivity. Each behavior gets its date from the button's DataContext straight
 * away. Its link to the enclosing HighlightedDatePickerControl waits for the button's Loaded
 * event, because that ancestor can only be found once the button sits in a tree. The ancestor
 * search walks visual parents and falls back to logical parents.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class CalendarDay
    {
        #region Properties

        /// <summary>
        /// Setting this to true on a CalendarDayButton attaches a DayHighlightingBehavior to it; on
        /// any other element it has no effect.
        /// </summary>
        public static readonly DependencyProperty EnableDayHighlightingBehaviorProperty =
            DependencyProperty.RegisterAttached(
                "EnableDayHighlightingBehavior",
                typeof (bool),
                typeof (CalendarDay),
                new PropertyMetadata(false, OnEnableDayHighlightingChanged));

        /// <summary>
        /// Setting this to true attaches a SelectableDayBehavior, which then drives the button's
        /// IsEnabled from a date comparison.
        /// </summary>
        public static readonly DependencyProperty EnableSelectableDayBehaviorProperty =
            DependencyProperty.RegisterAttached(
                "EnableSelectableDayBehavior",
                typeof(bool),
                typeof(CalendarDay),
                new PropertyMetadata(false, OnEnableSelectableDayBehaviorChanged));

        #endregion

        #region Handlers

        private static void OnEnableDayHighlightingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dayButton = d as CalendarDayButton;
            var isEnabled = (bool) e.NewValue;

            // Elements that are not a CalendarDayButton are ignored, and only a change to true
            // does anything; no branch removes a behavior when the value returns to false.
            if (dayButton != null)
            {
                if (isEnabled)
                {
                    var behaviors = Interaction.GetBehaviors(dayButton);
                    var dayHighlightingBehavior = new DayHighlightingBehavior();

                    // The binding to the picker is made on Loaded because before that the button
                    // has no parents to search; each later Loaded event runs this handler again
                    // and sets the binding anew.
                    dayButton.Loaded += (sender, eventArgs) =>
                    {
                        var highlightedDatesBinding = new Binding("HighlightedDates")
                        {
                            Source = FindAncestor<HighlightedDatePickerControl>(dayButton)
                        };
                        BindingOperations.SetBinding(dayHighlightingBehavior,
                                                     DayHighlightingBehavior.HighlightedDatesProperty,
                                                     highlightedDatesBinding);
                    };

                    // Date follows the button's DataContext, which the behavior expects to be a
                    // DateTime; each change re-runs the behavior's state check.
                    var dataThingy = new Binding("DataContext") {Source = dayButton};
                    BindingOperations.SetBinding(dayHighlightingBehavior,
                                                 DayHighlightingBehavior.DateProperty,
                                                 dataThingy);
                    behaviors.Add(dayHighlightingBehavior);

                }
            }
        }

        private static void OnEnableSelectableDayBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dayButton = d as CalendarDayButton;
            var isEnabled = (bool) e.NewValue;

            if (dayButton != null)
            {
                if (isEnabled)
                {
                    var behaviors = Interaction.GetBehaviors(dayButton);
                    var dayHighlightingBehavior = new SelectableDayBehavior();

                    // Same deferred lookup as for highlighting, here feeding the picker's
                    // SelectionStartDate into StartDate.
                    dayButton.Loaded += (sender, eventArgs) =>
                    {
                        var selectionStartDateBinding = new Binding("SelectionStartDate")
                        {
                            Source = FindAncestor<HighlightedDatePickerControl>(dayButton)
                        };
                        BindingOperations.SetBinding(dayHighlightingBehavior,
                                                     SelectableDayBehavior.StartDateProperty,
                                                     selectionStartDateBinding);
                    };

                    var dataThingy = new Binding("DataContext") { Source = dayButton };
                    BindingOperations.SetBinding(dayHighlightingBehavior,
                                                 SelectableDayBehavior.DisplayDateProperty,
                                                 dataThingy);
                    behaviors.Add(dayHighlightingBehavior);
                }
            }
        }

        #endregion

        #region Methods

        public static bool GetEnableDayHighlightingBehavior(DependencyObject obj)
        {
            return (bool) obj.GetValue(EnableDayHighlightingBehaviorProperty);
        }

        public static void SetEnableDayHighlightingBehavior(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableDayHighlightingBehaviorProperty, value);
        }

        public static bool GetEnableSelectableDayBehavior(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableSelectableDayBehaviorProperty);
        }

        public static void SetEnableSelectableDayBehavior(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableSelectableDayBehaviorProperty, value);
        }

        /// <summary>
        /// Returns the first ancestor whose runtime type is exactly T, so a subclass of T is passed
        /// over because the check compares types rather than using is. Returns null when the root
        /// is reached without a match.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject element)
            where T : DependencyObject
        {
            DependencyObject parent = GetImmediateParent(element);

            while (parent != null && parent.GetType() != typeof(T))
            {
                parent = GetImmediateParent(parent);
            }
            if (parent == null) return null;
            return (T)parent;
        }

        private static DependencyObject GetImmediateParent(DependencyObject child)
        {
            // The visual parent is tried first; an element that has no visual parent may still
            // have a logical Parent, which is used instead.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null && child is FrameworkElement)
            {
                parent = ((FrameworkElement)child).Parent;
            }
            return parent;
        }

        #endregion
    }
}
