/*
 * Keeps a list box in step with a chart combo box: whenever the combo box's selection changes, the
 * list box set in the ListBox property is scrolled back to its first item. The handler is
 * subscribed in OnAttached and removed in OnDetaching, so the behavior keeps no subscription on
 * the combo box after detaching.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tellevex.AdvancedChart.ViewModels;
using Tellevex.Components;
using System.Windows.Interactivity;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class ScrollPatternEventsListBoxToTopBehavior : Behavior<ChartComboBox>
    {
        public static readonly DependencyProperty ListBoxProperty =
            DependencyProperty.Register("ListBox", typeof(ListBox), typeof(ScrollPatternEventsListBoxToTopBehavior), new PropertyMetadata(null));

        public ListBox ListBox
        {
            get
            {
                return (ListBox)GetValue(ListBoxProperty);
            }
            set { SetValue(ListBoxProperty, value); }
        }


        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            ScrollListBoxToTop();
        }

        private void ScrollListBoxToTop()
        {
            // Does nothing while no list box is set or while it has no items, since there is then
            // no first item to bring into view.
            if (ListBox != null && ListBox.Items.Count > 0)
            {
                ListBox.ScrollIntoView(ListBox.Items[0]);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }
    }
}
