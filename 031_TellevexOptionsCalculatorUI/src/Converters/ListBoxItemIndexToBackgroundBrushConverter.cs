/*
 * Picks the background brush for a list box item container. The first item in its ListBox gets one
 * brush from application resources. Every other item gets the default brush, and so does any value
 * that is not a ListBoxItem hosted in a ListBox. Both brushes are read from
 * Application.Current.Resources when the converter is constructed, so those resources must already
 * be loaded at that point.
 */
namespace Tellevex.OptionsCalculator.UI.Converters
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    public class ListBoxItemIndexToBackgroundBrushConverter : IValueConverter
    {
        /// <summary>
        /// Read once per converter instance. If the resource is not a SolidColorBrush, the as cast
        /// leaves this field null and the first item gets a null background.
        /// </summary>
        private SolidColorBrush brushFirst = System.Windows.Application.Current.Resources["PC_ListboxFirstItemBG"]
            as SolidColorBrush;

        private SolidColorBrush brushDefault = System.Windows.Application.Current.Resources["PC_ListboxDefaultItemBG"]
            as SolidColorBrush;

        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            var listBoxItem = value as ListBoxItem;
            if (listBoxItem != null)
            {
                // ItemsControlFromItemContainer finds the list that generated this container. The
                // as cast limits the special case to ListBox owners, so other items controls get
                // the default brush.
                var itemsControl = ItemsControl.ItemsControlFromItemContainer(listBoxItem) as ListBox;
                if (itemsControl != null)
                {
                    // IndexFromContainer gives -1 for a container this generator does not own.
                    // That value lands in the default branch, as does any index above 0.
                    int index = itemsControl.ItemContainerGenerator.IndexFromContainer(listBoxItem);
                    if (index == 0)
                    {
                        return this.brushFirst;
                    }
                    else
                    {
                        return this.brushDefault;
                    }
                }
            }

            return this.brushDefault;
        }

        /// <summary>
        /// One-way converter: ConvertBack returns null and nothing is written back to the source.
        /// </summary>
        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
