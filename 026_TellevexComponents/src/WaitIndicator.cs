/*
 * Switches its control template between the Busy and NotBusy visual states of the BusyState group.
 * IsBusy defaults to true, and each change to it, as well as each newly applied template, calls
 * RefreshBusyState so that the visual state tracks the property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Tellevex.Components
{
    [TemplateVisualState(Name = BUSY_NAME, GroupName = BUSY_STATE_GROUP)]
    [TemplateVisualState(Name = NOTBUSY_NAME, GroupName = BUSY_STATE_GROUP)]
    public class WaitIndicator : ContentControl
    {
        private const string NOTBUSY_NAME = "NotBusy";
        private const string BUSY_NAME = "Busy";
        private const string BUSY_STATE_GROUP = "BusyState";


        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(WaitIndicator), new PropertyMetadata(true, OnIsBusyChanged));

        public WaitIndicator()
        {
            this.IsTabStop = false;
        }

        static WaitIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaitIndicator), new FrameworkPropertyMetadata(typeof(WaitIndicator)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RefreshBusyState();
        }

        protected void RefreshBusyState()
        {

            // Passing true plays the template's transitions, and if the template lacks the named
            // state, GoToState returns false and nothing changes.
            VisualStateManager.GoToState(this, IsBusy ? BUSY_NAME : NOTBUSY_NAME, true);
        }

        [Category("Common Properties"), Description("Turn on or off the wait indicator")]
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// Dependency property callbacks are static, so d is cast back to the instance whose value
        /// changed.
        /// </summary>
        protected static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WaitIndicator)d).RefreshBusyState();
        }
    }
}
