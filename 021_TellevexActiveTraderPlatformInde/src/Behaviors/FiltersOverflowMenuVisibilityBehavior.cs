/*
 * Switches the children of an overflow panel between plain buttons and a RadMenu, depending on
 * whether the filters panel still fits. FiltersContainer and OverflowContainer come in through
 * dependency properties. Once the attached panel has loaded, its SizeChanged events are watched,
 * and setting FiltersContainer also hooks that panel's SizeChanged. Every size change or IsDocked
 * change runs UpdateVisibility, which compares the right edge of the filters panel with the left
 * edge of the overflow panel. Children are toggled through opacity, IsEnabled and z-order rather
 * than Visibility, so each one keeps its layout space.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows.Interactivity;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class FiltersOverflowMenuVisibilityBehavior : Behavior<Panel>
    {
        /// <summary>
        /// Setting this property hooks the new panel's SizeChanged event, so resizing the filters
        /// panel also updates the buttons and menu.
        /// </summary>
        public static readonly DependencyProperty FiltersContainerProperty =
            DependencyProperty.Register("FiltersContainer", typeof(Panel),
                                        typeof(FiltersOverflowMenuVisibilityBehavior),
                                        new PropertyMetadata(null, OnFiltersContainerChanged));

        public Panel FiltersContainer
        {
            get { return GetValue(FiltersContainerProperty) as Panel; }
            set { SetValue(FiltersContainerProperty, value); }
        }

        public static readonly DependencyProperty OverflowContainerProperty =
            DependencyProperty.Register("OverflowContainer", typeof(Panel),
                                        typeof(FiltersOverflowMenuVisibilityBehavior),
                                        new PropertyMetadata(null));

        public Panel OverflowContainer
        {
            get { return GetValue(OverflowContainerProperty) as Panel; }
            set { SetValue(OverflowContainerProperty, value); }
        }

        /// <summary>
        /// When true, the menu is shown whatever space is available, and any change to the value
        /// re-runs UpdateVisibility.
        /// </summary>
        public static readonly DependencyProperty IsDockedProperty =
            DependencyProperty.Register("IsDocked", typeof(bool), typeof(FiltersOverflowMenuVisibilityBehavior),
                                        new PropertyMetadata(false, OnIsDockedChanged));

        public bool IsDocked
        {
            get { return (bool)GetValue(IsDockedProperty); }
            set { SetValue(IsDockedProperty, value); }
        }

        protected override void OnAttached()
        {
            // SizeChanged is subscribed only after Loaded, so the first UpdateVisibility call
            // works with measured sizes.
            AssociatedObject.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.SizeChanged += OnSizeChanged;
            UpdateVisibility();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void OnFiltersContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void RegisterFiltersContainerSizeChangedEvent()
        {
            // Removing before adding stops the same panel from getting a second handler if the
            // property is set to it again.
            FiltersContainer.SizeChanged -= OnFiltersContainerSizeChanged;
            FiltersContainer.SizeChanged += OnFiltersContainerSizeChanged;
        }

        private void UpdateVisibility()
        {
            // Nothing happens until both containers are set. If either is null, neither branch
            // runs.
            if (!IsDocked && FiltersContainer != null && OverflowContainer != null)
            {
                Point overflowPosition = new Point();
                Point filtersPosition = new Point();
                // Each left edge is measured relative to that container's own parent panel.
                overflowPosition = OverflowContainer.TranslatePoint(new Point(0, 0), OverflowContainer.Parent as Panel);
                filtersPosition = FiltersContainer.TranslatePoint(new Point(0, 0), FiltersContainer.Parent as Panel);

                // The right edge is the left edge plus the desired width. For example, filters at
                // X=10 with width 300 end at 310. An overflow panel at 320 gives a gap of 10, so
                // buttons are shown; at 305 the gap is -5, so the menu is shown.
                filtersPosition.X = filtersPosition.X + FiltersContainer.DesiredSize.Width;
                // Convert.ToInt32 rounds to the nearest whole number, so a gap of 0.4 becomes 0
                // and counts as no room.
                int overflowGap = System.Convert.ToInt32(overflowPosition.X - filtersPosition.X);
                if (overflowGap <= 0) //FiltersContainer did act like stretch items.Need to show the overflow menu (RadMenu).
                {

                    // With no room, buttons become transparent, disabled and sent behind, while
                    // the RadMenu becomes opaque, enabled and brought to front. Children of any
                    // other type are left as they are.
                    for (int i = 0; i < OverflowContainer.Children.Count; i++)
                    {
                        var item = OverflowContainer.Children[i] as FrameworkElement;
                        if (item is Button)
                        {
                            item.Opacity = 0;
                            item.IsEnabled = false;
                            Panel.SetZIndex(item, 0);
                        }
                        else if (item is RadMenu)
                        {
                            item.Opacity = 1;
                            item.IsEnabled = true;
                            Panel.SetZIndex(item, 1);
                        }
                    }
                }
                else
                {
                    // With room, the same steps run in reverse: buttons come forward and the
                    // RadMenu is hidden and disabled.
                    for (int i = 0; i < OverflowContainer.Children.Count; i++)
                    {
                        var item = OverflowContainer.Children[i] as FrameworkElement;
                        if (item is Button)
                        {
                            item.Opacity = 1;
                            item.IsEnabled = true;
                            Panel.SetZIndex(item, 1);
                        }
                        else if (item is RadMenu)
                        {
                            item.Opacity = 0;
                            item.IsEnabled = false;
                            Panel.SetZIndex(item, 0);
                        }
                    }
                }


            }
            else if (IsDocked && OverflowContainer != null && FiltersContainer != null) // Docked, then all buttons should not be visible, RadMenu should be visible.
            {
                // When docked, the menu is forced on without measuring any gap.
                for (int i = 0; i < OverflowContainer.Children.Count; i++)
                {
                    var item = OverflowContainer.Children[i] as FrameworkElement;
                    if (item is Button)
                    {
                        item.Opacity = 0;
                        item.IsEnabled = false;
                        Panel.SetZIndex(item, 0);
                    }
                    else if (item is RadMenu)
                    {
                        item.Opacity = 1;
                        item.IsEnabled = true;
                        Panel.SetZIndex(item, 1);
                    }
                }
            }
        }

        private static void OnIsDockedChanged(DependencyObject dependencyObject,
                                              DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so this cast recovers the behavior instance whose IsDocked
            // changed.
            var behavior = dependencyObject as FiltersOverflowMenuVisibilityBehavior;
            if (behavior != null)
            {
                behavior.UpdateVisibility();
            }
        }

        private static void OnFiltersContainerChanged(DependencyObject dependencyObject,
                                                      DependencyPropertyChangedEventArgs e)
        {
            // Only a non-null panel gets a size handler. Setting the property to null registers
            // nothing.
            if (e.NewValue != null)
            {
                var behavior = dependencyObject as FiltersOverflowMenuVisibilityBehavior;
                if (behavior != null)
                {
                    behavior.RegisterFiltersContainerSizeChangedEvent();
                }
            }
        }
    }
}
