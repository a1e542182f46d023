/*
 * Picks ValidTemplate or InvalidTemplate for an option chain cell by testing IsValid on one side
 * of the row, and the selector's ItemSide property chooses which side.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class OptionChainGridCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InvalidTemplate { get; set; }
        public DataTemplate ValidTemplate { get; set; }
        public OptionSide ItemSide { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var rowItem = item as BaseOptionChainItemData;
            // Anything that is not a BaseOptionChainItemData, null included, renders with the
            // invalid template.
            if (rowItem == null)
                return InvalidTemplate;

            // The check starts from the primary side. A Secondary selector switches to
            // OptionSecondSide only for MultiSideOptionChainItemData rows, so on a single-side row
            // it still tests the primary side.
            var itemSideData = rowItem.OptionSide;
            
            if(ItemSide == OptionSide.Secondary)
            {
                var multiSideItem = item as MultiSideOptionChainItemData;
                if(multiSideItem != null)
                {
                    itemSideData = multiSideItem.OptionSecondSide;
                }
            }

            if (!itemSideData.IsValid)
                return InvalidTemplate;
            return ValidTemplate;
        }
    }
}
