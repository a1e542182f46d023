namespace Tellevex.Kali.CommonUI.Util 
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This 'help' class works with the Browser control to exhibit the URL property
    /// </summary>
    public static class WebBrowserHelper
    {
        /// <summary>
        /// DependencyProperty for enabling data binding
        /// </summary>
        public static readonly DependencyProperty URLProperty =
            DependencyProperty.RegisterAttached("URL", typeof(string), typeof(WebBrowserHelper),
                new UIPropertyMetadata(null, URLPropertyChanged));

        /// <summary>
        /// Gets the associated URL with the attached Browser
        /// </summary>
        /// <param name="obj">A Browser</param>
        /// <returns>The URL associated with the Browser or
        /// null if none is specified.</returns>
        public static string GetURL(DependencyObject obj)
        {
            // Returns null when no URL has been set, because the property is registered with a
            // default of null.
            return (string)obj.GetValue(URLProperty);
        }

        /// <summary>
        /// Sets the URL property
        /// </summary>
        /// <param name="obj">The Browser to attach too</param>
        /// <param name="value">The value to set.  This should be a URL.</param>
        public static void SetURL(DependencyObject obj, string value)
        {
            obj.SetValue(URLProperty, value);
        }

        /// <summary>
        /// Event capture for when the URL has changed.
        /// </summary>
        /// <param name="o">The dependency object</param>
        /// <param name="e">Event args</param>
        public static void URLPropertyChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not WebBrowser controls are ignored, so attaching the property
            // elsewhere has no effect.
            if (o is WebBrowser)
            {
                WebBrowser browser = o as WebBrowser;
                string url = e.NewValue as string;
                // A null URL clears the browser source. Any other string must be an absolute URI,
                // or the Uri constructor throws a UriFormatException inside the property change.
                browser.Source = (url == null) ? null : new Uri(url);
            }
        }
    }

}
