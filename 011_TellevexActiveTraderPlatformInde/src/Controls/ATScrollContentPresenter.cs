/*
 * A content control with its own default style key and a bindable CanContentScroll flag that
 * defaults to false. The class does not act on the flag itself, so any effect comes from the style
 * or bindings that read it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATScrollContentPresenter : ContentControl
    {
        public static readonly DependencyProperty CanContentScrollProperty = DependencyProperty.Register("CanContentScroll", typeof(bool), typeof(ATScrollContentPresenter), new PropertyMetadata(false));

        public ATScrollContentPresenter()
        {
            this.DefaultStyleKey = typeof(ATScrollContentPresenter);
        }

        public bool CanContentScroll
        {
            get { return (bool)GetValue(CanContentScrollProperty); }
            set { SetValue(CanContentScrollProperty, value); }
        }
    }
}
