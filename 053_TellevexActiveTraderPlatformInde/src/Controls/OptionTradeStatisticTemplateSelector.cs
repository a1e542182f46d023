/*
 * Chooses which DataTemplate displays an option trade statistic, based on the statistic's Type.
 * The templates are supplied through the properties, and SelectTemplate maps five Type values to
 * their own templates, using StandardTemplate for everything else.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class OptionTradeStatisticTemplateSelector : ConditionalDataTemplateSelector
    {
        /// <summary>
        /// Fallback template, returned for items that are not OptionTradeStatisticViewModel and for
        /// any Type without a case below.
        /// </summary>
        public DataTemplate StandardTemplate { get; set; }
        public DataTemplate EdgeTradeTemplate { get; set; }
        public DataTemplate PercentTemplate { get; set; }
        public DataTemplate OTMTemplate { get; set; }
        public DataTemplate NetTemplate { get; set; }
        public DataTemplate NetMoneyTemplate { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // `as` yields null instead of throwing for other item types and for a null item, so
            // both reach the fallback.
            var optionTradeStatistic = item as OptionTradeStatisticViewModel;

            if (optionTradeStatistic != null)
            {
                // If a matched template property was never set, null is returned here rather than
                // StandardTemplate.
                switch (optionTradeStatistic.Type)
                {
                    case OptionTradeStatisticType.EdgeTrade:
                        return EdgeTradeTemplate;
                    case OptionTradeStatisticType.PercentOfTotal:
                        return PercentTemplate;
                    case OptionTradeStatisticType.OutOfTheMoney:
                        return OTMTemplate;
                    case OptionTradeStatisticType.Net:
                        return NetTemplate;
                    case OptionTradeStatisticType.NetMoney:
                        return NetMoneyTemplate;
                }
            }
            
            return StandardTemplate;
        }
    }

}
