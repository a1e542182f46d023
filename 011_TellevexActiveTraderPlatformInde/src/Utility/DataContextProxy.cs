namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System.Windows;

    /// <summary>
    /// A resource that hands a view's data context to elements outside its visual tree (grid
    /// columns, context menus): the view sets DataSource, and those elements bind to
    /// {Binding DataSource.Property, Source={StaticResource dataContextProxy}}.
    /// </summary>
    public class DataContextProxy : Freezable
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(object), typeof(DataContextProxy), new PropertyMetadata(null));

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new DataContextProxy();
        }
    }
}
