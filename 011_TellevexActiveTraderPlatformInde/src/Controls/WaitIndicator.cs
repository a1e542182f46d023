/*
 * Content control that shows a Busy or NotBusy visual state from its IsBusy dependency property.
 * The property-changed callback and OnApplyTemplate both route through RefreshBusyState. The
 * template therefore reflects the property whether the value was set before or after the template
 * existed.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [TemplateVisualState(Name = NOTBUSY_NAME, GroupName = "BusyState")]
    [TemplateVisualState(Name = BUSY_NAME, GroupName = "BusyState")]
    public class WaitIndicator : ContentControl
    {
        #region Fields 
        private const string NOTBUSY_NAME = "NotBusy";
        private const string BUSY_NAME = "Busy";
        /// <summary>
        /// Defaults to true, so a new indicator shows Busy until IsBusy is set to false.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
           DependencyProperty.Register("IsBusy", typeof(bool), typeof(WaitIndicator),
           new PropertyMetadata(true, new PropertyChangedCallback(OnIsBusyChanged)));
        #endregion
        #region Static Methods 
        static WaitIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaitIndicator),
                                                     new FrameworkPropertyMetadata(typeof(WaitIndicator)));
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Takes the indicator out of keyboard tab navigation.
        /// </summary>
        public WaitIndicator()
        {
            this.IsTabStop = false;
        }
        #endregion
        #region Methods 
        /// <summary>
        /// Re-applies the current state, since a change made before the template existed had no
        /// states to move to.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RefreshBusyState();
        }
        /// <summary>
        /// Protected, so a subclass can re-sync the state itself; transitions are requested with
        /// animation enabled.
        /// </summary>
        protected void RefreshBusyState()
        {
            if (IsBusy)
            {
                VisualStateManager.GoToState(this, BUSY_NAME, true);
            }
            else
            {
                VisualStateManager.GoToState(this, NOTBUSY_NAME, true);
            }
        }
        #endregion
        #region Properties
        [Category("Common Properties")]
        [Description("Turn on or off the wait indicator")]
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
        #endregion
        #region DependencyProperty Change Callbacks
        protected static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WaitIndicator)d).RefreshBusyState();
        }
        #endregion
    }
}
