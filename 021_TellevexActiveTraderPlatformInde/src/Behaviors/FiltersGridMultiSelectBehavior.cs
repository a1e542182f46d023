/*
 * Copies a RadGridView's selection into a bindable SelectedItems collection and an
 * AreMultipleRowsSelected flag. OnAttached creates a fresh collection and subscribes to
 * SelectionChanged. Each change clears the collection, copies in the grid's current selection, and
 * then sets the flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class FiltersGridMultiSelectBehavior : Behavior<RadGridView>
    {
        public static readonly DependencyProperty AreMultipleRowsSelectedProperty =
            DependencyProperty.Register("AreMultipleRowsSelected", typeof(bool), typeof(FiltersGridMultiSelectBehavior),
                                        new PropertyMetadata(false));

        public bool AreMultipleRowsSelected
        {
            get { return (bool)GetValue(AreMultipleRowsSelectedProperty); }
            set { SetValue(AreMultipleRowsSelectedProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<Object>),
            typeof(FiltersGridMultiSelectBehavior),
            new PropertyMetadata(null));

        public ObservableCollection<Object> SelectedItems
        {
            get { return (ObservableCollection<Object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        protected override void OnAttached()
        {
            // A new collection is created per attach and afterwards only changed in place, so
            // anything bound to it keeps seeing the same instance.
            SelectedItems = new ObservableCollection<object>();
            AssociatedObject.SelectionChanged += OnAssociatedObjectSelectionChanged;
            base.OnAttached();
        }

        private void OnAssociatedObjectSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // The copy is rebuilt from scratch instead of applying the event's added and removed
            // items. Observers see a Reset and then one Add per selected item.
            SelectedItems.Clear();
            if (AssociatedObject.SelectedItems != null &&
                AssociatedObject.SelectedItems.Count > 0)
            {
                foreach (var selectedItem in AssociatedObject.SelectedItems)
                {
                    SelectedItems.Add(selectedItem);
                }
            }


            // With zero or one row selected, or a null selection, the flag is false. With two or
            // more rows it is true.
            if (AssociatedObject.SelectedItems != null &&
                AssociatedObject.SelectedItems.Count > 1)
            {
                AreMultipleRowsSelected = true;
            }
            else
            {
                AreMultipleRowsSelected = false;
            }
        }
    }
}
