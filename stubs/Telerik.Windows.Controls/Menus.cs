// Stand-in for the outside library Telerik RadControls for WPF: RadMenu, RadMenuItem and RadContextMenu,
// built on the WPF Menu, MenuItem and ContextMenu.
namespace Telerik.Windows.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using Telerik.Windows;

    /// <summary>
    /// Menu bar. ItemClick bubbles up from every RadMenuItem clicked below it, with the item as
    /// OriginalSource.
    /// </summary>
    public class RadMenu : Menu
    {
        public static readonly RoutedEvent ItemClickEvent =
            EventManager.RegisterRoutedEvent("ItemClick", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenu));

        /// <summary>Items bound through ItemsSource are shown in RadMenuItems.</summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        public event RadRoutedEventHandler ItemClick
        {
            add { AddHandler(ItemClickEvent, value); }
            remove { RemoveHandler(ItemClickEvent, value); }
        }
    }

    /// <summary>
    /// Menu item. A click raises the WPF Click and Command as usual and then the ItemClick event of the
    /// menu that holds it. An item marked IsSeparator is a divider: it is drawn as a separator line and
    /// takes no clicks and no focus.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        public static readonly DependencyProperty IsSeparatorProperty =
            DependencyProperty.Register("IsSeparator", typeof(bool), typeof(RadMenuItem),
                new FrameworkPropertyMetadata(false, OnIsSeparatorChanged));

        private static readonly ControlTemplate SeparatorTemplate = CreateSeparatorTemplate();

        static RadMenuItem()
        {
            TemplateProperty.OverrideMetadata(typeof(RadMenuItem), new FrameworkPropertyMetadata(null, null, CoerceTemplate));
        }

        public bool IsSeparator
        {
            get { return (bool)GetValue(IsSeparatorProperty); }
            set { SetValue(IsSeparatorProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        /// <summary>
        /// The RadMenu or RadContextMenu at the top of the item chain this item belongs to, or null while
        /// the item is in no menu.
        /// </summary>
        public MenuBase Menu
        {
            get
            {
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this);
                while (owner is MenuItem)
                {
                    owner = ItemsControl.ItemsControlFromItemContainer(owner);
                }

                return owner as MenuBase;
            }
        }

        protected override void OnClick()
        {
            if (IsSeparator)
            {
                return;
            }

            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(RadMenu.ItemClickEvent, this));
        }

        private static void OnIsSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (RadMenuItem)d;
            bool isSeparator = (bool)e.NewValue;
            item.Focusable = !isSeparator;
            item.IsHitTestVisible = !isSeparator;
            item.CoerceValue(TemplateProperty);
        }

        private static object CoerceTemplate(DependencyObject d, object baseValue)
        {
            return ((RadMenuItem)d).IsSeparator ? SeparatorTemplate : baseValue;
        }

        private static ControlTemplate CreateSeparatorTemplate()
        {
            var template = new ControlTemplate(typeof(RadMenuItem)) { VisualTree = new FrameworkElementFactory(typeof(Separator)) };
            template.Seal();
            return template;
        }
    }

    /// <summary>
    /// Context menu set on an element through the attached ContextMenu property. The routed event named
    /// by EventName (right button up unless set) on that element opens it at the mouse: Opening is
    /// raised first and a handler that marks it handled keeps the menu closed. GetClickedElement then
    /// tells which element under the mouse opened it.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                new PropertyMetadata(null, OnContextMenuChanged));

        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(RadContextMenu),
                new PropertyMetadata("MouseRightButtonUp", OnEventNameChanged));

        public static readonly RoutedEvent OpeningEvent =
            EventManager.RegisterRoutedEvent("Opening", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        public static readonly RoutedEvent ItemClickEvent = RadMenu.ItemClickEvent.AddOwner(typeof(RadContextMenu));

        private UIElement _owner;
        private RoutedEvent _openEvent;
        private DependencyObject _clickedElement;

        /// <summary>The element the menu is set on (through the attached ContextMenu property), or null.</summary>
        public UIElement UIElement
        {
            get { return _owner; }
        }

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public event RadRoutedEventHandler Opening
        {
            add { AddHandler(OpeningEvent, value); }
            remove { RemoveHandler(OpeningEvent, value); }
        }

        public event RadRoutedEventHandler ItemClick
        {
            add { AddHandler(ItemClickEvent, value); }
            remove { RemoveHandler(ItemClickEvent, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        /// <summary>
        /// The nearest element of type T at or above the element the opening mouse event came from, or
        /// null when the menu was not opened by that event or no such element is there.
        /// </summary>
        public T GetClickedElement<T>() where T : class
        {
            DependencyObject element = _clickedElement;
            while (element != null)
            {
                T match = element as T;
                if (match != null)
                {
                    return match;
                }

                element = ParentOfTypeExtensions.GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// Opens the menu on its element (also used by the automation peer): raises Opening and opens
        /// unless a handler marked it handled.
        /// </summary>
        internal void Open(DependencyObject clickedElement)
        {
            _clickedElement = clickedElement;
            if (_owner != null)
            {
                PlacementTarget = _owner;
            }

            var args = new RadRoutedEventArgs(OpeningEvent, this);
            RaiseEvent(args);
            if (!args.Handled)
            {
                IsOpen = true;
            }
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldMenu = e.OldValue as RadContextMenu;
            if (oldMenu != null)
            {
                oldMenu.Detach();
            }

            var newMenu = e.NewValue as RadContextMenu;
            var owner = d as UIElement;
            if (newMenu != null && owner != null)
            {
                newMenu.Attach(owner);
            }
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (RadContextMenu)d;
            UIElement owner = menu._owner;
            if (owner != null)
            {
                menu.Detach();
                menu.Attach(owner);
            }
        }

        private void Attach(UIElement owner)
        {
            _owner = owner;

            // The menu is not in the element's tree, so its bindings would find no data context: it
            // takes the element's own unless it has one set.
            if (ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
            {
                SetBinding(DataContextProperty, new Binding("DataContext") { Source = owner });
            }

            _openEvent = FindRoutedEvent(owner.GetType(), EventName);
            if (_openEvent != null)
            {
                owner.AddHandler(_openEvent, new RoutedEventHandler(OnOwnerOpenEvent));
            }
        }

        private void Detach()
        {
            if (_owner != null && _openEvent != null)
            {
                _owner.RemoveHandler(_openEvent, new RoutedEventHandler(OnOwnerOpenEvent));
            }

            if (_owner != null && BindingOperations.IsDataBound(this, DataContextProperty))
            {
                BindingOperations.ClearBinding(this, DataContextProperty);
            }

            _owner = null;
            _openEvent = null;
        }

        private void OnOwnerOpenEvent(object sender, RoutedEventArgs e)
        {
            Open(e.OriginalSource as DependencyObject);
            e.Handled = IsOpen;
        }

        private static RoutedEvent FindRoutedEvent(Type ownerType, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return EventManager.GetRoutedEvents()
                .FirstOrDefault(routedEvent => routedEvent.Name == name && routedEvent.OwnerType.IsAssignableFrom(ownerType));
        }
    }
}
