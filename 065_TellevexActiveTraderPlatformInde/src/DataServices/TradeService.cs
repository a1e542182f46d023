using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Concrete Implementation of the Trade Service contract for Microsoft Platform
    /// </summary>
    [Export(typeof (ITradeService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class TradeService : BaseHttpService, ITradeService,
        IService<Trade, ResponseWrapper<Trade>>,
        IService<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>>,
        IService<ConditionalTrade, ResponseWrapper<ConditionalTrade>>,
        IService<List<Trade>, ResponseWrapper<List<Trade>>>,
        IService<object, ResponseWrapper<string>>,
        IService<string, ResponseWrapper<List<Quote>>>
    {
        /// <summary>
        /// Base element of Order Record container tag.
        /// </summary>
        private const string OrderRecordResponseTag = "ORDER_RECORD";

        /// <summary>
        /// Base element of Dollar Values container tag.
        /// </summary>
        private const string DollarValuesResponseTag = "DOLLAR_VALUES";

        /// <summary>
        /// Base element of Base Order container tag.
        /// </summary>
        private const string BaseOrderResponseTag = "BASE_ORDER";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string EquityOrderResponseTag = "EQUITY_ORDER_RESPONSE";

        /// <summary>
        /// Base element of Total Cost container tag.
        /// </summary>
        private const string TotalCostResponseTag = "TOTAL_COST";

        /// <summary>
        /// Base element of Net Proceeds container tag.
        /// </summary>
        private const string NetProceedsResponseTag = "NET_PROCEEDS";

        /// <summary>
        /// Base element of Estimated Commissions container tag.
        /// </summary>
        private const string EstComissionsResponseTag = "EST_COMMISSIONS";

        /// <summary>
        /// Base element of Order Number container tag.
        /// </summary>
        private const string OrderNumResponseTag = "ORDER_NUM";

        /// <summary>
        /// Part of the complete request tag
        /// </summary>
        private const string EquityOrderTag = "EQUITY_ORDER";

        /// <summary>
        /// Part of the complete error tag
        /// </summary>
        private const string ContLimitPriceTag = "CONTINGENT_LIMIT_PRICE";

        /// <summary>
        /// Part of the complete error tag
        /// </summary>
        private const string ContLimitPrice2Tag = "CONTINGENT_LIMIT_PRICE_2";

        /// <summary>
        /// Part of the complete error tag
        /// </summary>
        private const string OrderRequestStatusTag = "ORDER_REQUEST_STATUS";

        /// <summary>
        /// Part of the complete error tag
        /// </summary>
        private const string OrderErrorTextTag = "ORDER_ERROR_TEXT";

        /// <summary>
        /// Part of the complete error tag
        /// </summary>
        private const string OrderErrorSeverityTag = "ORDER_ERROR_SEVERITY";

        /// <summary>
        /// Part of the complete error tag
        /// </summary>
        private const string ErrorTextTag = "ERROR_TEXT";

        /// <summary>
        /// Severity companion to ErrorTextTag and ErrorCodeTag. The three are read together from
        /// the same error block, so renaming one without the others splits the error result.
        /// </summary>
        private const string ErrorSeverityTag = "ERROR_SEVERITY";

        /// <summary>
        /// Part of the complete error tag
        /// </summary>
        private const string ErrorCodeTag = "ERROR_CODE";

        /// <summary>
        /// Part of HTB Locate Fields
        /// </summary>
        private const string HTBLocateFieldsTag = "HTB_LOCATE_FIELDS";

        /// <summary>
        /// Part of HTB Locate Rate
        /// </summary>
        private const string HTBLocateRateTag = "HTB_LOCATE_RATE";

        /// <summary>
        /// Sits beside HTBLocateRateTag under HTB_LOCATE_FIELDS. The upper-case names match the
        /// order-response XML, not the camel-case HTB fields further down.
        /// </summary>
        private const string HTBLocateAvailabilityTag = "HTB_LOCATE_AVAILABILITY";

        /// <summary>
        /// XML template for placing a Contingent Multi trade
        /// </summary>
        private const string Contingent_Multi_Place_Template = @"<?xml version='1.0' encoding='UTF-8' standalone='no'?>
                                                                 <PSLORDCO_REQUEST>
                                                                 <PSL_VIEW>PSLORDCO.VIEW</PSL_VIEW>
                                                                 <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                                 <PRODUCT_ID>{0}</PRODUCT_ID>
                                                                 <ACCT_NUM>{1}</ACCT_NUM>
                                                                 <ORDER_COUNT>1</ORDER_COUNT>
                                                                 <VERSION_NBR>0005</VERSION_NBR>
                                                                 <ORDER_NUM SUBSCR='[0]'>{2}</ORDER_NUM>
                                                                 <REQUEST_IND SUBSCR='[0]'>{3}</REQUEST_IND>
                                                                 <CONDITIONAL_ORDER_TYPE SUBSCR='[0]'>{4}</CONDITIONAL_ORDER_TYPE>
                                                                 <OPTION_TYPE SUBSCR='[0]'>{5}</OPTION_TYPE SUBSCR='[0]'>
                                                                 <ORDER_ACTION SUBSCR='[0]'>{6}</ORDER_ACTION>
                                                                 <ACCT_TYPE SUBSCR='[0]'>{7}</ACCT_TYPE>
                                                                 <QTY SUBSCR='[0]'>{8}</QTY>
                                                                 <SYMBOL SUBSCR='[0]'>{9}</SYMBOL>
                                                                 <SEC_ID_TYPE SUBSCR='[0]'>S</SEC_ID_TYPE>
                                                                 <TIME_IN_FORCE SUBSCR='[0]'>{10}</TIME_IN_FORCE>                                                                        
                                                                 <ALL_OR_NONE SUBSCR='[0]'>{11}</ALL_OR_NONE>
                                                                 <DO_NOT_REDUCE SUBSCR='[0]'>{12}</DO_NOT_REDUCE>
                                                                 <PRICE_TYPE SUBSCR='[0]'>{13}</PRICE_TYPE>
                                                                 <LIMIT_STOP_PRICE SUBSCR='[0]'>{14}</LIMIT_STOP_PRICE>
                                                                 <STOP_PRICE SUBSCR='[0]'>{15}</STOP_PRICE>
                                                                 <TRAILING_VALUE SUBSCR='[0]'>{16}</TRAILING_VALUE>
                                                                 <TRAILING_VALUE_TYPE SUBSCR='[0]'>{17}</TRAILING_VALUE_TYPE>
                                                                 <TRAILING_VALUE_IND SUBSCR='[0]'>{18}</TRAILING_VALUE_IND>
                                                                 <CONTINGENT_SYMBOL SUBSCR='[0]'>{19}</CONTINGENT_SYMBOL>
                                                                 <CONTINGENT_DIRECTION SUBSCR='[0]'>{20}</CONTINGENT_DIRECTION>
                                                                 <CONTINGENT_LIMIT_PRICE SUBSCR='[0]'>{21}</CONTINGENT_LIMIT_PRICE>
                                                                 <CONTINGENT_TYPE SUBSCR='[0]'>{22}</CONTINGENT_TYPE>
                                                                 <CONTINGENT_TIF SUBSCR='[0]'>{23}</CONTINGENT_TIF>
                                                                 <CONTINGENT_CONJUNCTION SUBSCR='[0]'>{24}</CONTINGENT_CONJUNCTION>
                                                                 <CONTINGENT_SYMBOL_2 SUBSCR='[0]'>{25}</CONTINGENT_SYMBOL_2>
                                                                 <CONTINGENT_DIRECTION_2 SUBSCR='[0]'>{26}</CONTINGENT_DIRECTION_2>
                                                                 <CONTINGENT_LIMIT_PRICE_2 SUBSCR='[0]'>{27}</CONTINGENT_LIMIT_PRICE_2>
                                                                 <CONTINGENT_TYPE_2 SUBSCR='[0]'>{28}</CONTINGENT_TYPE_2>
                                                                 </PSLORDCO_REQUEST>";

        /// <summary>
        /// XML template for OCO OTO trade
        /// </summary>
        private const string OCO_OTO_Place_Template = @"<?xml version='1.0' encoding='UTF-8' standalone='no'?>
                                                        <PSLORDCO_REQUEST>
                                                        <PSL_VIEW>PSLORDCO.VIEW</PSL_VIEW>
                                                        <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                        <PRODUCT_ID>{0}</PRODUCT_ID>
                                                        <ACCT_NUM>{1}</ACCT_NUM>
                                                        <ORDER_COUNT>2</ORDER_COUNT>
                                                        <VERSION_NBR>0005</VERSION_NBR>
                                                        <ORDER_NUM SUBSCR='[0]'>{2}</ORDER_NUM>
                                                        <REQUEST_IND SUBSCR='[0]'>{3}</REQUEST_IND>
                                                        <CONDITIONAL_ORDER_TYPE SUBSCR='[0]'>{4}</CONDITIONAL_ORDER_TYPE>
                                                        <OPTION_TYPE SUBSCR='[0]'>{5}</OPTION_TYPE SUBSCR='[0]'>
                                                        <ORDER_ACTION SUBSCR='[0]'>{6}</ORDER_ACTION>
                                                        <ACCT_TYPE SUBSCR='[0]'>{7}</ACCT_TYPE>
                                                        <QTY SUBSCR='[0]'>{8}</QTY>
                                                        <SYMBOL SUBSCR='[0]'>{9}</SYMBOL>
                                                        <SEC_ID_TYPE SUBSCR='[0]'>S</SEC_ID_TYPE>
                                                        <TIME_IN_FORCE SUBSCR='[0]'>{10}</TIME_IN_FORCE>
                                                        <ALL_OR_NONE SUBSCR='[0]'>{11}</ALL_OR_NONE>
                                                        <DO_NOT_REDUCE SUBSCR='[0]'>{12}</DO_NOT_REDUCE>                                                        
                                                        <PRICE_TYPE SUBSCR='[0]'>{13}</PRICE_TYPE>
                                                        <LIMIT_STOP_PRICE SUBSCR='[0]'>{14}</LIMIT_STOP_PRICE>
                                                        <STOP_PRICE SUBSCR='[0]'>{15}</STOP_PRICE>
                                                        <TRAILING_VALUE SUBSCR='[0]'>{16}</TRAILING_VALUE>
                                                        <TRAILING_VALUE_TYPE SUBSCR='[0]'>{17}</TRAILING_VALUE_TYPE>
                                                        <TRAILING_VALUE_IND SUBSCR='[0]'>{18}</TRAILING_VALUE_IND>
                                                        <REQUEST_IND SUBSCR='[1]'>{19}</REQUEST_IND> 
                                                        <CONDITIONAL_ORDER_TYPE SUBSCR='[1]'>{20}</CONDITIONAL_ORDER_TYPE>
                                                        <ORDER_NUM SUBSCR='[1]'>{21}</ORDER_NUM SUBSCR>
                                                        <OPTION_TYPE SUBSCR='[1]'>{22}</OPTION_TYPE SUBSCR='[0]'>
                                                        <ORDER_ACTION SUBSCR='[1]'>{23}</ORDER_ACTION>
                                                        <ACCT_TYPE SUBSCR='[1]'>{24}</ACCT_TYPE>
                                                        <QTY SUBSCR='[1]'>{25}</QTY>
                                                        <SYMBOL SUBSCR='[1]'>{26}</SYMBOL>
                                                        <SEC_ID_TYPE SUBSCR='[1]'>S</SEC_ID_TYPE>
                                                        <TIME_IN_FORCE SUBSCR='[1]'>{27}</TIME_IN_FORCE>                                                        
                                                        <ALL_OR_NONE SUBSCR='[1]'>{28}</ALL_OR_NONE>
                                                        <DO_NOT_REDUCE SUBSCR='[1]'>{29}</DO_NOT_REDUCE>                                                          
                                                        <PRICE_TYPE SUBSCR='[1]'>{30}</PRICE_TYPE>
                                                        <LIMIT_STOP_PRICE SUBSCR='[1]'>{31}</LIMIT_STOP_PRICE>
                                                        <STOP_PRICE SUBSCR='[1]'>{32}</STOP_PRICE>
                                                        <TRAILING_VALUE SUBSCR='[1]'>{33}</TRAILING_VALUE>
                                                        <TRAILING_VALUE_TYPE SUBSCR='[1]'>{34}</TRAILING_VALUE_TYPE>
                                                        <TRAILING_VALUE_IND SUBSCR='[1]'>{35}</TRAILING_VALUE_IND>
                                                        </PSLORDCO_REQUEST>";

        /// <summary>
        /// XML template for OTOCO place trade
        /// </summary>
        private const string OTOCO_Place_Template = @"<?xml version='1.0'?>
                                                        <PSLORDCO_REQUEST>
                                                        <PSL_VIEW>PSLORDCO.VIEW</PSL_VIEW>
                                                        <VERSION_NBR>0005</VERSION_NBR>
                                                        <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                        <PRODUCT_ID>{0}</PRODUCT_ID>
                                                        <ORDER_COUNT>003</ORDER_COUNT>
                                                        <ACCT_NUM>{1}</ACCT_NUM>
                                                        <REQUEST_IND SUBSCR='[0]'>{3}</REQUEST_IND>
                                                        <ORDER_NUM SUBSCR='[0]'>{2}</ORDER_NUM>
                                                        <ORDER_ACTION SUBSCR='[0]'>{6}</ORDER_ACTION>
                                                        <OPTION_TYPE SUBSCR='[0]'>{5}</OPTION_TYPE>
                                                        <ACCT_TYPE SUBSCR='[0]'>{7}</ACCT_TYPE>
                                                        <QTY SUBSCR='[0]'>{8}</QTY>
                                                        <SYMBOL SUBSCR='[0]'>{9}</SYMBOL>
                                                        <SEC_ID_TYPE SUBSCR='[0]'>S</SEC_ID_TYPE>
                                                        <TIME_IN_FORCE SUBSCR='[0]'>{10}</TIME_IN_FORCE>
                                                        <PRICE_TYPE SUBSCR='[0]'>{13}</PRICE_TYPE>
                                                        <LIMIT_STOP_PRICE SUBSCR='[0]'>{14}</LIMIT_STOP_PRICE>
                                                        <CONDITIONAL_SUPER_TYPE SUBSCR='[0]'>A</CONDITIONAL_SUPER_TYPE>
                                                        <CONDITIONAL_ORDER_TYPE SUBSCR='[0]'></CONDITIONAL_ORDER_TYPE>
                                                        <CONTINGENT_IND SUBSCR='[0]'>N</CONTINGENT_IND>
                                                        <ALL_OR_NONE SUBSCR='[0]'>{11}</ALL_OR_NONE>
                                                        <DO_NOT_REDUCE SUBSCR='[0]'>{12}</DO_NOT_REDUCE>                                                        
                                                        <STOP_PRICE SUBSCR='[0]'>{15}</STOP_PRICE>
                                                        <TRAILING_VALUE SUBSCR='[0]'>{16}</TRAILING_VALUE>
                                                        <TRAILING_VALUE_TYPE SUBSCR='[0]'>{17}</TRAILING_VALUE_TYPE>
                                                        <TRAILING_VALUE_IND SUBSCR='[0]'>{18}</TRAILING_VALUE_IND>
                                                        <REQUEST_IND SUBSCR='[1]'>{19}</REQUEST_IND> 
                                                        <ORDER_NUM SUBSCR='[1]'>{21}</ORDER_NUM>
                                                        <ORDER_ACTION SUBSCR='[1]'>{23}</ORDER_ACTION>
                                                        <OPTION_TYPE SUBSCR='[1]'>{22}</OPTION_TYPE>
                                                        <ACCT_TYPE SUBSCR='[1]'>{24}</ACCT_TYPE>
                                                        <QTY SUBSCR='[1]'>{25}</QTY>
                                                        <SYMBOL SUBSCR='[1]'>{26}</SYMBOL>
                                                        <SEC_ID_TYPE SUBSCR='[1]'>S</SEC_ID_TYPE>
                                                        <TIME_IN_FORCE SUBSCR='[1]'>{27}</TIME_IN_FORCE>                                                        
                                                        <PRICE_TYPE SUBSCR='[1]'>{30}</PRICE_TYPE>
                                                        <LIMIT_STOP_PRICE SUBSCR='[1]'>{31}</LIMIT_STOP_PRICE>
                                                        <CONDITIONAL_SUPER_TYPE SUBSCR='[1]'>A</CONDITIONAL_SUPER_TYPE>
                                                        <CONDITIONAL_ORDER_TYPE SUBSCR='[1]'>O</CONDITIONAL_ORDER_TYPE>
                                                        <CONTINGENT_IND SUBSCR='[1]'>N</CONTINGENT_IND>
                                                        <ALL_OR_NONE SUBSCR='[1]'>{28}</ALL_OR_NONE>
                                                        <DO_NOT_REDUCE SUBSCR='[1]'>{29}</DO_NOT_REDUCE>                                                          
                                                        <STOP_PRICE SUBSCR='[1]'>{32}</STOP_PRICE>
                                                        <TRAILING_VALUE SUBSCR='[1]'>{33}</TRAILING_VALUE>
                                                        <TRAILING_VALUE_TYPE SUBSCR='[1]'>{34}</TRAILING_VALUE_TYPE>
                                                        <TRAILING_VALUE_IND SUBSCR='[1]'>{35}</TRAILING_VALUE_IND>
                                                        <REQUEST_IND SUBSCR='[2]'>{36}</REQUEST_IND> 
                                                        <ORDER_NUM SUBSCR='[2]'>{38}</ORDER_NUM>
                                                        <ORDER_ACTION SUBSCR='[2]'>{40}</ORDER_ACTION>
                                                        <OPTION_TYPE SUBSCR='[2]'>{39}</OPTION_TYPE>
                                                        <ACCT_TYPE SUBSCR='[2]'>{41}</ACCT_TYPE>
                                                        <QTY SUBSCR='[2]'>{42}</QTY>
                                                        <SYMBOL SUBSCR='[2]'>{43}</SYMBOL>
                                                        <SEC_ID_TYPE SUBSCR='[2]'>S</SEC_ID_TYPE>
                                                        <TIME_IN_FORCE SUBSCR='[2]'>{44}</TIME_IN_FORCE>                                                        
                                                        <PRICE_TYPE SUBSCR='[2]'>{47}</PRICE_TYPE>
                                                        <LIMIT_STOP_PRICE SUBSCR='[2]'>{48}</LIMIT_STOP_PRICE>
                                                        <CONDITIONAL_SUPER_TYPE SUBSCR='[2]'>A</CONDITIONAL_SUPER_TYPE>
                                                        <CONDITIONAL_ORDER_TYPE SUBSCR='[2]'>O</CONDITIONAL_ORDER_TYPE>
                                                        <CONTINGENT_IND SUBSCR='[2]'>N</CONTINGENT_IND>
                                                        <ALL_OR_NONE SUBSCR='[2]'>{45}</ALL_OR_NONE>
                                                        <DO_NOT_REDUCE SUBSCR='[2]'>{46}</DO_NOT_REDUCE>                                                          
                                                        <STOP_PRICE SUBSCR='[2]'>{49}</STOP_PRICE>
                                                        <TRAILING_VALUE SUBSCR='[2]'>{50}</TRAILING_VALUE>
                                                        <TRAILING_VALUE_TYPE SUBSCR='[2]'>{51}</TRAILING_VALUE_TYPE>
                                                        <TRAILING_VALUE_IND SUBSCR='[2]'>{52}</TRAILING_VALUE_IND>
                                                        </PSLORDCO_REQUEST>";

        /// <summary>
        /// XML template for replacing a Contingent Multi trade
        /// </summary>
        private const string Contingent_Multi_Replace_Template = @"<?xml version='1.0' encoding='UTF-8' standalone='no'?>
                                                                   <PSLORDEQ_REQUEST>
                                                                   <PSL_REQUEST>
                                                                   <PSL_VIEW>PSLORDEQ.VIEW</PSL_VIEW>
                                                                   </PSL_REQUEST>
                                                                   <EQUITY_ORDER_REQUEST>
                                                                        <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                                        <PRODUCT_ID>{0}</PRODUCT_ID>
                                                                        <VERSION_NBR>0005</VERSION_NBR>
                                                                        <ORDER_TYPE>
                                                                            <NEW_REPLACE_IND>R</NEW_REPLACE_IND>
                                                                            <ORDER_NUM_ORIG>{1}</ORDER_NUM_ORIG>
                                                                        </ORDER_TYPE>
                                                                        <BASE_ORDER>
                                                                            <REQUEST_IND>{2}</REQUEST_IND>
                                                                            <ORDER_NUM>{3}</ORDER_NUM>            
                                                                            <ACCT_NUM>{4}</ACCT_NUM>
                                                                            <ACCT_TYPE>{5}</ACCT_TYPE>
                                                                            <ORDER_ACTION>{6}</ORDER_ACTION>
                                                                            <QTY>{7}</QTY>
                                                                            <QTY_TYPE>{8}</QTY_TYPE>
                                                                            <SECURITY>
                                                                                <SEC_ID_TYPE>S</SEC_ID_TYPE>
                                                                                <SYMBOL>{9}</SYMBOL>
                                                                            </SECURITY>
                                                                        </BASE_ORDER>
                                                                        <EQUITY_ORDER>
                                                                            <TIME_IN_FORCE>{10}</TIME_IN_FORCE>
                                                                            <OPTION_TYPE>{11}</OPTION_TYPE>
                                                                            <ROUTING_CODE>{12}</ROUTING_CODE>
                                                                            <PRICE_TYPE>{13}</PRICE_TYPE>
                                                                            <LIMIT_STOP_PRICE>{14}</LIMIT_STOP_PRICE>
                                                                            <STOP_PRICE>{15}</STOP_PRICE>    
                                                                            <TRAILING_VALUE>{16}</TRAILING_VALUE>
                                                                            <TRAILING_VALUE_TYPE>{17}</TRAILING_VALUE_TYPE>
                                                                            <TRAILING_VALUE_IND>{18}</TRAILING_VALUE_IND>
                                                                            <ALL_OR_NONE>{19}</ALL_OR_NONE>
                                                                            <DO_NOT_REDUCE>{20}</DO_NOT_REDUCE>
                                                                            <REPL_AOD>Y</REPL_AOD>
                                                                            <CONDITIONAL_ORDER_TYPE>{21}</CONDITIONAL_ORDER_TYPE>
                                                                            <CONTINGENT_SYMBOL>{22}</CONTINGENT_SYMBOL>
                                                                            <CONTINGENT_DIRECTION>{23}</CONTINGENT_DIRECTION>
                                                                            <CONTINGENT_SYMBOL_2>{24}</CONTINGENT_SYMBOL_2>
                                                                            <CONTINGENT_DIRECTION_2>{25}</CONTINGENT_DIRECTION_2>
                                                                        </EQUITY_ORDER>
                                                                        <PRICE_DATA>
                                                                            <CONTINGENT_LIMIT_PRICE>{26}</CONTINGENT_LIMIT_PRICE>
                                                                            <CONTINGENT_LIMIT_PRICE_2>{27}</CONTINGENT_LIMIT_PRICE_2>
                                                                            <CONTINGENT_TYPE>{28}</CONTINGENT_TYPE>
                                                                            <CONTINGENT_TYPE_2>{29}</CONTINGENT_TYPE_2>
                                                                            <CONTINGENT_CONJUNCTION>{30}</CONTINGENT_CONJUNCTION>
                                                                        </PRICE_DATA>
                                                                    </EQUITY_ORDER_REQUEST>
                                                                </PSLORDEQ_REQUEST>";

        /// <summary>
        /// XML template for replacing a OCO or OTO trade
        /// </summary>
        private const string OCO_OTO_Replace_Template = @"<?xml version='1.0' encoding='UTF-8' standalone='no'?>
                                                          <PSLORDEQ_REQUEST>
                                                          <PSL_REQUEST>
                                                          <PSL_VIEW>PSLORDEQ.VIEW</PSL_VIEW>
                                                          </PSL_REQUEST>
                                                          <EQUITY_ORDER_REQUEST>
                                                                <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                                <PRODUCT_ID>{0}</PRODUCT_ID>
                                                                <VERSION_NBR>0005</VERSION_NBR>
                                                                <ORDER_TYPE>
                                                                    <NEW_REPLACE_IND>R</NEW_REPLACE_IND>
                                                                    <ORDER_NUM_ORIG>{1}</ORDER_NUM_ORIG>
                                                                </ORDER_TYPE>
                                                                <BASE_ORDER>
                                                                    <REQUEST_IND>{2}</REQUEST_IND>
                                                                    <ORDER_NUM>{3}</ORDER_NUM>            
                                                                    <ACCT_NUM>{4}</ACCT_NUM>
                                                                    <ACCT_TYPE>{5}</ACCT_TYPE>
                                                                    <ORDER_ACTION>{6}</ORDER_ACTION>
                                                                    <QTY>{7}</QTY>
                                                                    <QTY_TYPE>{8}</QTY_TYPE>
                                                                    <SECURITY>
                                                                        <SEC_ID_TYPE>S</SEC_ID_TYPE>
                                                                        <SYMBOL>{9}</SYMBOL>
                                                                    </SECURITY>
                                                                </BASE_ORDER>
                                                                <EQUITY_ORDER>
                                                                    <TIME_IN_FORCE>{10}</TIME_IN_FORCE>
                                                                    <OPTION_TYPE>{11}</OPTION_TYPE>
                                                                    <ROUTING_CODE>{12}</ROUTING_CODE>
                                                                    <PRICE_TYPE>{13}</PRICE_TYPE>
                                                                    <LIMIT_STOP_PRICE>{14}</LIMIT_STOP_PRICE>
                                                                    <STOP_PRICE>{15}</STOP_PRICE>    
                                                                    <TRAILING_VALUE>{16}</TRAILING_VALUE>
                                                                    <TRAILING_VALUE_TYPE>{17}</TRAILING_VALUE_TYPE>
                                                                    <TRAILING_VALUE_IND>{18}</TRAILING_VALUE_IND>
                                                                    <ALL_OR_NONE>{19}</ALL_OR_NONE>
                                                                    <DO_NOT_REDUCE>{20}</DO_NOT_REDUCE>                                                                   
                                                                    <REPL_AOD>Y</REPL_AOD>
                                                                    <CONDITIONAL_ORDER_TYPE>{21}</CONDITIONAL_ORDER_TYPE>                                                                    
                                                                </EQUITY_ORDER>
                                                                <PRICE_DATA/>                                                                    
                                                            </EQUITY_ORDER_REQUEST>
                                                    </PSLORDEQ_REQUEST>";

        /// <summary>
        /// XML template for sending a Multi Leg Trade
        /// </summary>
        private const string MultiTradeRequestTemplate = @"<?xml version='1.0'?>
                                                          <PSLOEEX_REQUEST>
                                                          <PSL_VIEW>PSLOEEX.VIEW</PSL_VIEW>
                                                          <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                          <VERSION_NBR>0006</VERSION_NBR>
                                                          <PRODUCT_ID>{0}</PRODUCT_ID>
                                                          <ACCT_NUM>{1}</ACCT_NUM>
                                                          <ORDER_COUNT>{2}</ORDER_COUNT>
                                                          {3} 
                                                          </PSLOEEX_REQUEST>";

        /// <summary>
        /// XML Trade Part for normal orders
        /// </summary>
        private const string MultiTradeRequestOrderPart = @"<REQUEST_IND SUBSCR='[{0}]'>{1}</REQUEST_IND>
                                                            <ORDER_NUM SUBSCR='[{0}]'>{2}</ORDER_NUM>
                                                            <ORDER_ACTION SUBSCR='[{0}]'>{3}</ORDER_ACTION>
                                                            <ACCT_TYPE SUBSCR='[{0}]'>{4}</ACCT_TYPE>
                                                            <QTY SUBSCR='[{0}]'>{5}</QTY>
                                                            <SYMBOL SUBSCR='[{0}]'>{6}</SYMBOL>
                                                            <SEC_ID_TYPE SUBSCR='[{0}]'>S</SEC_ID_TYPE>
                                                            <TIME_IN_FORCE SUBSCR='[{0}]'>{7}</TIME_IN_FORCE>
                                                            <OPTION_TYPE SUBSCR='[{0}]'>{8}</OPTION_TYPE>
                                                            <PRICE_TYPE SUBSCR='[{0}]'>{9}</PRICE_TYPE>
                                                            <LIMIT_STOP_PRICE SUBSCR='[{0}]'>{10}</LIMIT_STOP_PRICE>
                                                            <STOP_PRICE SUBSCR='[{0}]'>{11}</STOP_PRICE>
                                                            <TRAILING_VALUE SUBSCR='[{0}]'>{12}</TRAILING_VALUE>
                                                            <TRAILING_VALUE_IND SUBSCR='[{0}]'>{13}</TRAILING_VALUE_IND>
                                                            <TRAILING_VALUE_TYPE SUBSCR='[{0}]'>{14}</TRAILING_VALUE_TYPE>
                                                            <ALL_OR_NONE SUBSCR='[{0}]'>{15}</ALL_OR_NONE>
                                                            <DO_NOT_REDUCE SUBSCR='[{0}]'>{16}</DO_NOT_REDUCE>
                                                            <GTC_EXPIRATION_DATE SUBSCR='[{0}]'>{17}</GTC_EXPIRATION_DATE>
                                                            <GTC_EXPIRATION_ALERT_DATE SUBSCR='[{0}]'>{18}</GTC_EXPIRATION_ALERT_DATE>
                                                            <GTC_EXPIRATION_TIME SUBSCR='[{0}]'>{19}</GTC_EXPIRATION_TIME>";

        /// <summary>
        /// XML Trade Part for specific share order
        /// </summary>
        private const string MultiTradeRequestOrderTaxLotsPart = @"<SPECIFIC_SHARE_ORDER SUBSCR='[{0}]'>{1}</SPECIFIC_SHARE_ORDER>
                                                                    <TAX_LOT_LIST SUBSCR='[{0}]'>
                                                                        <NUM_OF_LOTS SUBSCR='[{0}]'>{2}</NUM_OF_LOTS>
                                                                        {3}
                                                                    </TAX_LOT_LIST>";

        /// <summary>
        /// XML Trade Part for Tax Lot
        /// </summary>
        private const string MultiTradeRequestTaxLotPart = @"<TAX_LOT>
                                                                 <SEL_LOT_SEQ SUBSCR='[{0}][{1}]'>{2}</SEL_LOT_SEQ>
                                                                 <SEL_LOT_QTY SUBSCR='[{0}][{1}]'>{3}</SEL_LOT_QTY>
                                                                 <TLA_LOT_QTY SUBSCR='[{0}][{1}]'>{4}</TLA_LOT_QTY>
                                                                 <TLA_EVT_ID SUBSCR='[{0}][{1}]'>{5}</TLA_EVT_ID>
                                                                 <TLA_ORIG_EVT_ID SUBSCR='[{0}][{1}]'>{6}</TLA_ORIG_EVT_ID>
                                                                 <TLA_TERM SUBSCR='[{0}][{1}]'>{7}</TLA_TERM>
                                                                 <TLA_ACQ_DATE SUBSCR='[{0}][{1}]'>{8}</TLA_ACQ_DATE>
                                                                 <TLA_ACQ_PRICE SUBSCR='[{0}][{1}]'>{9}</TLA_ACQ_PRICE>
                                                                 <TLA_BAS_PER_SHR SUBSCR='[{0}][{1}]'>{10}</TLA_BAS_PER_SHR>
                                                                 <TLA_WASH_SALE_ID SUBSCR='[{0}][{1}]'>{11}</TLA_WASH_SALE_ID>
                                                             </TAX_LOT>";

        /// <summary>
        /// Base element of Security container tag in multi leg requests.
        /// </summary>
        private const string SecurityMultiTag = "SECURITY";

        /// <summary>
        /// Part of the Multi Leg request and response tag
        /// </summary>
        private const string ETFIndicatorTag = "ETF_INDICATOR";

        /// <summary>
        /// Complete response container tag.
        /// </summary>
        private const string PSLOEEXOResponseTag = "PSLOEEXO_RESPONSE";

        //marketplace for AUTO routing
        private const string AutoMarketplace = "AUTO";

        /// <summary>
        /// Base element of Security container tag.
        /// </summary>
        private const string SecurityTag = "security";

        /// <summary>
        /// Base element of Name container tag.
        /// </summary>
        private const string NameTag = "name";

        /// <summary>
        /// Base element of Symbol container tag.
        /// </summary>
        private const string SymbolTag = "symbol";

        /// <summary>
        /// Base element of CUSIP container tag.
        /// </summary>
        private const string CusipTag = "CUSIP";

        /// <summary>
        /// Base element of SC code container tag.
        /// </summary>
        private const string ScCodeTag = "SCCode";

        /// <summary>
        /// Base element of Option Strike Price container tag.
        /// </summary>
        private const string OptionStrikePriceTag = "optionStrikePrice";

        /// <summary>
        /// Base element of Order container tag.
        /// </summary>
        private const string OrderTag = "order";

        /// <summary>
        /// Base element of Orders container tag.
        /// </summary>
        private const string OrdersTag = "orders";

        /// <summary>
        /// Base element of Account container tag.
        /// </summary>
        private const string AccountTag = "account";

        /// <summary>
        /// Base element of Order Number container tag.
        /// </summary>
        private const string OrderNumberTag = "orderNum";

        /// <summary>
        /// Base element of Quantity container tag.
        /// </summary>
        private const string QuantityTag = "qty";

        /// <summary>
        /// Base element of Estimated Commission container tag.
        /// </summary>
        private const string EstimatedCommissionTag = "estCommission";

        /// <summary>
        /// Base element of Exchange Security container tag.
        /// </summary>
        private const string ExchangeSecurityTag = "exchSecurity";

        /// <summary>
        /// Base element of Estimated Redemption container tag.
        /// </summary>
        private const string EstimatedRedemptionTag = "estRedemptionFee";

        /// <summary>
        /// Base element of Load container tag.
        /// </summary>
        private const string LoadOrFeeTag = "load";

        /// <summary>
        /// Base element of Disclosure Message container tag.
        /// </summary>
        private const string DisclosureMessageTag = "disclosureMessage";

        /// <summary>
        /// Base element of Additional Disclosure Message container tag.
        /// </summary>
        private const string AddDisclosureMessageTag = "addDisclosureMessage";

        /// <summary>
        /// Base element of Response Indicator container tag.
        /// </summary>
        private const string ResponseIndTag = "responseInd";

        /// <summary>
        /// Base element of Lot Quantity container(for specific orders) tag.
        /// </summary>
        private const string LotQuantityTag = "SEL_LOT_QTY_";

        /// <summary>
        /// Base element of Trade Lot Quantity container(for specific orders) tag.
        /// </summary>
        private const string TradeLotQuantityTag = "TLA_LOT_QTY_";

        /// <summary>
        /// Base element of Trade Lot Date Acquired container(for specific orders) tag.
        /// </summary>
        private const string TradeLotDateAcquiredTag = "TLA_ACQ_DATE_";

        /// <summary>
        /// Base element of Trade Lot Cost Basis Per Share container(for specific orders) tag.
        /// </summary>
        private const string TradeLotCostBasisPerShareTag = "TLA_BAS_PER_SHR_";

        /// <summary>
        /// Base element of Trade Lot Net Gain/Loss container(for specific orders) tag.
        /// </summary>
        private const string TradeLotNetGainLossTag = "TLA_NET_URGL_";

        /// <summary>
        /// Base element of Trade Lot Holding Period container(for specific orders) tag.
        /// </summary>
        private const string TradeLotHolidingPeriodTag = "TLA_TERM_";

        /// <summary>
        /// Base element of Trade Lot Event ID container(for specific orders) tag.
        /// </summary>
        private const string TradeLotEventIDTag = "TLA_EVT_ID_";

        /// <summary>
        /// Base element of ETF Indicator container tag.
        /// </summary> 
        private const string ETFIndTag = "etfInd";

        /// <summary>
        /// Secondary element in response tag.
        /// </summary>
        private const string Order_RecordTag = "ORDER_RECORD";

        /// <summary>
        /// Secondary element in response tag.
        /// </summary>
        private const string Base_OrderTag = "BASE_ORDER";

        /// <summary>
        /// Secondary element in response tag.
        /// </summary>
        private const string Est_ComissionsTag = "EST_COMMISSIONS";

        /// <summary>
        /// Secondary element in response tag.
        /// </summary>
        private const string Net_ProceedsTag = "NET_PROCEEDS";

        /// <summary>
        /// Secondary element in response tag.
        /// </summary>
        private const string Total_CostTag = "TOTAL_COST";

        /// <summary>
        /// Secondary element in response tag.
        /// </summary>
        private const string Order_NumTag = "ORDER_NUM";

        /// <summary>
        /// Secondary element in response tag.
        /// </summary>
        private const string Response_IndTag = "RESPONSE_IND";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string BaseTag = "BASE";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string ErrTag = "err";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string OTag = "O";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string EnTag = "en";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string EcTag = "ec";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string EsTag = "es";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string SeTag = "se";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string ATag = "a";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string AsTag = "as";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string BTag = "b";

        /// <summary>
        /// Part of the complete response tag.
        /// </summary>
        private const string BsTag = "bs";

        /// <summary>
        /// Endpoint key for specific trade verify
        /// </summary>
        private const string SpecificShareVerifyEndPoint = "SpecificShareVerifyEndPoint";

        /// <summary>
        /// Endpoint key for specific trade confirm 
        /// </summary>
        private const string SpecificShareConfirmEndPoint = "SpecificShareConfirmEndPoint";

        //MutualFund
        /// <summary>
        /// Endpoint key for mutual fund verify
        /// </summary>
        private const string MutualFundVerifyEndPoint = "MutualFundVerifyEndPoint";

        /// <summary>
        /// Endpoint key for specific Mutual fund confirm 
        /// </summary>
        private const string MutualFundConfirmEndPoint = "MutualFundConfirmEndPoint";

        /// <summary>
        /// Endpoint key for L1 mutual fund verify
        /// </summary>
        private const string MutualFundL1VerifyEndPoint = "L1MutualFundVerifyEndPoint";

        /// <summary>
        /// Endpoint key for L1 Mutual fund confirm 
        /// </summary>
        private const string MutualFundL1ConfirmEndPoint = "L1MutualFundConfirmEndPoint";

        /// <summary>
        /// Endpoint key for stock option verify
        /// </summary>
        private const string StockOptionVerifyEndPoint = "StockOptionVerifyEndPoint";

        /// <summary>
        /// Endpoint key for specific stock option confirm 
        /// </summary>
        private const string StockOptionConfirmEndPoint = "StockOptionConfirmEndPoint";

        /// <summary>
        /// Endpoint key for cancel order verify
        /// </summary>
        private const string CancelOrderVerifyEndPoint = "CancelOrderVerifyEndPoint";

        /// <summary>
        /// Endpoint key for specific cancel order confirm 
        /// </summary>
        private const string CancelOrderConfirmEndPoint = "CancelOrderConfirmEndPoint";

        /// <summary>
        /// Endpoint key for replace order verify
        /// </summary>
        private const string ReplaceOrderVerifyEndPoint = "ReplaceOrderVerifyEndPoint";

        /// <summary>
        /// Endpoint key for specific replace order confirm 
        /// </summary>
        private const string ReplaceOrderConfirmEndPoint = "ReplaceOrderConfirmEndPoint";

        /// <summary>
        /// Like the other endpoint constants, this is a lookup key for an endpoint, not an address.
        /// The string has to match the configured key exactly.
        /// </summary>
        private const string SpecificShareSOPEndPoint = "SpecificShareSOPEndPoint";

        /// <summary>
        /// Optionable SOP EndPoint
        /// </summary>
        private const string StockOptionSOPEndPoint = "StockOptionSOPEndPoint";

        /// <summary>
        /// MLO verify end point.
        /// </summary>
        private const string MLOVerifyEndpoint = "MLOVerifyEndpoint";

        /// <summary>
        /// MLO confirm end point.
        /// </summary>
        private const string MLOConfirmEndpoint = "MLOConfirmEndpoint";

        /// <summary>
        /// Replace MLO verify end point.
        /// </summary>
        private const string ReplaceMLOVerifyEndpoint = "ReplaceMLOVerifyEndpoint";

        /// <summary>
        /// Replace MLO confirm end point.
        /// </summary>
        private const string ReplaceMLOConfirmEndpoint = "ReplaceMLOConfirmEndpoint";

        /// <summary>
        /// Endpoint key behind the IService&lt;MarketplaceDataRequest,
        /// ResponseWrapper&lt;List&lt;MarketplaceData&gt;&gt;&gt; contract this class exports.
        /// </summary>
        private const string MarketplaceDataEndpoint = "MarketplaceDataEndpoint";

        /// <summary>
        /// Endpoint key for option montage data. Its response is read with the OPT_EXCH_* tags
        /// declared below.
        /// </summary>
        private const string OptionMontageDataEndpoint = "OptionMontageDataEndpoint";

        /// <summary>
        /// Endpoint key for the SOP agreement. Its result is held in _sopAgreementCache.
        /// </summary>
        private const string SOPAgreementEndpoint = "SOPAgreementEndpoint";

        /// <summary>
        /// Verify trade
        /// </summary>
        private const string TradeVerify = "tradeequityverify";

        /// <summary>
        /// Verify Mutual Fund trade
        /// </summary>
        private const string TradeMFVerify = "trademutualfundverify";

        /// <summary>
        /// Verify multileg trade
        /// </summary>
        private const string TradeMultiLegVerify = "tradeMultiLegVerify";

        /// <summary>
        /// Cofirm multileg trade
        /// </summary>
        private const string TradeMultiLegConfirm = "tradeMultiLegConfirm";

        /// <summary>
        /// Operation name for the multi-leg cancel/replace verify step. The wire value reads
        /// "CancelReplace" even though the constant name does not, and the value is what the
        /// service matches.
        /// </summary>
        private const string TradeMultiLegCancelReplaceVerify = "multiLegCancelReplaceVerify";

        /// <summary>
        /// Operation name for the multi-leg replace confirm step. The wire value again includes
        /// "CancelReplace" and must stay as written.
        /// </summary>
        private const string TradeMultiLegReplaceConfirm = "multiLegCancelReplaceConfirm";

        /// <summary>
        /// Trade specific verify
        /// </summary>
        private const string SpecificShareVerify = "verifySpecificShareTrade";

        /// <summary>
        /// Trade specific confirm
        /// </summary>
        private const string SpecificShareConfirm = "confirmSpecificShareTrade";

        /// <summary>
        /// Confirm Mutual Fund trade
        /// </summary>
        private const string TradeMFConfirm = "trademutualfundconfirm";

        /// <summary>
        /// Combined condition code. It is compared as one whole string, so the slash is part of the
        /// value, and it is never split into separate flags here.
        /// </summary>
        private const string ConditionAllDoNotReduceCode = "A/R";

        /// <summary>
        /// XML boolean verbiage
        /// </summary>
        private const string ConstNo = "N";

        /// <summary>
        /// XML boolean verbiage
        /// </summary>
        private const string ConstYes = "Y";

        /// <summary>
        /// Time in Force XML parameter string
        /// </summary>
        private const string TIFParam = "TIME_IN_FORCE";

        /// <summary>
        /// Option Type XML parameter string
        /// </summary>
        private const string OptionTypeParam = "OPTION_TYPE";

        /// <summary>
        /// Security ID XML parameter string
        /// </summary>
        private const string SecurityIdParam = "SEC_ID_TYPE";

        /// <summary>
        /// Security CUSIP ID XML parameter string
        /// </summary>
        private const string FibsiCusipIdParam = "FBSI_CUSIP_ID";

        /// <summary>
        /// Security Symbol ID XML parameter string
        /// </summary>
        private const string FibsiSymbolIdParam = "FBSI_SYMBOL_ID";

        /// <summary>
        /// Trade View Status XML parameter string
        /// </summary>
        private const string TradeViewStatusParam = "TRADE_VIEW_STATUS";

        /// <summary>
        /// Trade View Sequence XML parameter string
        /// </summary>
        private const string TradeViewSequenceParam = "TRADE_VIEW_SEQUENCE";

        /// <summary>
        /// Security ID XML tag string
        /// </summary>
        private const string SecurityIdTag = "SECURITY_ID";

        /// <summary>
        /// Routing Code XML parameter string
        /// </summary>
        private const string RoutingCodeParam = "ROUTING_CODE";

        /// <summary>
        /// Limit Stop Primary Price XML parameter string
        /// </summary>
        private const string LimitStopPriceATag = "LIMIT_STOP_PRICE_A";

        /// <summary>
        /// Limit Stop Primary Price XML parameter string
        /// </summary>
        private const string LimitStopPriceAParam = "LIMIT_STOP_PRICE_A";

        /// <summary>
        /// Stop Order Primary Price XML parameter string
        /// </summary>
        private const string StopPriceAParam = "STOP_PRICE_A";

        /// <summary>
        /// Trailing Value XML parameter string
        /// </summary>
        private const string TrailValueParam = "TRAILING_VALUE";

        /// <summary>
        /// Trailing Value XML parameter string
        /// </summary>
        private const string TrailValueIndParam = "TRAILING_VALUE_IND";

        /// <summary>
        /// Trailing Value XML parameter string
        /// </summary>
        private const string TrailValueTypeParam = "TRAILING_VALUE_TYPE";

        /// <summary>
        /// Routed Trade Indicator XML parameter string
        /// </summary>
        private const string RoutedTradeIndicatorParam = "ROUTED_TRADE_IND";

        /// <summary>
        /// Cancel Order Number XML parameter string
        /// </summary>
        private const string CancelledOrderNumberParam = "CANCELLED_ORDER_NUMBER";

        /// <summary>
        /// Market Code XML parameter string
        /// </summary>
        private const string MarketCodeParam = "MARKET_CODE";

        /// <summary>
        /// Plain limit/stop price parameter, with no "_A" suffix. Keep it apart from
        /// LimitStopPriceAParam, because the two name different fields.
        /// </summary>
        private const string LimitStopPriceParam = "LIMIT_STOP_PRICE";

        /// <summary>
        /// Plain stop price parameter, with no "_A" suffix. It is distinct from StopPriceAParam.
        /// </summary>
        private const string StopPriceParam = "STOP_PRICE";

        /// <summary>
        /// Mutual Fund XML parameter string
        /// </summary>
        private const string MFDollarParam = "QTY_TYPE_D";

        /// <summary>
        /// Skip preview request for mutual funds
        /// </summary>
        private const string SkipOrderPreviewParam = "SKIP_ORDER_PREVIEW";

        /// <summary>
        /// Tax Lot, Single Lot Letter, and Average Balance Globals.
        /// </summary>
        private const string ToolIDParam = "TOOLID";

        // Cancel Replace Param
        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string AccountParam = "ACCOUNT";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string AccountTypeParam = "ACCT_TYPE";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string SymbolParam = "SYMBOL";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string PriceTypeParam = "PRICE_TYPE";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string OrderActionParam = "ORDER_ACTION";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string QuantityParam = "QTY";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string TradeLotsParam = "TRADE_LOTS";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string NumberTradeLotsParam = "NUM_OF_LOTS";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string UnspecifiedSharesRemainingParam = "UNSPECIFIED_SHARES_REMAINING";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string SpecificSharesParam = "SPECIFIC_SHARES";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string OrderTypeParam = "ORDER_TYPE";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string TradeTypeParam = "TRADE_TYPE";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string QtyTypeParam = "QTY_TYPE";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string SIDTypeIDParam = "SID_TYPE_ID";

        /// <summary>
        /// Trade Dollar XML parameter string
        /// </summary>
        private const string MFSharesParam = "QTY_TYPE_S";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string MFSecExchangeParam = "EXCH_SEC_ID";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string ConditionsParam = "CONDITIONS";

        /// <summary>
        /// Trade XML parameter string
        /// </summary>
        private const string OrderNumberParam = "ORDER_NUM";

        /// <summary>
        /// Request parameter name "DISCRETION_AMT". DT_XML_TEMPLATE writes its own element,
        /// DISCRETIONARY_AMT, so the two spellings belong to different formats and must not be made
        /// to match each other.
        /// </summary>
        private const string DiscretionaryAmountParam = "DISCRETION_AMT";

        /// <summary>
        /// Display quantity parameter. It carries the same name as the DISPLAY_QTY element in
        /// DT_XML_TEMPLATE.
        /// </summary>
        private const string DisplayQtyParam = "DISPLAY_QTY";

        /// <summary>
        /// Base element of Multi Leg Trade Action container tag.
        /// </summary>
        private const string Action1Tag = "ACTION_1";

        /// <summary>
        /// Base element of Multi Leg Trade Action container tag.
        /// </summary>
        private const string Action2Tag = "ACTION_2";

        /// <summary>
        /// Base element of Multi Leg Trade Action container tag.
        /// </summary>
        private const string Action3Tag = "ACTION_3";

        /// <summary>
        /// Base element of Multi Leg Trade Action container tag.
        /// </summary>
        private const string Action4Tag = "ACTION_4";

        /// <summary>
        /// Base element of Multi Leg Trade Symbol container tag.
        /// </summary>
        private const string Symbol1Tag = "SYMBOL_1";

        /// <summary>
        /// Base element of Multi Leg Trade Symbol container tag.
        /// </summary>
        private const string Symbol2Tag = "SYMBOL_2";

        /// <summary>
        /// Base element of Multi Leg Trade Symbol container tag.
        /// </summary>
        private const string Symbol3Tag = "SYMBOL_3";

        /// <summary>
        /// Base element of Multi Leg Trade Symbol container tag.
        /// </summary>
        private const string Symbol4Tag = "SYMBOL_4";

        /// <summary>
        /// Base element of Multi Leg Trade Quantity container tag.
        /// </summary>
        private const string Quantity1Tag = "QTY_1";

        /// <summary>
        /// Base element of Multi Leg Trade Quantity container tag.
        /// </summary>
        private const string Quantity2Tag = "QTY_2";

        /// <summary>
        /// Base element of Multi Leg Trade Quantity container tag.
        /// </summary>
        private const string Quantity3Tag = "QTY_3";

        /// <summary>
        /// Base element of Multi Leg Trade Quantity container tag.
        /// </summary>
        private const string Quantity4Tag = "QTY_4";

        /// <summary>
        /// This tag is used to identify the debit/credit field value.
        /// </summary>
        private const string DisplayCostTag = "displayFullCost";

        /// <summary>
        /// Base element of BUY/SELL element container tag.
        /// </summary>
        private const string OrderActionTag = "orderAction";

        /// <summary>
        /// Base element of Account type container tag.
        /// </summary>
        private const string AccountTypeTag = "acctType";

        /// <summary>
        /// Secondary element from the Response container tag.
        /// </summary>
        private const string DebitCreditEvenTag = "DB_CR_EV_IND";

        /// <summary>
        /// Secondary element from the Response container tag.
        /// </summary>
        private const string NetAmountTag = "NET_AMOUNT";

        /// <summary>
        /// Secondary element from the Response container tag.
        /// </summary>
        private const string NeedsRefreshTag = "NEEDS_REFRESH";

        /// <summary>
        /// Secondary element from the Response container tag.
        /// </summary>
        private const string RefreshSuccessTag = "REFRESH_SUCCESSFUL";

        /// <summary>
        /// Secondary element of the Complex type container tag.
        /// </summary>
        private const string ComplexTypeTag = "COMPLEX_TYPE";

        /// <summary>
        /// Secondary element of the Complex type container tag.
        /// </summary>
        private const string ComplexTypeIDTag = "COMPLEX_TYPE_IDENTIFIER";

        /// <summary>
        /// Existing container tag from the Market Place Endpoint.
        /// This is how we know we are using the summary type UI.
        /// </summary>
        private const string MPSummaryTag = "MKTPL_SUMMARY";

        /// <summary>
        /// Base element of the Market Place container tag.
        /// </summary>
        private const string MarketPlaceTag = "MARKETPLACE";

        /// <summary>
        /// Base element of the Routing Code container tag.
        /// </summary>
        private const string Routing_CodeTag = "ROUTING_CODE";

        /// <summary>
        /// Base element of the Fill or Kill container tag.
        /// </summary>
        private const string FillOrKillTag = "FILL_OR_KILL";

        /// <summary>
        /// Base element of the Immediate or Cancel container tag.
        /// </summary>
        private const string ImmediateOrCancelTag = "IMMEDIATE_OR_CANCEL";

        /// <summary>
        /// Base element of the All or None container tag.
        /// </summary>
        private const string AllOrNoneTag = "ALL_OR_NONE";

        /// <summary>
        /// Base element of the Do not Reduce container tag.
        /// </summary>
        private const string Do_Not_ReduceTag = "DO_NOT_REDUCE";

        /// <summary>
        /// Stop limit tag
        /// </summary>
        private const string StopLimitTag = "STOP-LIMIT";

        /// <summary>
        /// Base element of the Display Quantity Minimum container tag.
        /// </summary>
        private const string DisplayQtyMinTag = "DISPLAY_QTY_MIN";

        /// <summary>
        /// Base element of the Marketplace Name container tag.
        /// </summary>
        private const string MarketplaceNameTag = "MARKETPLACE_NAME";

        /// <summary>
        /// Base element of the Open Time container tag.
        /// </summary>
        private const string OpenTimeTag = "OPEN_TIME";

        /// <summary>
        /// Base element of the Close Time container tag.
        /// </summary>
        private const string CloseTimeTag = "CLOSE_TIME";

        /// <summary>
        /// Base element of the Short Sell container tag.
        /// </summary>
        private const string ShortSellTag = "SHORT_SELL";

        /// <summary>
        /// Base element of the Short Sell Open container tag.
        /// </summary>
        private const string ShortSellOpenTag = "SHORT_SELL_OPEN";

        /// <summary>
        /// Base element of the Short Sell Close container tag.
        /// </summary>
        private const string ShortSellCloseTag = "SHORT_SELL_CLOSE";

        /// <summary>
        /// Base element of the Pegged Accepted container tag.
        /// </summary>
        private const string PeggedAcceptedTag = "PEGGED_ACCEPTED";

        /// <summary>
        /// Base element of the Discretion container tag.
        /// </summary>
        private const string DiscretionTag = "DISCRETION";

        /// <summary>
        /// Base element of the Limit container tag.
        /// </summary>
        private const string LimitTag = "LIMIT";

        /// <summary>
        /// Base element of the Market container tag.
        /// </summary>
        private const string MarketTag = "MARKET";

        /// <summary>
        /// Base element of the Trail Limit container tag.
        /// </summary>
        private const string TrailLimitTag = "TRAIL_LIMIT";

        /// <summary>
        /// Base element of the Trail Stop container tag.
        /// </summary>
        private const string TrailStopTag = "TRAIL_STOP";

        /// <summary>
        /// Base element of the Cancel Replace container tag.
        /// </summary>
        private const string CancelReplaceTag = "CANCEL_REPLACE";

        /// <summary>
        /// Base element of the Hidden Indicator container tag.
        /// </summary>
        private const string HiddenIndTag = "HIDDEN_IND";

        /// <summary>
        /// Base element of the Regular Indicator container tag.
        /// </summary>
        private const string RegularIndTag = "REGULAR_IND";

        /// <summary>
        /// Base element of the Market Open Time container tag.
        /// </summary>
        private const string MktOrderOpenTag = "MKT_ORDER_OPEN";

        /// <summary>
        /// Base element of the Market Close Time container tag.
        /// </summary>
        private const string MktOrderCloseTag = "MKT_ORDER_CLOSE";

        /// <summary>
        /// Base element of the Market Accepted From container tag.
        /// </summary>
        private const string MktOrderAcceptedFromTag = "MKT_ORDER_ACCEPT_FROM";

        /// <summary>
        /// Base element of the Market Accepted To container tag.
        /// </summary>
        private const string MktOrderAcceptedToTag = "MKT_ORDER_ACCEPT_TO";

        /// <summary>
        /// Base element of the Pre Market Session container tag.
        /// </summary>
        private const string PreMarketSessionTag = "PRE_MARKET_SESSION";

        /// <summary>
        /// Base element of the After Hours Session container tag.
        /// </summary>
        private const string AfterHoursSessionTag = "AFTER_HOURS_SESSION";

        /// <summary>
        /// Base element of the Route Rule container tag.
        /// </summary>
        private const string RouteRuleTag = "ROUTE-RULE";

        /// <summary>
        /// Base element of the Route ID container tag.
        /// </summary>
        private const string RouteIDTag = "ROUTE-ID";

        /// <summary>
        /// Base element of the Route Exchange container tag.
        /// </summary>
        private const string RouteExchangeTag = "ROUTE-EXCHANGE";

        /// <summary>
        /// Base element of the Route Primary container tag.
        /// </summary>
        private const string RoutePrimaryTag = "ROUTE-PRIMARY";

        /// <summary>
        /// Base element of the Route Alternate container tag.
        /// </summary>
        private const string RouteAlernateTag = "ROUTE-ALTERNATE";

        /// <summary>
        /// Base element of Total Cost container tag.
        /// </summary>
        private const string TotalCostTag = "totalCost";

        /// <summary>
        /// Base element of Net Proceeds container tag.
        /// </summary>
        private const string NetProceedsTag = "netProceeds";

        /// <summary>
        /// Base element of LIMIT/STOP PRICE container tag.
        /// </summary>
        private const string LimitStopPriceTag = "limitStopPrice";

        /// <summary>
        /// Base element of Exchange symbol container tag.
        /// </summary>
        private const string ExchangeSymbolTag = "EXCHANGE_SYMB";

        /// <summary>
        /// Camel-case field holding the available hard-to-borrow locate quantity. This belongs to
        /// the lower-case response format, unlike the upper-case HTB_LOCATE_* tags.
        /// </summary>
        private const string HTBLocateAvailableQtyTag = "locateAvailableQty";

        /// <summary>
        /// Camel-case hard-to-borrow rate field. It is the lower-case counterpart of
        /// HTBLocateRateTag, and the two are not interchangeable.
        /// </summary>
        private const string HTBInterestRateTag = "htbLocateRate";

        /// <summary>
        /// Container for the option exchange rows in the option montage response.
        /// </summary>
        private const string OptExchTableTag = "OPT_EXCH_TABLE";

        /// <summary>
        /// Per-row active flag within OPT_EXCH_TABLE.
        /// </summary>
        private const string OptExchActiveIndTag = "OPT_EXCH_ACTIVE_IND";

        /// <summary>
        /// Per-row exchange short name within OPT_EXCH_TABLE.
        /// </summary>
        private const string OptExchShortNameTag = "OPT_EXCH_SHORT_NAME";

        /// <summary>
        /// Uses a hyphen before CODE, unlike the underscores in the other OPT_* tags. Element
        /// lookup is exact, so the spelling must stay as it is.
        /// </summary>
        private const string OptDestCodeTag = "OPT_DEST-CODE";

        /// <summary>
        /// Response element name for contract size. The constant has no "Tag" suffix, but it is
        /// used the same way as the tags around it.
        /// </summary>
        private const string ContractSize = "CONTRACT_SIZE";

        /// <summary>
        /// XML Trade Part for Drill Through orders
        /// </summary>
        private const string DT_XML_TEMPLATE = @"<?xml version='1.0' encoding='UTF-8'?>
                                                    <PSLORDDA_REQUEST>
                                                      <PSL_REQUEST>
                                                        <PSL_VIEW>PSLORDDA.VIEW</PSL_VIEW>
                                                      </PSL_REQUEST>
                                                      <DA_ORDER_REQUEST>
                                                        <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                        <PRODUCT_ID>{0}</PRODUCT_ID>
                                                        <VERSION_NBR>0010</VERSION_NBR>
                                                        <ORDER_COUNT>1</ORDER_COUNT>
                                                        <ACCT_NUM>{1}</ACCT_NUM>
                                                        <NEW_REPLACE_IND SUBSCR='[0]'>{2}</NEW_REPLACE_IND>
                                                        <ORDER_NUM_ORIG SUBSCR='[0]'>{3}</ORDER_NUM_ORIG>
                                                        <BASE_ORDER>
                                                          <REQUEST_IND SUBSCR='[0]'>{4}</REQUEST_IND>
                                                          <ORDER_NUM SUBSCR='[0]'>{5}</ORDER_NUM>
                                                          <ACCT_TYPE SUBSCR='[0]'>{6}</ACCT_TYPE>
                                                          <ORDER_ACTION SUBSCR='[0]'>{7}</ORDER_ACTION>
                                                          <QTY SUBSCR='[0]'>{8}</QTY>
                                                          <SECURITY>
                                                            <SYMBOL SUBSCR='[0]'>{9}</SYMBOL>
                                                            <CUSIP SUBSCR='[0]'>{10}</CUSIP>
                                                          </SECURITY>
                                                        </BASE_ORDER>
                                                        <EQUITY_ORDER>
                                                          <TIME_IN_FORCE SUBSCR='[0]'>{11}</TIME_IN_FORCE>
                                                          <OPTION_TYPE SUBSCR='[0]'>{12}</OPTION_TYPE>
                                                          <ROUTING_CODE SUBSCR='[0]'>{13}</ROUTING_CODE>
                                                          <PRICE_TYPE SUBSCR='[0]'>{14}</PRICE_TYPE>
                                                          <LIMIT_STOP_PRICE SUBSCR='[0]'>{15}</LIMIT_STOP_PRICE>
                                                          <ALL_OR_NONE SUBSCR='[0]'>{16}</ALL_OR_NONE>                                                          
                                                          <DO_NOT_REDUCE SUBSCR='[0]'>{17}</DO_NOT_REDUCE>
                                                          <STOP_PRICE SUBSCR='[0]'>{18}</STOP_PRICE>
                                                          <DISPLAY_QTY SUBSCR='[0]'>{19}</DISPLAY_QTY>
                                                          <DISCRETIONARY_AMT SUBSCR='[0]'>{20}</DISCRETIONARY_AMT>
                                                          <PEGGING_IND SUBSCR='[0]'>{21}</PEGGING_IND>
                                                          <TRAILING_VALUE SUBSCR='[0]'>{22}</TRAILING_VALUE>
                                                          <TRAILING_VALUE_IND SUBSCR='[0]'>{23}</TRAILING_VALUE_IND>
                                                          <TRAILING_VALUE_TYPE SUBSCR='[0]'>{24}</TRAILING_VALUE_TYPE>
                                                          <HIDDEN_ORDER_IND SUBSCR='[0]'>{25}</HIDDEN_ORDER_IND>
                                                          <ORDER_MODIFIED_IND SUBSCR='[0]'>{26}</ORDER_MODIFIED_IND>
                                                          <DESTINATION_CODE SUBSCR='[0]'>{27}</DESTINATION_CODE>
                                                          <DESTINATION_VENUE SUBSCR='[0]'>{28}</DESTINATION_VENUE>
                                                        </EQUITY_ORDER>
                                                      </DA_ORDER_REQUEST>
                                                    </PSLORDDA_REQUEST>";

        /// <summary>
        /// Base element of Drill Through container tag.
        /// </summary>
        private const string DTRootTag = "PSLORDDA_RESPONSE";

        /// <summary>
        /// Base element of Status container tag.
        /// </summary>
        private const string StatusTag = "STATUS";

        /// <summary>
        /// Because the part is exported with CreationPolicy.Shared, every importer uses this one
        /// instance, and so this one logger.
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// Holds the SOP agreement result fetched from SOPAgreementEndpoint. It stays null until it
        /// is assigned. Because the part is shared, the cached value is seen by every importer for
        /// as long as the instance lives.
        /// </summary>
        private string _sopAgreementCache;
    }
}
