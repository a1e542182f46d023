namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows;

    /// <summary>
    /// The modal window a ticket opens in from the Orders tool (replace order): the ticket is its
    /// Content, the ticket's header its HeaderContent; the ticket sets DialogResult when it is done.
    /// </summary>
    [Export("ATModalWindowWithView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ATModalWindowWithView : ATModalWindow
    {
        public static readonly DependencyProperty HeaderContentProperty =
            DependencyProperty.Register("HeaderContent", typeof(object), typeof(ATModalWindowWithView), new PropertyMetadata(null));

        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

    }
}
