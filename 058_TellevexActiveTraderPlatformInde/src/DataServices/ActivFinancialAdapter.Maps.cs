/*
 * Builds lookup dictionaries from three XML resources embedded in the executing assembly and from
 * a hard-coded table of field ids. Each resource is loaded into one shared XDocument variable.
 * Each map query then picks the util:map elements whose id attribute matches a fixed id, and
 * projects their beans:entry elements into key/value pairs. Because that variable is reassigned at
 * each load, every query reads whichever file was loaded last, so the order of the loads and
 * queries decides which file feeds which map. Each result replaces the previous instance field
 * outright, with no merging across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.IO;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
        /// <summary>
        /// Fills every lookup field in one pass. Any parse or lookup error in a resource makes the
        /// whole method throw, and any maps that come later in the method are then left as they
        /// were before the call.
        /// </summary>
        private void PopulateMaps()
        {
            // XML names are matched as namespace plus local name, so elements must sit in exactly
            // these namespace URIs. An element with the same local name in another namespace, or
            // in no namespace, matches nothing.
            XNamespace beansNamespace = "http://www.springframework.org/schema/beans";
            XNamespace utilNamespace = "http://www.springframework.org/schema/util";

            // Each of these file names is joined to the resource prefix below with a dot to form
            // the full manifest resource name.
            string FLIMappingFilename = "FLI-SCCode-Mapping.xml";
            string ContractTypeMappingFilename = "Quotes-ServiceDatamapping.xml";
            string exchangeCodeMappingFilename = "ExchangeCode_Mapping.xml";

            // These ids are compared with string.Equals against each map's id attribute, which is
            // ordinal and case-sensitive. A missing id yields an empty dictionary. If several maps
            // share one id, their entries are combined into one dictionary.
            string fliAndScCodeMapId = "FLIAndscCodeMapping";
            string scCode3AndScCodeMapId = "scCodeMapping";
            string financialStatIndMapId = "FinancialStatIndMap";
            string minorMajorCurrencyMapId = "MinorMajorCurrencyMap";
            string currencyCodeAndUnicodeMapId = "CurrencyCodeCurrenyNameUniCodeMap";
            string exchangeCodeMapId = "ExchangeandTimeZoneMapping";
            string tradingHaltCodeMapCTAId = "tradingHaltCodeMapCTA";
            string tradingHaltCodeMapNasdaqId = "tradingHaltCodeMapNasdaq";

            string map_elementName = "map";
            string id_attributeName = "id";
            string entry_elementName = "entry";
            string property_elementName = "property";
            string constant_elementName = "constant";
            string key_attributeName = "key";
            string name_attributeName = "name";
            string value_attributeName = "value";

            // These are values of a property's name attribute, not attribute names. The
            // exchange-name lookup further down reuses name_attributeName for the same purpose, so
            // it selects the property whose name attribute is literally "name".
            string fmdCode_attributeValue = "fmdCode";
            string fliNumber_attributeValue = "fliNumber";
            string scCode_attributeValue = "scCode";
            string entityType_attributeValue = "entType";
            string staticField_attributeValue = "static-field";
            string minorCurrencyCode_attributeValue = "minorCurrencyCode";
            string majorCurrencyCode_attributeValue = "majorCurrencyCode";
            string divisor_attributeValue = "divisor";
            string uniCode_attributeValue = "uniCode";


            // GetExecutingAssembly returns the assembly that contains this code, so the XML files
            // must be embedded as resources in that same assembly.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Manifest resource names are the prefix plus "." plus the file name. A wrong prefix
            // makes GetManifestResourceStream return null instead of throwing.
            string resourceName = "Tellevex.ActiveTrader.WPF.ATP.Modules.Quotes.Services";

            //Exchange FLI numbers to exchange codes
            Stream stream = assembly.GetManifestResourceStream(resourceName + "." + FLIMappingFilename);
			// XDocument.Load throws if the stream is null, so a misnamed or unembedded resource
			// fails here rather than producing empty maps.
			XDocument xDocument = XDocument.Load(stream);

			// Keys each entry of the FLI map by its key attribute. FliNumber and SCCode come from
			// the value attribute of the property with the matching name, searched anywhere below
			// the entry. A missing property leaves null, and two matching properties make
			// SingleOrDefault throw. EntityType keeps only the text after the last dot of a nested
			// util:constant's static-field attribute: "A.B.NAME" gives "NAME", and a value with no
			// dot is kept whole because LastIndexOf returns -1. ToDictionary throws on a repeated
			// or null key.
			_fliNumToSCCodeMap = xDocument
				.Descendants(utilNamespace + map_elementName)
				.Where(map => map.GetAttrValue(id_attributeName).Equals(fliAndScCodeMapId))
				.SelectMany(map => map.Descendants(beansNamespace + entry_elementName), (map, entry) => new { map = map, entry = entry })
				.Select(d => new { d, key = d.entry.GetAttrValue(key_attributeName) })
				.Select(d => new KeyValuePair<string, FliDetails>(d.key, new FliDetails()
				{
					FliNumber = d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(prop => prop.GetAttrValue(name_attributeName).Equals(fliNumber_attributeValue))
						.Select(prop => prop.GetAttrValue(value_attributeName)).SingleOrDefault(),

					SCCode = d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(prop => prop.GetAttrValue(name_attributeName).Equals(scCode_attributeValue))
						.Select(prop => prop.GetAttrValue(value_attributeName)).SingleOrDefault(),

					EntityType = d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(prop => prop.GetAttrValue(name_attributeName).Equals(entityType_attributeValue))
						.SelectMany(prop => prop.Descendants(utilNamespace + constant_elementName),
									(prop, propChild) => new { prop = prop, propChild = propChild })
						.Select(o => new { o, entType = o.propChild.GetAttrValue(staticField_attributeValue) })
						.Select(p => p.entType.Substring(p.entType.LastIndexOf('.') + 1)).SingleOrDefault()
				}))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);


            // Reads the second map from the same document with the same entry layout. FliNumber is
            // never assigned here, so it keeps its default value in these FliDetails objects.
            _SCCode3ToSCCodeMap = xDocument
				.Descendants(utilNamespace + map_elementName)
				.Where(map => map.GetAttrValue(id_attributeName).Equals(scCode3AndScCodeMapId))
				.SelectMany(map => map.Descendants(beansNamespace + entry_elementName), (map, entry) => new { map = map, entry = entry })
				.Select(d => new { d, key = d.entry.GetAttrValue(key_attributeName) })
				.Select(d => new KeyValuePair<string, FliDetails>(d.key, new FliDetails()
				{
					SCCode = d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(prop => prop.GetAttrValue(name_attributeName).Equals(scCode_attributeValue))
						.Select(prop => prop.GetAttrValue(value_attributeName)).SingleOrDefault(),

					EntityType = d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(prop => prop.GetAttrValue(name_attributeName).Equals(entityType_attributeValue))
						.SelectMany(prop => prop.Descendants(utilNamespace + constant_elementName),
									(prop, propChild) => new { prop = prop, propChild = propChild })
						.Select(o => new { o, entType = o.propChild.GetAttrValue(staticField_attributeValue) })
						.Select(p => p.entType.Substring(p.entType.LastIndexOf('.') + 1)).SingleOrDefault()
				}))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            



            // The previous document is discarded from here on. All following queries up to the
            // next load read this file.
            stream = assembly.GetManifestResourceStream(resourceName + "." + ContractTypeMappingFilename);
			xDocument = XDocument.Load(stream);

			// Holds flat key/value pairs. Both strings are attributes of the beans:entry element
			// itself, with no nested property elements.
			_financialStatIndMap = xDocument
				.Descendants(utilNamespace + map_elementName)
				.Where(map => map.GetAttrValue(id_attributeName).Equals(financialStatIndMapId))
				.SelectMany(map => map.Descendants(beansNamespace + entry_elementName),
							(map, entry) => new KeyValuePair<string, string>(entry.GetAttrValue(key_attributeName), entry.GetAttrValue(value_attributeName)))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);


			_currencyDetailsMap = xDocument
				.Descendants(utilNamespace + map_elementName)
				.Where(map => map.GetAttrValue(id_attributeName).Equals(minorMajorCurrencyMapId))
				.SelectMany(map => map.Descendants(beansNamespace + entry_elementName), (map, entry) => new { map = map, entry = entry })
				.Select(d => new
				{
					d,
					majorCurrCode = d.entry.Descendants(beansNamespace + property_elementName)
									  .Where(property => property.GetAttrValue(name_attributeName).Equals(majorCurrencyCode_attributeValue))
									  .Select(property => property.GetAttrValue(value_attributeName)).SingleOrDefault()
				})
				.Select(d => new KeyValuePair<string, CurrencyDetails>(d.majorCurrCode, new CurrencyDetails()
				{
					MinorCurrencyCode = d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(property => property.GetAttrValue(name_attributeName).Equals(minorCurrencyCode_attributeValue))
						.Select(property => property.GetAttrValue(value_attributeName)).SingleOrDefault(),

					MajorCurrencyCode = d.majorCurrCode,

					Divisor = d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(property => property.GetAttrValue(name_attributeName).Equals(divisor_attributeValue))
						.Select(property => Convert.ToDouble(property.GetAttrValue(value_attributeName))).SingleOrDefault()
				}))
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);




			// Maps each entry's key attribute to the value of its uniCode property. A missing
			// property stores null as the value, which the dictionary allows.
			_currencyCodeToUnicodeMap = xDocument
				.Descendants(utilNamespace + map_elementName)
				.Where(map => map.GetAttrValue(id_attributeName).Equals(currencyCodeAndUnicodeMapId))
				.SelectMany(map => map.Descendants(beansNamespace + entry_elementName), (map, entry) => new { map = map, entry = entry })
				.Select(d => new
				{
					d,
					key = d.entry.GetAttrValue(key_attributeName)
				})
				.Select(d => new KeyValuePair<string, string>(d.key, d.d.entry.Descendants(beansNamespace + property_elementName)
						.Where(property => property.GetAttrValue(name_attributeName).Equals(uniCode_attributeValue))
						.Select(property => property.GetAttrValue(value_attributeName)).SingleOrDefault()))
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);




            stream = assembly.GetManifestResourceStream(resourceName + "." + exchangeCodeMappingFilename);
            // From here on the exchange-code file is the one queried, including the two
            // trading-halt maps below.
            xDocument = XDocument.Load(stream);
            // Keys by the entry's key attribute and also stores that key as ExchangeCode, so a
            // lookup result carries its own code. FMDCode and ExchangeName come from nested
            // properties; each is null if its property is absent.
            _exchangeDetailsMap = xDocument
                .Descendants(utilNamespace + map_elementName)
                .Where(map => map.GetAttrValue(id_attributeName).Equals(exchangeCodeMapId))
                .SelectMany(map => map.Descendants(beansNamespace + entry_elementName), (map, entry) => new { map = map, entry = entry })
                .Select(d => new
                {
                    d,
                    key = d.entry.GetAttrValue(key_attributeName)
				})
				.Select(d => new KeyValuePair<string, ExchangeDetails>(d.key, new ExchangeDetails()
                {
                    ExchangeCode = d.key,
                    FMDCode = d.d.entry.Descendants(beansNamespace + property_elementName)
									   .Where(property => property.GetAttrValue(name_attributeName).Equals(fmdCode_attributeValue))
									   .Select(property => property.GetAttrValue(value_attributeName)).SingleOrDefault(),
                    ExchangeName = d.d.entry.Descendants(beansNamespace + property_elementName)
									   .Where(property => property.GetAttrValue(name_attributeName).Equals(name_attributeName))
									   .Select(property => property.GetAttrValue(value_attributeName)).SingleOrDefault()
                }))
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Rewrites names on the stored ExchangeDetails objects in place after the dictionary
            // is built. Any caller that reads ExchangeName from this map therefore sees the
            // replaced form.
            foreach (var exchangeDetail in _exchangeDetailsMap.Values)
            {
                // Only exact, case-sensitive whole-string matches are replaced. Calling Equals on
                // the literal keeps a null ExchangeName from throwing; it just compares false.
                if ("EDG".Equals(exchangeDetail.ExchangeName))
                {
                    exchangeDetail.ExchangeName = "EDGA";
                }
                else if ("Direct Edge Holdings - EDGX (CTA)".Equals(exchangeDetail.ExchangeName))
                {
                    exchangeDetail.ExchangeName = "EDGX";
                }
            }

            // Reads from the exchange-code document loaded above, not from the quotes mapping
            // file. Moving this query before that load would change which file it reads.
            _tradingHaltCodeMapCTA = xDocument
                .Descendants(utilNamespace + map_elementName)
                .Where(map => map.GetAttrValue(id_attributeName).Equals(tradingHaltCodeMapCTAId))
                .SelectMany(map => map.Descendants(beansNamespace + entry_elementName),
                            (map, entry) => new KeyValuePair<string, string>(entry.GetAttrValue(key_attributeName), entry.GetAttrValue(value_attributeName)))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Uses the same flat key/value layout and the same document as the CTA map above; only
            // the map id differs.
            _tradingHaltCodeMapNasdaq = xDocument
                .Descendants(utilNamespace + map_elementName)
                .Where(map => map.GetAttrValue(id_attributeName).Equals(tradingHaltCodeMapNasdaqId))
                .SelectMany(map => map.Descendants(beansNamespace + entry_elementName),
                            (map, entry) => new KeyValuePair<string, string>(entry.GetAttrValue(key_attributeName), entry.GetAttrValue(value_attributeName)))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);


            // Keys mix integer literals and named constants of this class. Dictionary.Add throws
            // ArgumentException on a repeated key, so every constant must differ from every
            // literal and from every other constant. A clash stops the method here, after all XML
            // maps have already been assigned.
            _fieldIdToNameMap = new Dictionary<int, string>();
            _fieldIdToNameMap.Add(398, "FID_ENTITY_TYPE");
            _fieldIdToNameMap.Add(ContractTypeJumboAdjustment, "FID_TRADE_DATE");
            _fieldIdToNameMap.Add(5000, "FID_FPS_ACTIVITY_DATE_LAST");
            _fieldIdToNameMap.Add(144, "FID_NAV_DATE");
            _fieldIdToNameMap.Add(RELATIONSHIP_ID_NBBO_MINI_OPTION, "FID_OFFER_DATE");
            _fieldIdToNameMap.Add(FID_SUDSIDIZED_7_DAY_YIELD_DATE, "FID_SUDSIDIZED_7_DAY_YIELD_DATE");
            _fieldIdToNameMap.Add(65, "FID_CLOSE_DATE");
            _fieldIdToNameMap.Add(1195, "FID_PREVIOUS_NAV_DATE");
            _fieldIdToNameMap.Add(149, "FID_52_WEEK_HIGH_DATE");
            _fieldIdToNameMap.Add(151, "FID_52_WEEK_LOW_DATE");
            _fieldIdToNameMap.Add(157, "FID_LIFETIME_HIGH_DATE");
            _fieldIdToNameMap.Add(159, "FID_LIFETIME_LOW_DATE");
            _fieldIdToNameMap.Add(277, "FID_EX_DATE");
            _fieldIdToNameMap.Add(FID_CASH_DIVIDEND_EX_DATE, "FID_CASH_DIVIDEND_EX_DATE");
            _fieldIdToNameMap.Add(280, "FID_EXPIRATION_DATE");
            _fieldIdToNameMap.Add(112, "FID_PREVIOUS_TRADING_DATE");
            _fieldIdToNameMap.Add(655, "FID_PREVIOUS_CLOSE_DATE");
            _fieldIdToNameMap.Add(5001, "FID_FPS_ACTIVITY_TIME_LAST");
            _fieldIdToNameMap.Add(FID_PREVIOUS_TRADE_TIME, "FID_PREVIOUS_TRADE_TIME");
            _fieldIdToNameMap.Add(RELATIONSHIP_ID_NBBO_JUMBO_OPTION, "FID_NAV_TIME");
            _fieldIdToNameMap.Add(ContractTypeJumbo, "FID_TRADE_TIME");
            _fieldIdToNameMap.Add(141, "FID_OFFER_TIME");
            _fieldIdToNameMap.Add(ContractTypeMiniSpinoff, "FID_TRADE");
            _fieldIdToNameMap.Add(FID_FPS_PREVIOUS_TRADE, "FID_FPS_PREVIOUS_TRADE");
            _fieldIdToNameMap.Add(52, "FID_CUMULATIVE_VOLUME");
            _fieldIdToNameMap.Add(658, "FID_PREVIOUS_CUMULATIVE_VOLUME");
            _fieldIdToNameMap.Add(51, "FID_CUMULATIVE_VALUE");
            _fieldIdToNameMap.Add(657, "FID_PREVIOUS_CUMULATIVE_VALUE");
            // Zero is an ordinary key here, like any other field id.
            _fieldIdToNameMap.Add(0, "FID_BID");
            _fieldIdToNameMap.Add(652, "FID_PREVIOUS_BID");
            _fieldIdToNameMap.Add(5, "FID_ASK");
            _fieldIdToNameMap.Add(653, "FID_PREVIOUS_ASK");
            _fieldIdToNameMap.Add(FID_FPS_OFFICIAL_CODE, "FID_FPS_OFFICIAL_CODE");
            _fieldIdToNameMap.Add(293, "FID_ISIN");
            _fieldIdToNameMap.Add(311, "FID_NAME");
            _fieldIdToNameMap.Add(FID_FPS_ISSUER_DESC, "FID_FPS_ISSUER_DESC");
            _fieldIdToNameMap.Add(1347, "FID_TTM_DILUTED_EARNINGS_PER_SHARE");
            _fieldIdToNameMap.Add(148, "FID_52_WEEK_HIGH");
            _fieldIdToNameMap.Add(156, "FID_LIFETIME_HIGH");
            _fieldIdToNameMap.Add(150, "FID_52_WEEK_LOW");
            _fieldIdToNameMap.Add(158, "FID_LIFETIME_LOW");
            _fieldIdToNameMap.Add(355, "FID_SHARES_PER_CONTRACT");
            _fieldIdToNameMap.Add(597, "FID_CONTRACT_SIZE");
            _fieldIdToNameMap.Add(456, "FID_SYMBOL");
            _fieldIdToNameMap.Add(546, "FID_INDICATED_YIELD");
            _fieldIdToNameMap.Add(226, "FID_7_DAY_YIELD");
            _fieldIdToNameMap.Add(361, "FID_STATE");
            _fieldIdToNameMap.Add(688, "FID_FINANCIAL_STATUS");
            _fieldIdToNameMap.Add(956, "FID_SEDOL_CODE");
            _fieldIdToNameMap.Add(FID_FPS_LOAD_PERCENT, "FID_FPS_LOAD_PERCENT");
            _fieldIdToNameMap.Add(FID_FPS_STOCK_DIV_RATE, "FID_FPS_STOCK_DIV_RATE");
            _fieldIdToNameMap.Add(FID_FPS_TRADE_VOL_TOTAL, "FID_FPS_TRADE_VOL_TOTAL");
            _fieldIdToNameMap.Add(FID_FPS_STATS_TOTAL_VOL, "FID_FPS_STATS_TOTAL_VOL");
            _fieldIdToNameMap.Add(ContractTypeJumboSpinoff, "FID_TRADE_EXCHANGE");
            _fieldIdToNameMap.Add(ContractTypeMiniMerger, "FID_TRADE_SIZE");
            _fieldIdToNameMap.Add(61, "FID_CLOSE");
            _fieldIdToNameMap.Add(113, "FID_PREVIOUS_CLOSE");
            _fieldIdToNameMap.Add(1194, "FID_PREVIOUS_NAV");
            _fieldIdToNameMap.Add(1, "FID_BID_SIZE");
            _fieldIdToNameMap.Add(4, "FID_BID_EXCHANGE");
            _fieldIdToNameMap.Add(899, "FID_AVERAGE_VOLUME_10_DAY");
            _fieldIdToNameMap.Add(903, "FID_AVERAGE_VOLUME_90_DAY");
            _fieldIdToNameMap.Add(260, "FID_CURRENCY");
            _fieldIdToNameMap.Add(648, "FID_PE_RATIO");
            _fieldIdToNameMap.Add(FID_FPS_PRIMARY_EXCHANGE, "FID_FPS_PRIMARY_EXCHANGE");
            _fieldIdToNameMap.Add(6, "FID_ASK_SIZE");
            _fieldIdToNameMap.Add(9, "FID_ASK_EXCHANGE");
            _fieldIdToNameMap.Add(RELATIONSHIP_ID_NBBO_STANDARD_OPTION, "FID_OFFER");
            _fieldIdToNameMap.Add(329, "FID_OPTION_TYPE");
            _fieldIdToNameMap.Add(362, "FID_STRIKE_PRICE");
            _fieldIdToNameMap.Add(269, "FID_DIVIDEND");
            _fieldIdToNameMap.Add(333, "FID_PAYMENT_DATE");
            _fieldIdToNameMap.Add(1150, "FID_BLOCK_TRADE_COUNT");
            _fieldIdToNameMap.Add(1149, "FID_BLOCK_TRADE_CUMULATIVE_VOLUME");
            _fieldIdToNameMap.Add(FID_FPS_STATS_ISSUES_ADVANCING, "FID_FPS_STATS_ISSUES_ADVANCING");
            _fieldIdToNameMap.Add(FID_FPS_STATS_ISSUES_DECLINING, "FID_FPS_STATS_ISSUES_DECLINING");
            _fieldIdToNameMap.Add(FID_FPS_STATS_ISSUES_UNCHANGED, "FID_FPS_STATS_ISSUES_UNCHANGED");
            _fieldIdToNameMap.Add(FID_FPS_STATS_TOTAL_ISSUES, "FID_FPS_STATS_TOTAL_ISSUES");
            _fieldIdToNameMap.Add(FID_FPS_STATS_NEW_HIGHS, "FID_FPS_STATS_NEW_HIGHS");
            _fieldIdToNameMap.Add(FID_FPS_STATS_NEW_LOW, "FID_FPS_STATS_NEW_LOW");
            _fieldIdToNameMap.Add(FID_FPS_STATS_VOL_ADVANCING, "FID_FPS_STATS_VOL_ADVANCING");
            _fieldIdToNameMap.Add(FID_FPS_STATS_VOLUME_DECLINING, "FID_FPS_STATS_VOLUME_DECLINING");
            _fieldIdToNameMap.Add(FID_FPS_STATS_VOLUME_UNCHANGED, "FID_FPS_STATS_VOLUME_UNCHANGED");
            _fieldIdToNameMap.Add(3, "FID_BID_TIME");
            _fieldIdToNameMap.Add(8, "FID_ASK_TIME");
            _fieldIdToNameMap.Add(1134, "FID_TRADING_STATUS_REASON");
            _fieldIdToNameMap.Add(ContractTypeMiniAdjustment, "FID_QUOTE_DATE");
            _fieldIdToNameMap.Add(ContractTypeJumboMerger, "FID_TRADE_HIGH");
            _fieldIdToNameMap.Add(22, "FID_TRADE_LOW");
            _fieldIdToNameMap.Add(54, "FID_NET_CHANGE");
            _fieldIdToNameMap.Add(55, "FID_PERCENT_CHANGE");
            _fieldIdToNameMap.Add(35, "FID_OPEN");
            _fieldIdToNameMap.Add(134, "FID_OPEN_INTEREST");
            _fieldIdToNameMap.Add(753, "FID_EXPIRATION_TYPE");
            _fieldIdToNameMap.Add(RELATIONSHIP_ID_JUMBO_OPTION, "FID_NAV");
            _fieldIdToNameMap.Add(119, "FID_PREVIOUS_NET_CHANGE");
            _fieldIdToNameMap.Add(120, "FID_PREVIOUS_PERCENT_CHANGE");
            _fieldIdToNameMap.Add(115, "FID_PREVIOUS_TRADE_HIGH");
            _fieldIdToNameMap.Add(116, "FID_PREVIOUS_TRADE_LOW");
            _fieldIdToNameMap.Add(114, "FID_PREVIOUS_OPEN");
            _fieldIdToNameMap.Add(121, "FID_PREVIOUS_OPEN_INTEREST");
            _fieldIdToNameMap.Add(FID_TOTAL_CASH_DIVIDEND_DISTRIBUTION, "FID_TOTAL_CASH_DIVIDEND_DISTRIBUTION");
            // These two entries map to their own names, so a reverse lookup by name can tell
            // them apart from the entry above.
            _fieldIdToNameMap.Add(FID_CASH_DIVIDEND_PAYMENT_DATE, "FID_CASH_DIVIDEND_PAYMENT_DATE");
            _fieldIdToNameMap.Add(FID_SUDSIDIZED_7_DAY_YIELD, "FID_SUDSIDIZED_7_DAY_YIELD");
            _fieldIdToNameMap.Add(FID_FPS_30_DAY_SEC_YIELD, "FID_FPS_30_DAY_SEC_YIELD");
            // This is the last entry. Any field id missing from this table is simply absent from
            // the dictionary.
            _fieldIdToNameMap.Add(FID_FPS_OPTION_TYPES, "FID_FPS_OPTION_TYPES");
        }

    }
}
