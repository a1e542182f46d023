/*
 * Maps one field from a content gateway response onto a Quote and its Security, inside the
 * adapter's real-time response callback. The field id selects the target property. Most cases read
 * the value as text, double or long through GetActivFieldValue overloads. Many cases check
 * quote.Security.Type or relationshipId, so that one property is fed from a different field for
 * each security type. The quote is changed in place, and a field that matches no case leaves it
 * unchanged, while a second switch over exchanges, day range, volume, change and last-activity
 * fields runs only when isSnapshot is false.
 */
using System;
using System.Globalization;



using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using static ActivFinancial.ContentPlatform.ContentGatewayApi.Common.FieldListValidator;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
        public partial class RealTimeResponsesCallback : RealtimeResponsesCallbackAdapter
        {
            /// <summary>
            /// Each call handles one field and writes only the properties of the case it matches.
            /// relationshipId is compared with lifted nullable equality, so a null id fails both
            /// the RELATIONSHIP_ID_8000 checks and the check against 0 in case 311, and those gated
            /// fields are skipped. isSnapshot only decides whether the second switch runs.
            /// </summary>
            private void UpdateSecurityData(Quote quote, Field field, int? relationshipId = null, bool isSnapshot = false)
            {
                // Cases that share a target property split ownership by security type. For
                // example, YearHigh comes from 148 for every type except FUTURE, and from 156 only
                // for FUTURE. For any one type only one of the two can write it, so arrival order
                // does not matter there.
                switch (field.FieldId)
                {
                    // Identifier fields such as 5389, 293 and 956 are copied as strings onto the
                    // Security rather than the Quote. They have no type check, so they apply to
                    // every security type.
                    case 5389:
                        quote.Security.Cusip = GetActivFieldValue(field);
                        break;
                    case 293:
                        quote.Security.ISIN = GetActivFieldValue(field);
                        break;
                    // The numeric bid always goes to BidPrice. For the ContractTypeMiniSpinoff
                    // type a fractional string form is also kept. The same double-plus-string
                    // pattern repeats for ask, close, day high, day low and change.
                    case 0:
                        double bzValue;
                        GetActivFieldValue(field, out bzValue);
                        quote.BidPrice = bzValue;
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                        {
                            quote.BidPriceStringValue = GetActivFieldFractionValue(field);
                        }
                        break;
                    case 1:
                        long bzSize;
                        GetActivFieldValue(field, out bzSize);
                        quote.BidSize = bzSize;
                        break;
                    case 3:
                        // Bid and ask times (3 and 8) are parsed with the current culture, while
                        // the quote date below uses the invariant culture. When parsing fails, the
                        // previous BidTime or AskTime stays in place rather than being reset.
                        DateTime bidTimeValue;
                        if (DateTime.TryParse(GetActivFieldValue(field), out bidTimeValue))
                        {
                            quote.BidTime = bidTimeValue;
                        }
                        break;
                    case 5:
                        double azValue;
                        GetActivFieldValue(field, out azValue);
                        quote.AskPrice = azValue;
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                        {
                            quote.AskPriceStringValue = GetActivFieldFractionValue(field);
                        }
                        break;
                    case 6:
                        long azSize;
                        GetActivFieldValue(field, out azSize);
                        quote.AskSize = azSize;
                        break;
                    case 8:
                        DateTime askTimeValue;
                        if (DateTime.TryParse(GetActivFieldValue(field), out askTimeValue))
                        {
                            quote.AskTime = askTimeValue;
                        }
                        break;
                    // QuoteDate parsing uses CultureInfo.InvariantCulture, so the result does not
                    // depend on the machine's regional settings. An unparsable or empty value
                    // leaves QuoteDate as it was.
                    case 11:
                        DateTime quoteDateValue;
                        if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out quoteDateValue))
                        {
                            quote.QuoteDate = quoteDateValue;
                        }
                        break;
                    case 139:
                        double offerValue;
                        GetActivFieldValue(field, out offerValue);
                        quote.OfferPrice = offerValue;
                        break;
                    case 148:
                        if (quote.Security.Type != SecurityType.FUTURE)
                        {
                            double yHigh;
                            GetActivFieldValue(field, out yHigh);
                            quote.YearHigh = yHigh;
                        }
                        break;
                    // For futures this field supplies YearHigh in place of 148, which is skipped
                    // for FUTURE. For OPTION, INDEX and ContractTypeMiniSpinoff it fills
                    // ContractHigh. Any other type reads the value and discards it.
                    case 156:
                        double bzPrice;
                        GetActivFieldValue(field, out bzPrice);
                        if (quote.Security.Type == SecurityType.FUTURE)
                        {
                            quote.YearHigh = bzPrice;
                        }
                        if (quote.Security.Type == SecurityType.OPTION
                            || quote.Security.Type == SecurityType.INDEX
                            || quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                        {
                            quote.ContractHigh = bzPrice;
                        }
                        break;
                    case 150:
                        if (quote.Security.Type != SecurityType.FUTURE)
                        {
                            double yLow;
                            GetActivFieldValue(field, out yLow);
                            quote.YearLow = yLow;
                        }
                        break;
                    // This mirrors case 156 for the low side: YearLow for FUTURE only, ContractLow
                    // for OPTION, INDEX and ContractTypeMiniSpinoff, and nothing for the rest.
                    case 158:
                        double czPrice;
                        GetActivFieldValue(field, out czPrice);
                        if (quote.Security.Type == SecurityType.FUTURE)
                        {
                            quote.YearLow = czPrice;
                        }
                        if (quote.Security.Type == SecurityType.OPTION
                            || quote.Security.Type == SecurityType.INDEX
                            || quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                        {
                            quote.ContractLow = czPrice;
                        }
                        break;
                    // The year high and low dates are stored as the raw field string with no date
                    // parsing, unlike BidTime or QuoteDate.
                    case 149:
                        quote.YearHighDate = GetActivFieldValue(field);
                        break;
                    case 151:
                        quote.YearLowDate = GetActivFieldValue(field);
                        break;
                    // Contract high and low dates are kept only for OPTION. ContractHigh and
                    // ContractLow themselves are also filled for INDEX and
                    // ContractTypeMiniSpinoff, so those types get a contract range without dates.
                    case 157:
                        if (quote.Security.Type == SecurityType.OPTION)
                        {
                            quote.ContractHighDate = GetActivFieldValue(field);
                        }
                        break;
                    case 159:
                        if (quote.Security.Type == SecurityType.OPTION)
                        {
                            quote.ContractLowDate = GetActivFieldValue(field);
                        }
                        break;
                    // The numeric code is turned into an option type by
                    // OptionContractHelper.GetOptionType. This case is not gated by security type.
                    case 258:
                        long optionTypeValue;
                        GetActivFieldValue(field, out optionTypeValue);
                        quote.OptionType = OptionContractHelper.GetOptionType(optionTypeValue);
                        break;
                    // Currency is set for every type. For INTERNATIONAL it is also the key into
                    // two lookup tables held by the outer adapter reached through _afAdapter. A
                    // code missing from either table leaves CurrencySymbol or CurrencyDivisor at
                    // its previous value rather than clearing it.
                    case 260:
                        quote.Currency = GetActivFieldValue(field);
                        if (quote.Security.Type == SecurityType.INTERNATIONAL)
                        {
                            string currencySymbol;
                            if (_afAdapter._currencyCodeToUnicodeMap.TryGetValue(quote.Currency, out currencySymbol))
                            {
                                quote.CurrencySymbol = currencySymbol;
                            }
                            CurrencyDetails currencyDetails;
                            if (_afAdapter._currencyDetailsMap.TryGetValue(quote.Currency, out currencyDetails))
                            {
                                quote.CurrencyDivisor = currencyDetails.Divisor;
                            }
                        }
                        break;
                    // Ex-dividend date has two sources split by type. Non-DEBT securities take
                    // 277, and only under RELATIONSHIP_ID_8000. DEBT takes
                    // FID_CASH_DIVIDEND_EX_DATE under any relationship. The same split applies to
                    // Dividend (269 versus FID_TOTAL_CASH_DIVIDEND_DISTRIBUTION) and DividendDate
                    // (333 versus FID_CASH_DIVIDEND_PAYMENT_DATE).
                    case 277:
                        if (quote.Security.Type != SecurityType.DEBT && relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.ExDividendDate = GetActivFieldValue(field);
                        }
                        break;
                    case FID_CASH_DIVIDEND_EX_DATE:
                        if (quote.Security.Type == SecurityType.DEBT)
                        {
                            quote.ExDividendDate = GetActivFieldValue(field);
                        }
                        break;
                    // Contract size for OPTION comes from 355, and for ContractTypeMiniSpinoff
                    // from 597. A zero value is replaced by 1: a field reading 0 gives
                    // ContractSize 1.0, while 100 stays 100.0. These cases therefore never store a
                    // zero ContractSize.
                    case 355:
                        if ((quote.Security.Type == SecurityType.OPTION))
                        {
                            double cUnit;
                            GetActivFieldValue(field, out cUnit);
                            if (cUnit == 0.00)
                            {
                                cUnit = 1.00;
                            }
                            quote.ContractSize = cUnit;
                        }
                        break;
                    case 597:
                        if ((quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff))
                        {
                            double cUnit;
                            GetActivFieldValue(field, out cUnit);
                            if (cUnit == 0.00)
                            {
                                cUnit = 1.00;
                            }
                            quote.ContractSize = cUnit;
                        }
                        break;
                    // Field 546 is the yield for every type except the mini merger type, which
                    // takes its yield from 1405, and DEBT, which takes its yield from 5362 only.
                    case 546:
                        if (quote.Security.Type != (SecurityType)ContractTypeMiniMerger
                            && quote.Security.Type != SecurityType.DEBT)
                        {
                            double yValue;
                            GetActivFieldValue(field, out yValue);
                            quote.Yield = yValue;
                        }
                        break;
                    // Yield keeps one source per type across this case, case 546 and
                    // FID_FPS_30_DAY_SEC_YIELD. Within a single security the three yield cases do
                    // not overwrite each other.
                    case FID_SUDSIDIZED_7_DAY_YIELD:
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniMerger)
                        {
                            double yValue;
                            GetActivFieldValue(field, out yValue);
                            quote.Yield = yValue;
                        }
                        break;
                    case FID_FPS_30_DAY_SEC_YIELD:
                        if (quote.Security.Type == SecurityType.DEBT)
                        {
                            double yValue;
                            GetActivFieldValue(field, out yValue);
                            quote.Yield = yValue;
                        }
                        break;
                    // TotalVolume is fed by FID_FPS_TRADE_VOL_TOTAL only for
                    // ContractTypeMiniAdjustment, and by FID_FPS_STATS_TOTAL_VOL only for MERGER.
                    // Other types never get TotalVolume here. It is a different property from
                    // Volume, which is set from field 52 in the non-snapshot switch.
                    case FID_FPS_TRADE_VOL_TOTAL:
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniAdjustment)
                        {
                            long totVol;
                            GetActivFieldValue(field, out totVol);
                            quote.TotalVolume = totVol;
                        }
                        break;
                    case FID_FPS_STATS_TOTAL_VOL:
                        if (quote.Security.Type == SecurityType.MERGER)
                        {
                            long totVol;
                            GetActivFieldValue(field, out totVol);
                            quote.TotalVolume = totVol;
                        }
                        break;
                    // The P/E ratio and the market statistics cases that follow have no
                    // security-type or relationship check. These cover advancing, declining and
                    // unchanged issues, total issues, new highs and lows, and the volume splits.
                    // Whatever the feed sends lands on the quote.
                    case FID_PE_RATIO_DILUTED:
                        double peValue;
                        GetActivFieldValue(field, out peValue);
                        quote.PERatio = peValue;
                        break;
                    case FID_FPS_STATS_ISSUES_ADVANCING:
                        long advValue;
                        GetActivFieldValue(field, out advValue);
                        quote.AdvancingIssues = advValue;
                        break;
                    case FID_FPS_STATS_ISSUES_DECLINING:
                        long decValue;
                        GetActivFieldValue(field, out decValue);
                        quote.DecliningIssues = decValue;
                        break;
                    case FID_FPS_STATS_ISSUES_UNCHANGED:
                        long uncValue;
                        GetActivFieldValue(field, out uncValue);
                        quote.UnchangedIssues = uncValue;
                        break;
                    case FID_FPS_STATS_TOTAL_ISSUES:
                        long ttlValue;
                        GetActivFieldValue(field, out ttlValue);
                        quote.TotalIssues = ttlValue;
                        break;
                    case FID_FPS_STATS_NEW_HIGHS:
                        long newHiValue;
                        GetActivFieldValue(field, out newHiValue);
                        quote.NewHighs = newHiValue;
                        break;
                    case FID_FPS_STATS_NEW_LOW:
                        long newLoValue;
                        GetActivFieldValue(field, out newLoValue);
                        quote.NewLows = newLoValue;
                        break;
                    case FID_FPS_STATS_VOL_ADVANCING:
                        long volAdv;
                        GetActivFieldValue(field, out volAdv);
                        quote.VolumeAdvancing = volAdv;
                        break;
                    case FID_FPS_STATS_VOLUME_DECLINING:
                        long volDec;
                        GetActivFieldValue(field, out volDec);
                        quote.VolumeDeclining = volDec;
                        break;
                    case FID_FPS_STATS_VOLUME_UNCHANGED:
                        long volUnc;
                        GetActivFieldValue(field, out volUnc);
                        quote.VolumeUnchanged = volUnc;
                        break;
                    // Average volumes and block trade figures are read as long integers. The
                    // 10-day and 90-day averages go to separate properties.
                    case 899:
                        long avg10Day;
                        GetActivFieldValue(field, out avg10Day);
                        quote.Average10DayVolume = avg10Day;
                        break;
                    case 903:
                        long avg90Day;
                        GetActivFieldValue(field, out avg90Day);
                        quote.Average90DayVolume = avg90Day;
                        break;
                    case 1150:
                        long blockTrades;
                        GetActivFieldValue(field, out blockTrades);
                        quote.BlockTrades = blockTrades;
                        break;
                    case 1149:
                        long blockTradeVolume;
                        GetActivFieldValue(field, out blockTradeVolume);
                        quote.BlockTradeVolume = blockTradeVolume;
                        break;
                    // FpsSymbol falls back to Security.Symbol when the field is null or empty. For
                    // non-options, UnderlyingSymbol receives the raw value even when it is empty.
                    // FID_UNDERLYING_SYMBOL also writes UnderlyingSymbol for every type, so for a
                    // non-option whichever of the two is handled last wins.
                    case FID_FPS_SYMBOL:
                        var fpsSumVal = GetActivFieldValue(field);
                        quote.FpsSymbol = !String.IsNullOrEmpty(fpsSumVal) ? fpsSumVal : quote.Security.Symbol;
                        if (quote.Security.Type != SecurityType.OPTION)
                        {
                            quote.UnderlyingSymbol = fpsSumVal;
                        }
                        break;
                    case FID_UNDERLYING_SYMBOL:
                        quote.UnderlyingSymbol = GetActivFieldValue(field);
                        break;
                    // TradingSymbol uses the same fallback. An empty or null field on a security
                    // whose Symbol is set leaves TradingSymbol equal to that Symbol.
                    case FID_FBSI_SYMBOL:
                        var tradingSymbol = GetActivFieldValue(field);
                        quote.Security.TradingSymbol = !String.IsNullOrEmpty(tradingSymbol) ? tradingSymbol : quote.Security.Symbol;
                        break;
                    // The split factor text is converted by GetSplitFactor before it is stored on
                    // the quote.
                    case 5396:
                        quote.SplitFactor = GetSplitFactor(GetActivFieldValue(field));
                        break;
                    // Greeks, implied volatilities, intrinsic value and time value are likewise
                    // copied ungated as doubles.
                    case FID_DELTA:
                        double delValue;
                        GetActivFieldValue(field, out delValue);
                        quote.Delta = delValue;
                        break;
                    case FID_GAMMA:
                        double gamValue;
                        GetActivFieldValue(field, out gamValue);
                        quote.Gamma = gamValue;
                        break;
                    case FID_VEGA:
                        double vegValue;
                        GetActivFieldValue(field, out vegValue);
                        quote.Vega = vegValue;
                        break;
                    case FID_THETA:
                        double theValue;
                        GetActivFieldValue(field, out theValue);
                        quote.Theta = theValue;
                        break;
                    case FID_RHO:
                        double rhoValue;
                        GetActivFieldValue(field, out rhoValue);
                        quote.Rho = rhoValue;
                        break;
                    case FID_IVBID:
                        double ivbValue;
                        GetActivFieldValue(field, out ivbValue);
                        quote.IVBid = ivbValue;
                        break;
                    case FID_IVASK:
                        double ivaValue;
                        GetActivFieldValue(field, out ivaValue);
                        quote.IVAsk = ivaValue;
                        break;
                    case FID_IVMID:
                        double ivmValue;
                        GetActivFieldValue(field, out ivmValue);
                        quote.IVMid = ivmValue;
                        break;
                    case FID_INTRINSIC_VALUE:
                        double intValue;
                        GetActivFieldValue(field, out intValue);
                        quote.IntrinsicValue = intValue;
                        break;
                    case FID_TIME_VALUE:
                        double tvValue;
                        GetActivFieldValue(field, out tvValue);
                        quote.TimeValue = tvValue;
                        break;
                    // UPC is derived only for COMMON securities whose FliNumber is the string "2".
                    // Any of the four listed values gives "Yes", any other non-empty value gives
                    // "No", and an empty string is stored unchanged. After this case UPC is
                    // therefore "Yes", "No" or empty.
                    case 361:
                        if (quote.Security.Type == SecurityType.COMMON
                            && quote.Security.FliNumber == "2")
                        {
                            var strValue = GetActivFieldValue(field);
                            if ("36864".Equals(strValue)
                                || "8192".Equals(strValue)
                                || "4096".Equals(strValue)
                                || strValue.Equals("40960"))
                            {
                                quote.UPC = "Yes";
                            }
                            else if (!String.IsNullOrEmpty(strValue))
                            {
                                quote.UPC = "No";
                            }
                            else
                            {
                                quote.UPC = strValue;
                            }
                        }
                        break;
                    case FID_DIVIDEND_NATIVE:
                        double divValueNative;
                        GetActivFieldValue(field, out divValueNative);
                        quote.DividendNative = divValueNative;
                        break;
                    case FID_DIVIDEND_CURRENCY_NATIVE:
                        quote.DividendCurrencyNative = GetActivFieldValue(field);
                        break;
                    // The option types text is parsed into a list by
                    // OptionTypesHelper.ParseOptionTypeList. The raw string is not kept on the
                    // quote.
                    case FID_FPS_OPTION_TYPES:
                        var exeTypes = GetActivFieldValue(field);
                        quote.OptionTypeList = OptionTypesHelper.ParseOptionTypeList(exeTypes);
                        break;
                    // Sector, industry group, industry and sub-industry are accepted only when
                    // relationshipId equals RELATIONSHIP_ID_8000. The same field under any other
                    // relationship, or with no relationship, is ignored.
                    case FID_FPS_SECTOR:
                        if (relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.Sector = GetActivFieldValue(field);
                        }
                        break;
                    case FID_FPS_INDUSTRY_GROUP:
                        if (relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.IndustryGroup = GetActivFieldValue(field);
                        }
                        break;
                    case FID_FPS_INDUSTRY:
                        if (relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.Industry = GetActivFieldValue(field);
                        }
                        break;
                    case FID_FPS_SUB_INDUSTRY:
                        if (relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.SubIndustry = GetActivFieldValue(field);
                        }
                        break;
                    // FuturesGroup needs both conditions: the ContractTypeMiniSpinoff type and
                    // relationship RELATIONSHIP_ID_8000.
                    case FID_FUTURE_GROUP:
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff
                            && relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.FuturesGroup = GetActivFieldValue(field);
                        }
                        break;
                    case 1347:
                        double epsValue;
                        GetActivFieldValue(field, out epsValue);
                        quote.EPS = epsValue;
                        break;
                    // Security.Description can be written by three cases: 267 for
                    // ContractTypeMiniSpinoff under RELATIONSHIP_ID_8000, FID_FPS_ISSUER_DESC for
                    // the four listed types, and 311 below. The first two overwrite without
                    // checking the current value, so the last of them handled sets the
                    // description.
                    case 267:
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff
                            && relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.Security.Description = GetActivFieldValue(field);
                        }
                        break;
                    case FID_FPS_ISSUER_DESC:
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniAdjustment
                            || quote.Security.Type == SecurityType.MERGER
                            || quote.Security.Type == SecurityType.ADJUSTMENT
                            || quote.Security.Type == (SecurityType)ContractTypeMini)
                        {
                            quote.Security.Description = GetActivFieldValue(field);
                        }
                        break;
                    // Field 311 fills Description only while it is still null or empty, so it does
                    // not replace one set earlier. For ContractTypeMiniMerger with relationshipId
                    // 0 it overwrites anyway. A null relationshipId does not count as 0 here.
                    case 311:
                        if (String.IsNullOrEmpty(quote.Security.Description))
                        {
                            quote.Security.Description = GetActivFieldValue(field);
                        }
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniMerger
                            && relationshipId == 0)
                        {
                            quote.Security.Description = GetActivFieldValue(field);
                        }
                        break;
                    // Option expiration date is parsed with the invariant culture. On failure the
                    // existing date is kept.
                    case 280:
                        DateTime exDate;
                        if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out exDate))
                        {
                            quote.Security.OptionExpirationDate = exDate;
                        }
                        break;
                    // The numeric code picks an expiration type. 0 gives Regular, 1 through 5 give
                    // Weekly (so 3 is Weekly), and 7 gives Quarterly. Any other value, such as 6
                    // or a negative number, matches no branch and leaves OptionExpirationType
                    // unchanged.
                    case 753:
                        long expirationValue;
                        GetActivFieldValue(field, out expirationValue);
                        if (expirationValue == 0)
                        {
                            quote.Security.OptionExpirationType = ExpirationType.Regular;
                        }
                        else if (expirationValue >= 1 && expirationValue <= 5)
                        {
                            quote.Security.OptionExpirationType = ExpirationType.Weekly;
                        }
                        else if (expirationValue == 7)
                        {
                            quote.Security.OptionExpirationType = ExpirationType.Quarterly;
                        }
                        break;
                    // CallPutIndicator is kept as the raw string, and only for OPTION.
                    case 329:
                        if (quote.Security.Type == SecurityType.OPTION)
                        {
                            quote.Security.CallPutIndicator = GetActivFieldValue(field);
                        }
                        break;
                    // The strike is written to both the quote and its Security, so both hold the
                    // same value after this case. It is not gated by type.
                    case 362:
                        double spStr;
                        GetActivFieldValue(field, out spStr);
                        quote.StrikePrice = spStr;
                        quote.Security.OptionStrikePrice = spStr;
                        break;
                    case 269:
                        if (quote.Security.Type != SecurityType.DEBT
                            && relationshipId == RELATIONSHIP_ID_8000)
                        {
                            double divValue;
                            GetActivFieldValue(field, out divValue);
                            quote.Dividend = divValue;
                        }
                        break;
                    case FID_TOTAL_CASH_DIVIDEND_DISTRIBUTION:
                        if (quote.Security.Type == SecurityType.DEBT)
                        {
                            double divValue;
                            GetActivFieldValue(field, out divValue);
                            quote.Dividend = divValue;
                        }
                        break;
                    case 333:
                        if (quote.Security.Type != SecurityType.DEBT
                            && relationshipId == RELATIONSHIP_ID_8000)
                        {
                            quote.DividendDate = GetActivFieldValue(field);
                        }
                        break;
                    case FID_CASH_DIVIDEND_PAYMENT_DATE:
                        if (quote.Security.Type == SecurityType.DEBT)
                        {
                            quote.DividendDate = GetActivFieldValue(field);
                        }
                        break;
                    // FinancialStat is kept only for COMMON securities.
                    case 688:
                        if (quote.Security.Type == SecurityType.COMMON)
                        {
                            quote.FinancialStat = GetActivFieldValue(field);
                        }
                        break;
                    case 956:
                        quote.Security.SEDOL = GetActivFieldValue(field);
                        break;
                    // ClosePrice has three type-split sources. Field 61 covers every type except
                    // MUTUAL_FUND, DEBT and ContractTypeMiniMerger; 113 covers MUTUAL_FUND; 1194
                    // covers DEBT and ContractTypeMiniMerger. CloseDate is split over 65, 1195 and
                    // 655, with mutual funds taking their date from 65.
                    case 61:
                        if (quote.Security.Type != SecurityType.MUTUAL_FUND
                            && quote.Security.Type != SecurityType.DEBT
                            && quote.Security.Type != (SecurityType)ContractTypeMiniMerger)
                        {
                            double closeValue;
                            GetActivFieldValue(field, out closeValue);
                            quote.ClosePrice = closeValue;
                            // Only on the 61 path does ContractTypeMiniSpinoff also get a
                            // fractional close string. The 113 and 1194 paths store just the
                            // double.
                            if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                            {
                                quote.ClosePriceStringValue = GetActivFieldFractionValue(field);
                            }
                        }
                        break;
                    case 113:
                        if (quote.Security.Type == SecurityType.MUTUAL_FUND)
                        {
                            double closeValue;
                            GetActivFieldValue(field, out closeValue);
                            quote.ClosePrice = closeValue;
                        }
                        break;
                    case 1194:
                        if (quote.Security.Type == SecurityType.DEBT
                            || quote.Security.Type == (SecurityType)ContractTypeMiniMerger)
                        {
                            double closeValue;
                            GetActivFieldValue(field, out closeValue);
                            quote.ClosePrice = closeValue;
                        }
                        break;
                    case 65:
                        if (quote.Security.Type != SecurityType.DEBT
                            && quote.Security.Type != (SecurityType)ContractTypeMiniMerger)
                        {
                            quote.CloseDate = GetActivFieldValue(field);
                        }
                        break;
                    case 1195:
                        if (quote.Security.Type == SecurityType.DEBT)
                        {
                            quote.CloseDate = GetActivFieldValue(field);
                        }
                        break;
                    case 655:
                        if (quote.Security.Type == (SecurityType)ContractTypeMiniMerger)
                        {
                            quote.CloseDate = GetActivFieldValue(field);
                        }
                        break;
                    default:
                        break;
                }

                // The cases below cover exchanges, day high and low, volume, change, open, open
                // interest, condition and last activity. They are applied only when isSnapshot is
                // false, so a snapshot leaves these properties untouched even if the field is
                // present.
                if (!isSnapshot)
                {
                    switch (field.FieldId)
                    {
                        // Bid, ask and last exchange codes are translated through GetExchangeName.
                        // The primary exchange below uses GetFPSExchangeName instead.
                        case 4:
                            quote.BidExchange = GetExchangeName(GetActivFieldValue(field));
                            break;
                        case 9:
                            quote.AskExchange = GetExchangeName(GetActivFieldValue(field));
                            break;
                        case 17:
                            quote.LastExchange = GetExchangeName(GetActivFieldValue(field));
                            break;
                        // Day high and low follow the bid and ask pattern: the double always, plus
                        // a fractional string for ContractTypeMiniSpinoff.
                        case 18:
                            double hipValue;
                            GetActivFieldValue(field, out hipValue);
                            quote.DayHigh = hipValue;
                            if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                            {
                                quote.DayHighStringValue = GetActivFieldFractionValue(field);
                            }
                            break;
                        case 22:
                            double lopValue;
                            GetActivFieldValue(field, out lopValue);
                            quote.DayLow = lopValue;
                            if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                            {
                                quote.DayLowStringValue = GetActivFieldFractionValue(field);
                            }

                            break;
                        case 52:
                            long volValue;
                            GetActivFieldValue(field, out volValue);
                            quote.Volume = volValue;
                            break;
                        // Change keeps a fractional string for ContractTypeMiniSpinoff.
                        // ChangePercent is stored as a double only.
                        case 54:
                            double changeValue;
                            GetActivFieldValue(field, out changeValue);
                            quote.Change = changeValue;
                            if (quote.Security.Type == (SecurityType)ContractTypeMiniSpinoff)
                            {
                                quote.ChangeStringValue = GetActivFieldFractionValue(field);
                            }
                            break;
                        case 55:
                            double pctValue;
                            GetActivFieldValue(field, out pctValue);
                            quote.ChangePercent = pctValue;
                            break;
                        case 35:
                            double opValue;
                            GetActivFieldValue(field, out opValue);
                            quote.OpenPrice = opValue;
                            break;
                        // Open interest is read as a double, not as a long like the volume fields.
                        case 134:
                            double interest;
                            GetActivFieldValue(field, out interest);
                            quote.OpenInterest = interest;
                            break;
                        case 1134:
                            quote.Condition = GetActivFieldValue(field);
                            break;
                        // The last activity time is parsed with the current culture, and the last
                        // activity date with the invariant culture, the same split as bid time
                        // versus quote date. A failed parse keeps the old value.
                        case FID_FPS_ACTIVITY_TIME_LAST:
                            DateTime pitTimeValue;
                            if (DateTime.TryParse(GetActivFieldValue(field), out pitTimeValue))
                            {
                                quote.ActivityTimeLast = pitTimeValue;
                            }
                            break;
                        case FID_FPS_ACTIVITY_DATE_LAST:
                            DateTime pitDateValue;
                            if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out pitDateValue))
                            {
                                quote.ActivityDateLast = pitDateValue;
                            }
                            break;
                        case FID_FPS_PRIMARY_EXCHANGE:
                            quote.PrimaryExchange = GetFPSExchangeName(GetActivFieldValue(field));
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
