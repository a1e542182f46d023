// Stand-in for the outside library Telerik RadControls for WPF: the plain controls the project uses, each
// on the WPF control it stands nearest to.
namespace Telerik.Windows.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows;

    /// <summary>Tab control whose tabs for bound items are RadTabItems.</summary>
    public class RadTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTabItem();
        }
    }

    public class RadTabItem : TabItem
    {
    }

    /// <summary>Combo box whose items are shown in RadComboBoxItems.</summary>
    public class RadComboBox : ComboBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadComboBoxItem();
        }
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    /// <summary>Expander whose Expanded and Collapsed events carry RadRoutedEventArgs.</summary>
    public class RadExpander : Expander
    {
        public static readonly RoutedEvent RadExpandedEvent =
            EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadExpander));

        public static readonly RoutedEvent RadCollapsedEvent =
            EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadExpander));

        public new event RadRoutedEventHandler Expanded
        {
            add { AddHandler(RadExpandedEvent, value); }
            remove { RemoveHandler(RadExpandedEvent, value); }
        }

        public new event RadRoutedEventHandler Collapsed
        {
            add { AddHandler(RadCollapsedEvent, value); }
            remove { RemoveHandler(RadCollapsedEvent, value); }
        }

        protected override void OnExpanded()
        {
            base.OnExpanded();
            RaiseEvent(new RadRoutedEventArgs(RadExpandedEvent, this));
        }

        protected override void OnCollapsed()
        {
            base.OnCollapsed();
            RaiseEvent(new RadRoutedEventArgs(RadCollapsedEvent, this));
        }
    }

    public class RadWatermarkTextBox : TextBox
    {
    }

    /// <summary>
    /// Date and time picker. SelectionChanged reports the date picked and the one it replaced as the
    /// added and removed items.
    /// </summary>
    public class RadDateTimePicker : DatePicker
    {
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }
    }

    /// <summary>
    /// Base of the project's template selectors; the selection itself is the subclass's override.
    /// </summary>
    public class ConditionalDataTemplateSelector : DataTemplateSelector
    {
    }
}
