/*
 * Shows a collection of price slider items in a panel that appears only while the collection has
 * items and collapses when the pointer leaves it. Setting the DetailsItems dependency property
 * copies the new collection into DetailsControlItems, which raises PropertyChanged so bindings
 * refresh. The same callback then sets visibility from that collection's count. A mouse-leave
 * handler is attached once in the default constructor and removed again when the control unloads.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;

    /// <summary>
    /// TADetails Control
    /// </summary>
    public partial class TADetailsControl : UserControl, INotifyPropertyChanged
    {
        public TADetailsControl()
        {
            InitializeComponent();
            //deregister the click handlers in case a control was initialized then load again (after an item has been deleted)... this 
            //can only result in one handler being cached
            MouseLeave -= OnMouseLeave;
            MouseLeave += OnMouseLeave;

        }

        /// <summary>
        /// Skips InitializeComponent and the mouse-leave subscription, so this instance has no XAML
        /// content and never hides itself; the flag's value is not read.
        /// </summary>
        public TADetailsControl(bool unitTest)
        {
        }

        /// <summary>
        /// Undoes the subscription made in the default constructor; removing a handler that is not
        /// attached has no effect.
        /// </summary>
        private void TADetailsControlUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            MouseLeave -= OnMouseLeave;
        }

        /// <summary>
        /// Fired when notified that value changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyChangedEventArgs"></param>
        public void OnPropertyChanged(PropertyChangedEventArgs propertyChangedEventArgs)
        {
            //raise the event
            if (PropertyChanged != null)
            {
                // Sends this control as the sender; with no subscribers nothing is raised.
                PropertyChanged(this, propertyChangedEventArgs);
            }
        }

        //handle mouse leave events to hide the control
        private void OnMouseLeave(object sender, MouseEventArgs mouseButtonEventArgs)
        {
            // Collapsed also removes the control from layout, and it shows again only when
            // DetailsItems is next set to a non-empty collection.
            Visibility = Visibility.Collapsed;
        }

        #region DetailsItems DependencyProperty

        /// <summary>
        /// DetailsItems Dependency Property
        /// </summary>
        public static readonly DependencyProperty DetailsItemsProperty =
            DependencyProperty.Register("DetailsItems", typeof(ObservableCollection<IPriceSliderItem>),
                typeof(TADetailsControl), new PropertyMetadata(null, OnDetailItemsPropertyChanged));

        /// <summary>
        /// Gets or sets the DetailsItems property.
        /// </summary>
        [Description("My property description")]
        [Category("My property category")]
        public ObservableCollection<IPriceSliderItem> DetailsDetailsItems
        {
            // Backed by the property registered under the name "DetailsItems", so XAML bindings
            // and styles must use that name.
            get { return (ObservableCollection<IPriceSliderItem>)GetValue(DetailsItemsProperty); }
            set { SetValue(DetailsItemsProperty, value); }
        }

        /// <summary>
        /// Runs on each new value of DetailsItems. For example, assigning a collection of 3 items
        /// makes the control Visible, while null or an empty collection collapses it. Adding or
        /// removing items inside the same collection does not rerun this, so visibility stays as it
        /// was.
        /// </summary>
        private static void OnDetailItemsPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var detailsControl = dependencyObject as TADetailsControl;
            if (detailsControl != null)
            {
                // Stores the same instance that was assigned, so DetailsControlItems may become
                // null here.
                detailsControl.DetailsControlItems = (ObservableCollection<IPriceSliderItem>)dependencyPropertyChangedEventArgs.NewValue;
                if (detailsControl.DetailsControlItems != null && detailsControl.DetailsControlItems.Count > 0)
                {
                    detailsControl.Visibility = Visibility.Visible;
                }
                else
                {
                    detailsControl.Visibility = Visibility.Collapsed;
                }
                
            }
        }

        /// <summary>
        /// Holds an empty collection, not null, until DetailsItems first changes.
        /// </summary>
        private ObservableCollection<IPriceSliderItem> _detailsControlItems = new ObservableCollection<IPriceSliderItem>();

        public ObservableCollection<IPriceSliderItem> DetailsControlItems
        {
            get
            {

                return _detailsControlItems;
            }
            set
            {
                _detailsControlItems = value;
                // Notifies on every set, even when the same instance is assigned again.
                OnPropertyChanged(new PropertyChangedEventArgs("DetailsControlItems"));
            }
        }

        #endregion
    }
}
