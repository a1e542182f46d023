/*
 * Picks the template for a QuoteField from a fixed map that pairs each QuoteDataTemplateType with
 * a resource key. It resolves that key from the hosting ContentPresenter. An item that isn't a
 * QuoteField, or whose ID has no entry in the map, falls back to the base selector.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Quotes.ViewModels
{
    public class QuoteTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// This map is filled once by the static constructor and only read after that. It is shared
        /// by every selector instance.
        /// </summary>
        static Dictionary<QuoteDataTemplateType, string> dataTemplateMap;

        /// <summary>
        /// The runtime runs this once, before the class is first used. Dictionary.Add throws on a
        /// repeated key, so each QuoteDataTemplateType can appear only once in this list.
        /// </summary>
        static QuoteTemplateSelector()
        {
            dataTemplateMap = new Dictionary<QuoteDataTemplateType, string>();
            dataTemplateMap.Add(QuoteDataTemplateType.Open, "OpenDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.DayRange, "DayRangeDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Close, "CloseDataTemplate");
            // The keys must match the x:Key names of the DataTemplates in the resource
            // dictionaries. Renaming a template there without changing it here leaves that field
            // with no template.
            dataTemplateMap.Add(QuoteDataTemplateType.FiftTwoWkHi, "52WkHighDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.FiftyTwoWkLo, "52WkLowDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.TenDayVol, "10DayVolDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.NintyDayVol, "90DayVolDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.PrimaryExch, "PrimaryExchDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.LastTradeExch, "LastTradeExchDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.BidExch, "BidExchDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.AskExch, "AskExchDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.BlockTrades, "BlockTradeDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Condition, "ConditionDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.PERatio, "PERatioDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.EPS, "EPSDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.DivAndYield, "DivYieldDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.DivDate, "DivDateDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.ExDivDate, "ExDivDateDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.SplitFactor, "SplitFactorDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.UPCRestricted, "UPCDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.ShortableShare, "ShortableDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.News, "NewsDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.ContractHi, "ContractHiDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.ContractLo, "ContractLowDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.ContractSize, "ContractDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Delta, "DeltaDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Gamma, "GammaDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Theta, "ThetaDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Vega, "VegaDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Rho, "RhoDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.IV, "ImpVolDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.PrevNav, "PrevNavDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Dividend, "DivDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Load, "LoadDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Prospectus, "ProspectusDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Ask, "OfferPriceDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.OpenInt, "OpenInterestDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Yield7Day, "7DayYieldDataTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.VWap, "VWAPTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Sector, "SectorTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.IndustryGroup, "IndustryGroupTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.Industry, "IndustryTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.SubIndustry, "SubIndustryTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.IV30, "IV30Template");
            dataTemplateMap.Add(QuoteDataTemplateType.IV60, "IV60Template");
            dataTemplateMap.Add(QuoteDataTemplateType.IV90, "IV90Template");
            dataTemplateMap.Add(QuoteDataTemplateType.HV10, "HV10Template");
            dataTemplateMap.Add(QuoteDataTemplateType.HV20, "HV20Template");
            dataTemplateMap.Add(QuoteDataTemplateType.HV30, "HV30Template");
            dataTemplateMap.Add(QuoteDataTemplateType.HV60, "HV60Template");
            dataTemplateMap.Add(QuoteDataTemplateType.IntrinsicValue, "IntrinsicValueTemplate");
            dataTemplateMap.Add(QuoteDataTemplateType.TimeValue, "TimeValueTemplate");
        }

        /// <summary>
        /// For example, a QuoteField whose DataTemplateID is IV30 maps to "IV30Template", and that
        /// key is resolved from the presenter.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;
            if (item is QuoteField)
            {
                QuoteField field = item as QuoteField;
                // The container is used as a ContentPresenter, so the resource lookup starts at
                // the presenter's place in the element tree.
                ContentPresenter contentPresenter = container as ContentPresenter;
                // An ID with no entry in the map skips the lookup and leaves template null, which
                // sends it to the fallback below.
                if (dataTemplateMap.ContainsKey(field.DataTemplateID))
                {
                    // FindResource searches upward through the element tree and then the
                    // application resources. It throws if no resource has the key, so the fallback
                    // only covers unmapped IDs and items that aren't QuoteFields.
                    template = contentPresenter.FindResource(dataTemplateMap[field.DataTemplateID]) as DataTemplate;
                }
            }
            if (template == null)
            {
                // The base DataTemplateSelector returns null, which leaves the presenter to use
                // its default template choice.
                template = base.SelectTemplate(item, container);
            }

            return template;
        }
    }
}
