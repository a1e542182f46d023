namespace Tellevex.Kali.CommonUI.Util 
{
    using Tellevex.Kali.CommonUI.Services;
    using Tellevex.Kali.Common.Util;

    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Provides an attached property that removes a user control 
    /// from the layout when the value of the attached property changes.
    /// </summary>
    public static class ViewCloser
    {

        /// <summary>
        /// An attached property whose change removes the user control from the layout
        /// </summary>
        public static readonly DependencyProperty ViewCloseProperty =
                DependencyProperty.RegisterAttached(
                "ViewClose",
                typeof(bool?),
                typeof(ViewCloser),
                new PropertyMetadata(ViewCloseChanged));

        /// <summary>
        /// Closes the user control component
        /// </summary>
        /// <param name="d">The user control component</param>
        /// <param name="e">Event args</param>
        private static void ViewCloseChanged(DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            // Any change of value closes the view, including a change back to false or null, so
            // the stored bool? value itself is never read here.
            if (d is UserControl)
            {
                UserControl uc = d as UserControl;
                // A new factory is created on every close, so the layout service used is whatever
                // the factory returns at that moment.
                LayoutServiceFactory factory = ClassFactory.CreateInstance<LayoutServiceFactory>();
                factory.LayoutService.DeleteUIComponent(uc);
            }
        }

        /// <summary>
        /// No getter is defined, so this property can only be set from code and cannot be read back
        /// through a Get accessor.
        /// </summary>
        public static void SetViewClose(UserControl target, bool? value)
        {
            target.SetValue(ViewCloseProperty, value);
        }

    }

}
