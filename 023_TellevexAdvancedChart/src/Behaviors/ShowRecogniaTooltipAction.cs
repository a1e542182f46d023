/*
 * Opens or closes a popup describing pattern events when the trigger fires with a
 * RecogniaTooltipSubject. To open it, Invoke searches the visual tree under the associated element
 * for the event element whose view model holds the same events as the subject. It then finds the
 * icon inside that element's template, points the popup and its inner list at the subject's view
 * model, and anchors the popup on the icon. A close request, or any failed lookup, closes the
 * popup instead. The inner list's binding is cleared once, on whichever comes first of unloading
 * or detaching.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.AdvancedChart.UserControls;
using Tellevex.AdvancedChart.ViewModels;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class ShowRecogniaTooltipAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty PopupProperty =
            DependencyProperty.Register("Popup", typeof(Popup), typeof(ShowRecogniaTooltipAction), new PropertyMetadata(null));

        /// <summary>
        /// Guards Cleanup so that removing the Unloaded handler and clearing the binding happen
        /// once, even when both Unloaded and OnDetaching fire.
        /// </summary>
        private bool _isCleanedUp;

        public Popup Popup
        {
            get
            {
                return (Popup)GetValue(PopupProperty);
            }
            set { SetValue(PopupProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Unloaded += AssociatedObjectUnloaded;
        }

        protected override void Invoke(object parameter)
        {
            var tooltipSubject = parameter as RecogniaTooltipSubject;
            // Parameters of any other type are ignored and leave the popup as it is.
            if (tooltipSubject == null)
            {
                return;
            }

            var recogniaTooltipPopup = Popup;
            if (recogniaTooltipPopup != null)
            {
                if (tooltipSubject.IsOpen)
                {
                    // The search is lazy, so FirstOrDefault stops walking the tree at the first
                    // element whose view model's events match.
                    var recogniaElementIcon = GetChildrenRecursive(AssociatedObject).OfType<RecogniaEventElement>()
                        .FirstOrDefault(elem =>
                        {
                            var vm = elem.DataContext as RecogniaEventViewModel;
                            return vm != null && IsEqual(vm.RecogniaEvents, tooltipSubject.RecogniaEventViewModel.RecogniaEvents);
                        });
                    if (recogniaElementIcon != null)
                    {
                        // The element's first visual child is taken as its template root, and
                        // PART_Icon is looked up by name from there; the popup is later placed
                        // against this icon.
                        var recogniaEventIcon = ((FrameworkElement)VisualTreeHelper.GetChild(recogniaElementIcon, 0)).FindName("PART_Icon") as RecogniaEventIcon;
                        if (recogniaEventIcon != null)
                        {
                            recogniaTooltipPopup.DataContext = tooltipSubject.RecogniaEventViewModel;
                            // The list's ItemsSource is set through a binding rather than assigned
                            // directly, which is what ClearBinding later removes with ClearValue.
                            var binding = new Binding("RecogniaEvents") { Source = recogniaTooltipPopup.DataContext };
                            var eventPopup = GetEventPopup();
                            if (eventPopup != null)
                            {
                                eventPopup.SetBinding(ItemsControl.ItemsSourceProperty, binding);
                            }

                            tooltipSubject.RecogniaEventViewModel.RefreshCommandCanExecuteState();
                            recogniaTooltipPopup.PlacementTarget = recogniaEventIcon;
                            // Returning here skips the close below, which handles both a close
                            // request and every lookup that found no icon.
                            recogniaTooltipPopup.IsOpen = true;
                            return;
                        }
                    }
                }

                recogniaTooltipPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Yields every visual descendant in pre-order: each child, then all of that child's
        /// descendants, before moving on to its next sibling.
        /// </summary>
        private static IEnumerable<DependencyObject> GetChildrenRecursive(DependencyObject element)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (var subChild in GetChildrenRecursive(child))
                {
                    yield return subChild;
                }
            }
        }

        /// <summary>
        /// Compares by membership with Contains, ignoring order: {A, B} matches {B, A}, two empty
        /// collections never match, and since only counts and membership are checked, {A, A} also
        /// matches {A, B}.
        /// </summary>
        private bool IsEqual(System.Collections.ObjectModel.Collection<RecogniaEventModel> events1, System.Collections.ObjectModel.Collection<RecogniaEventModel> events2)
        {
            if (events1.Count == 0 || events1.Count != events2.Count)
            {
                return false;
            }

            return events1.All(events2.Contains);
        }

        private RecogniaEventPopup GetEventPopup()
        {
            return Popup.Child as RecogniaEventPopup;
        }

        private void Cleanup()
        {
            if (_isCleanedUp)
            {
                return;
            }

            _isCleanedUp = true;
            AssociatedObject.Unloaded -= AssociatedObjectUnloaded;
            ClearBinding();
        }

        private void ClearBinding()
        {
            if (Popup == null)
            {
                return;
            }

            RecogniaEventPopup eventPopup = GetEventPopup();
            if (eventPopup != null)
            {
                eventPopup.ClearValue(ItemsControl.ItemsSourceProperty);
            }
        }

        protected override void OnDetaching()
        {
            Cleanup();

            base.OnDetaching();
        }

        /// <summary>
        /// Handler for the unloaded event for the associated object, which is an indicator the object is being destroyed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            Cleanup();
        }
    }
}
