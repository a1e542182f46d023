/*
 * Fills one Quote from the snapshot field list held in _fieldListValidator, choosing which source
 * field supplies each quote property. For most properties it tries candidate fields in a fixed
 * order. A candidate is used only when it is present, non-null and has FieldStatus 0, and many
 * candidates are also limited to certain values of quote.Security.Type. Values go through the
 * GetActivFieldValue, GetActivTickValue, GetActivFieldFractionValue, GetLatestDate and
 * exchange-name helpers before they are stored. The regions must run in this order: Volume before
 * VWAP, PrimaryExchange before the bid/ask fallback, and LastExchange before the halt Condition,
 * which also reads the halt maps on _afAdapter.
 */
using System;
using System.Globalization;
using System.Linq;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {        
        public partial class RealTimeResponsesCallback : RealtimeResponsesCallbackAdapter
        {
            /// <summary>
            /// Some fields may have various fields that need to be checked in some order for their values
            /// </summary>
            /// <param name="quote"></param>
            private void PreProcessSnapFields(Quote quote)
            {
                // These out targets are reused by every region, and each region overwrites them
                // before it reads them. So no value passes from one region to the next except
                // through the quote itself.
                double doubleValue;
                long longValue;
                DateTime dateValue;
                FieldListValidator.Field field;                
                int fieldId, alternateFieldId1, alternateFieldId2;
                // foundValue is reset at the start of each region and turns its candidate fields
                // into a priority chain. The first candidate that passes its checks sets it, and
                // every later candidate tests !foundValue and is skipped.
                bool foundValue = false;
                // These two locals outlive their regions. fpsPrimaryExchange feeds the futures
                // bid/ask fallback and fpsTradeExchange feeds the halt Condition. If their fields
                // are absent they keep these initial values, and the halt step is then skipped by
                // its IsNullOrEmpty test.
                string fpsTradeExchange = string.Empty;
                string fpsPrimaryExchange = string.Empty;

                #region LastPrice, LastPriceStringValue

                // LastPrice candidates are tried in this order: fieldId, then alternateFieldId1,
                // then alternateFieldId2. A later block for option-style types may still overwrite
                // the result.
                fieldId = ContractTypeMiniSpinoff;
                alternateFieldId1 = FID_FPS_PREVIOUS_TRADE;
                alternateFieldId2 = 61;

                // Each candidate follows the same guard pattern: IsFieldPresent, then GetField,
                // then a null check and FieldStatus == 0. A field that is listed but has a
                // non-zero status counts the same as an absent one.
                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    if (quote.Security.Type != SecurityType.Option || quote.Security.Type != SecurityType.MiniMerger)
                    {
                        field = _fieldListValidator.GetField(fieldId);

                        if (null != field && field.FieldStatus == 0)
                        {
                            // The return value of GetActivFieldValue is not checked. Whatever the
                            // overload writes to doubleValue is stored as the price.
                            GetActivFieldValue(field, out doubleValue);
                            quote.LastPrice = doubleValue;

                            // The fraction-style text is stored next to the numeric price, so both
                            // come from the same field on this path.
                            quote.LastPriceStringValue = GetActivFieldFractionValue(field);
                            foundValue = true;
                        }
                    }
                }

                // This fallback applies only to Future, CurrencyFuture and Equity. It sets
                // LastPrice but not LastPriceStringValue, so the string keeps whatever value the
                // quote already held.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Future || quote.Security.Type == SecurityType.CurrencyFuture || quote.Security.Type == SecurityType.Equity)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.LastPrice = doubleValue;
                            foundValue = true;
                        }
                    }
                }
                // This is the last candidate in the chain, so it does not set foundValue. Unlike
                // the second candidate, it also refreshes LastPriceStringValue.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId2))
                {
                    if (quote.Security.Type == SecurityType.MiniSpinoff || quote.Security.Type == SecurityType.Equity)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId2);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.LastPrice = doubleValue;

                            quote.LastPriceStringValue = GetActivFieldFractionValue(field);
                        }
                    }
                }

                // This block does not test foundValue. For Option and MiniMerger it overwrites any
                // LastPrice set above, but it leaves LastPriceStringValue as it was.
                fieldId = RELATIONSHIP_ID_JUMBO_OPTION;
                if  (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    if (quote.Security.Type == SecurityType.Option || quote.Security.Type == SecurityType.MiniMerger)
                    {
                        field = _fieldListValidator.GetField(fieldId);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.LastPrice = doubleValue;
                        }
                    }
                }
                #endregion

                #region Tick

                // Tick uses the same first two field ids as LastPrice. The first candidate has no
                // security-type filter, so any type that carries it gets its tick from it.
                fieldId = ContractTypeMiniSpinoff;
                alternateFieldId1 = FID_FPS_PREVIOUS_TRADE;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        // The quote gets whatever GetActivTickValue derives from the whole field
                        // object.
                        quote.Tick = GetActivTickValue(field);
                        foundValue = true;
                    }
                }

                // This fallback runs only when the first candidate was unusable, and only for
                // Future, CurrencyFuture, StructuredProducts and Equity. All other types then keep
                // their previous Tick.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Future || quote.Security.Type == SecurityType.CurrencyFuture || quote.Security.Type == SecurityType.StructuredProducts ||
                        quote.Security.Type == SecurityType.Equity)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            quote.Tick = GetActivTickValue(field);
                        }
                    }
                }

                #endregion

                #region Change, ChangeStringValue

                // Change reads the primary field for every security type. The fallback applies
                // only to options.
                fieldId = 54;
                alternateFieldId1 = 119;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out doubleValue);
                        quote.Change = doubleValue;

                        // The string form is set only on the primary path. The option fallback
                        // below leaves ChangeStringValue unchanged.
                        quote.ChangeStringValue = GetActivFieldFractionValue(field);
                        foundValue = true;
                    }
                }
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Option)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.Change = doubleValue;
                        }
                    }
                }
                #endregion

                #region PctChange

                // ChangePercent stores the field value as-is, with no scaling. A field value of
                // 1.5 is stored as 1.5, not 0.015.
                fieldId = 55;
                alternateFieldId1 = 120;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out doubleValue);
                        quote.ChangePercent = doubleValue;
                        foundValue = true;
                    }
                }
                // As with Change, the fallback is limited to Option securities.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Option)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.ChangePercent = doubleValue;
                        }
                    }    
                }
                #endregion
                                
                #region Volume, VWAP

                // Volume is read as a long. The fallback below uses alternateFieldId2;
                // alternateFieldId1 is assigned here but is not read in this region.
                fieldId = 52;
                alternateFieldId1 = 658;
                alternateFieldId2 = FID_FPS_TRADE_VOL_TOTAL;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out longValue);
                        quote.Volume = longValue;

                        foundValue = true;
                    }
                }

                // This fallback applies only to MutualFund, MiniAdjustment, JumboAdjustment and
                // Mini. For other types, quote.Volume keeps its earlier value when the primary
                // field is unusable.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId2))
                {
                    if (quote.Security.Type == SecurityType.MutualFund || 
                        quote.Security.Type == SecurityType.MiniAdjustment ||
                        quote.Security.Type == SecurityType.JumboAdjustment || 
                        quote.Security.Type == SecurityType.Mini)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId2);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out longValue);
                            quote.Volume = longValue;
                        }
                    }
                }

                // The VWAP numerator is collected into a local first, because VWAP is derived here
                // rather than read directly from a field.
                fieldId = 51;
                alternateFieldId1 = 657;
                foundValue = false;
                long vwapNumerator = 0;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out longValue);
                        
                        vwapNumerator = longValue;

                        foundValue = true;
                    }
                }
                // Unlike most fallbacks, this one has no security-type filter.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    field = _fieldListValidator.GetField(alternateFieldId1);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out longValue);

                        vwapNumerator = longValue;

                        foundValue = true;
                    }
                }
                // VWAP is computed only when a numerator field was found and both the numerator
                // and quote.Volume are positive. Volume may have been set by the Volume block
                // above or left over from an earlier update, so that block must run first. A zero
                // or negative operand leaves VWAP untouched.
                if (foundValue && vwapNumerator > 0 && quote.Volume > 0)
                {
                    // The cast makes this a floating-point division. A numerator of 1,000,000 and
                    // a volume of 20,000 give 50.0, and 101 over 2 gives 50.5 rather than the
                    // integer 50.
                    quote.VWAP = (double)vwapNumerator / quote.Volume;
                }

                #endregion

                #region DayHigh, DayHighStringValue

                // DayHigh comes from the primary field together with its string form. The fallback
                // fills only the numeric value.
                fieldId = ContractTypeJumboMerger;
                alternateFieldId1 = 115;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out doubleValue);
                        quote.DayHigh = doubleValue;

                        quote.DayHighStringValue = GetActivFieldFractionValue(field);
                        foundValue = true;
                    }
                }
                // This fallback applies only to Future and Equity and sets DayHigh without
                // DayHighStringValue.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Future || quote.Security.Type == SecurityType.Equity)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.DayHigh = doubleValue;
                        }
                    }
                }
                #endregion

                #region DayLow, DayLowStringValue

                // DayLow mirrors the DayHigh region: numeric and string from the primary field,
                // numeric only from the fallback.
                fieldId = 22;
                alternateFieldId1 = 116;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out doubleValue);
                        quote.DayLow = doubleValue;

                        quote.DayLowStringValue = GetActivFieldFractionValue(field);
                        foundValue = true;
                    }
                }

                // This fallback is limited to Future and Equity, the same as for DayHigh.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Future || quote.Security.Type == SecurityType.Equity)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.DayLow = doubleValue;
                        }
                    }
                }
                #endregion

                #region OpenPrice

                // OpenPrice has no string form. The fallback below also accepts MiniSpinoff,
                // unlike the DayHigh and DayLow fallbacks.
                fieldId = MAX_FIELDNAME_LENGTH;
                alternateFieldId1 = 114;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out doubleValue);
                        quote.OpenPrice = doubleValue;

                        foundValue = true;
                    }
                }

                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Future ||
                        quote.Security.Type == SecurityType.Equity ||
                        quote.Security.Type == SecurityType.MiniSpinoff
                        )
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.OpenPrice = doubleValue;
                        }
                    }    
                }
                #endregion

                #region OpenInterest

                // OpenInterest is read as a double, not a long.
                fieldId = 134;
                alternateFieldId1 = 121;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out doubleValue);
                        quote.OpenInterest = doubleValue;

                        foundValue = true;
                    }
                }
                // This fallback applies only to MiniSpinoff.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.MiniSpinoff)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.OpenInterest = doubleValue;
                        }
                    }
                }
                #endregion

                #region LastTickDate

                // LastTickDate is tried from three fields in order. A later block for option-style
                // types may override the result.
                fieldId = ContractTypeJumboAdjustment;
                alternateFieldId1 = 112;
                alternateFieldId2 = 655;

                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    if (quote.Security.Type != SecurityType.Option || quote.Security.Type != SecurityType.MiniMerger)
                    {
                        field = _fieldListValidator.GetField(fieldId);

                        if (null != field && field.FieldStatus == 0)
                        {
                            // A value that cannot be parsed leaves foundValue false, so an
                            // unparsable date falls through to the next candidate field.
                            // The date text (MM/dd/yyyy) is parsed with the invariant culture, so
                            // "01/09/2015" is 9 January whatever the machine's settings are.
                            if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                            {
                                quote.LastTickDate = dateValue;
                                foundValue = true;
                            }
                        }
                    }
                }

                // The second and third candidates share the same type filter: CurrencyFuture,
                // Equity, Purchasable and Future.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.CurrencyFuture || quote.Security.Type == SecurityType.Equity ||
                        quote.Security.Type == SecurityType.Purchasable || quote.Security.Type == SecurityType.Future)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            // A failed parse leaves foundValue false here too, so the third
                            // candidate still gets a chance.
                            if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                            {
                                quote.LastTickDate = dateValue;
                                foundValue = true;
                            }
                        }
                    }
                }

                // This is the last candidate in the chain, so foundValue is not set when it
                // parses.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId2))
                {
                    if (quote.Security.Type == SecurityType.CurrencyFuture || quote.Security.Type == SecurityType.Equity ||
                        quote.Security.Type == SecurityType.Purchasable || quote.Security.Type == SecurityType.Future)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId2);

                        if (null != field && field.FieldStatus == 0)
                        {
                            if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                            {
                                quote.LastTickDate = dateValue;
                            }
                        }
                    }
                }

                // This block ignores foundValue. For Option and MiniMerger a parsable date here
                // replaces any LastTickDate set above.
                fieldId = 144;
                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    if (quote.Security.Type == SecurityType.Option || quote.Security.Type == SecurityType.MiniMerger)
                    {
                        field = _fieldListValidator.GetField(fieldId);

                        if (null != field && field.FieldStatus == 0)
                        {
                            if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                            {
                                quote.LastTickDate = dateValue;
                            }
                        }
                    }
                }
                #endregion

                #region LastTickTime

                // LastTickTime uses the DateTime.TryParse overload without a culture argument, so
                // the text is read with the current thread culture, unlike the invariant-culture
                // date parses. A time-only string gets the current date as its date part.
                fieldId = ContractTypeJumbo;
                alternateFieldId1 = FID_PREVIOUS_TRADE_TIME;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        if (DateTime.TryParse(GetActivFieldValue(field), out dateValue))
                        {
                            quote.LastTickTime = dateValue;
                            foundValue = true;
                        }
                    }
                }

                // The fallback is limited to CurrencyFuture, Equity, Purchasable and Future, and
                // it runs only if the primary value was missing, had a bad status, or did not
                // parse.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.CurrencyFuture || quote.Security.Type == SecurityType.Equity ||
                        quote.Security.Type == SecurityType.Purchasable || quote.Security.Type == SecurityType.Future)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            if (DateTime.TryParse(GetActivFieldValue(field), out dateValue))
                            {
                                quote.LastTickTime = dateValue;
                            }
                        }
                    }
                }
                #endregion

                #region ActivityDateLast, ActivityTimeLast

                // The ActivityDateLast branches below test disjoint sets of security types, so at
                // most one branch can apply to a quote. A type matched by none of them, such as
                // CurrencyFuture, keeps its previous ActivityDateLast.
                fieldId = FID_FPS_ACTIVITY_DATE_LAST;
                foundValue = false;

                // The first branch serves MutualFund, MiniAdjustment, JumboAdjustment and Mini
                // from a single field parsed with the invariant culture.
                if (quote.Security.Type == SecurityType.MutualFund || quote.Security.Type == SecurityType.MiniAdjustment ||
                    quote.Security.Type == SecurityType.JumboAdjustment || quote.Security.Type == SecurityType.Mini)
                {
                    if (_fieldListValidator.IsFieldPresent(fieldId))
                    {
                        field = _fieldListValidator.GetField(fieldId);

                        if (null != field && field.FieldStatus == 0)
                        {
                            if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                            {
                                quote.ActivityDateLast = dateValue;
                                foundValue = true;
                            }
                        }
                    }
                }

                // Futures combine four date fields. All four must be present, non-null and status
                // 0; if any one fails, the future gets no new value, because later branches test
                // other types.
                if (!foundValue)
                {
                    if (quote.Security.Type == SecurityType.Future)
                    {
                        if (_fieldListValidator.IsFieldPresent(ContractTypeMiniAdjustment) &&
                            _fieldListValidator.IsFieldPresent(ContractTypeJumboAdjustment) &&
                            _fieldListValidator.IsFieldPresent(112) &&
                            _fieldListValidator.IsFieldPresent(655))
                        {
                            FieldListValidator.Field fieldMiniCloseDate = _fieldListValidator.GetField(ContractTypeMiniAdjustment);
                            FieldListValidator.Field fieldJumboCloseDate = _fieldListValidator.GetField(ContractTypeJumboAdjustment);
                            FieldListValidator.Field fieldMiniDeliveryDate = _fieldListValidator.GetField(112);
                            FieldListValidator.Field fieldJumboDeliveryDate = _fieldListValidator.GetField(655);

                            if (null != fieldMiniCloseDate && null != fieldJumboCloseDate && null != fieldMiniDeliveryDate && null != fieldJumboDeliveryDate)
                            {
                                if (fieldMiniCloseDate.FieldStatus == 0 && fieldJumboCloseDate.FieldStatus == 0 &&
                                    fieldMiniDeliveryDate.FieldStatus == 0 && fieldJumboDeliveryDate.FieldStatus == 0)
                                {
                                    // The four raw strings go straight to GetLatestDate with no
                                    // TryParse here. Whatever it returns is stored, and the branch
                                    // counts as found.
                                    quote.ActivityDateLast = GetLatestDate(
                                        GetActivFieldValue(fieldMiniCloseDate),
                                        GetActivFieldValue(fieldJumboCloseDate),
                                        GetActivFieldValue(fieldMiniDeliveryDate),
                                        GetActivFieldValue(fieldJumboDeliveryDate));

                                    foundValue = true; 
                                }
                            }
                        }
                        
                    }     
                }

                if (!foundValue)
                {
                    // Equity, MiniSpinoff and Purchasable combine only the two close-date fields,
                    // under the same all-or-nothing rule.
                    if (quote.Security.Type == SecurityType.Equity || quote.Security.Type == SecurityType.MiniSpinoff || quote.Security.Type == SecurityType.Purchasable)
                    {
                        if (_fieldListValidator.IsFieldPresent(ContractTypeMiniAdjustment) &&
                            _fieldListValidator.IsFieldPresent(ContractTypeJumboAdjustment))
                        {
                            FieldListValidator.Field fieldMiniCloseDate = _fieldListValidator.GetField(ContractTypeMiniAdjustment);
                            FieldListValidator.Field fieldJumboCloseDate = _fieldListValidator.GetField(ContractTypeJumboAdjustment);

                            if (null != fieldMiniCloseDate && null != fieldJumboCloseDate)
                            {
                                if (fieldMiniCloseDate.FieldStatus == 0 && 
                                    fieldJumboCloseDate.FieldStatus == 0)
                                {
                                    quote.ActivityDateLast = GetLatestDate(
                                        GetActivFieldValue(fieldMiniCloseDate),
                                        GetActivFieldValue(fieldJumboCloseDate));

                                    foundValue = true;
                                }
                            }
                        }
                    }
                }

                if (!foundValue)
                {
                    // Option and MiniPercentage combine field 144 with the NBBO mini option field.
                    // Field 144 is the same field that overrides LastTickDate for options above.
                    if (quote.Security.Type == SecurityType.Option || quote.Security.Type == SecurityType.MiniPercentage)
                    {
                        if (_fieldListValidator.IsFieldPresent(144) &&
                            _fieldListValidator.IsFieldPresent(RELATIONSHIP_ID_NBBO_MINI_OPTION))
                        {
                            FieldListValidator.Field fieldQuoteDate = _fieldListValidator.GetField(144);
                            FieldListValidator.Field fieldMiniNbboDate = _fieldListValidator.GetField(RELATIONSHIP_ID_NBBO_MINI_OPTION);

                            if (null != fieldQuoteDate && null != fieldMiniNbboDate)
                            {
                                if (fieldQuoteDate.FieldStatus == 0 &&
                                    fieldMiniNbboDate.FieldStatus == 0)
                                {
                                    quote.ActivityDateLast = GetLatestDate(
                                        GetActivFieldValue(fieldQuoteDate),
                                        GetActivFieldValue(fieldMiniNbboDate));

                                    foundValue = true;
                                }
                            }
                        }
                    }
                }

                // MiniMerger uses a single field and must pass the invariant-culture parse before
                // it counts.
                if (!foundValue && quote.Security.Type == SecurityType.MiniMerger)
                {
                    if (_fieldListValidator.IsFieldPresent(FID_SUDSIDIZED_7_DAY_YIELD_DATE))
                    {
                        field = _fieldListValidator.GetField(FID_SUDSIDIZED_7_DAY_YIELD_DATE);

                        if (null != field && field.FieldStatus == 0 &&
                            DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                        {
                            quote.ActivityDateLast = dateValue;
                            foundValue = true;
                        }
                    }
                }

                // StructuredProducts reuses the first LastTickDate field,
                // ContractTypeJumboAdjustment, as its activity date.
                if (!foundValue && quote.Security.Type == SecurityType.StructuredProducts && _fieldListValidator.IsFieldPresent(ContractTypeJumboAdjustment))
                {
                    field = _fieldListValidator.GetField(ContractTypeJumboAdjustment);

                    if (null != field && field.FieldStatus == 0)
                    {
                        if (DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                        {
                            quote.ActivityDateLast = dateValue;
                            foundValue = true;
                        }
                    }
                }

                // ActivityTimeLast follows the same disjoint type branches as ActivityDateLast.
                // Structured products fall back to the first LastTickTime field.
                fieldId = FID_FPS_ACTIVITY_TIME_LAST;
                foundValue = false;

                if (quote.Security.Type == SecurityType.MutualFund || quote.Security.Type == SecurityType.MiniAdjustment ||
                    quote.Security.Type == SecurityType.JumboAdjustment || quote.Security.Type == SecurityType.Mini)
                {
                    if (_fieldListValidator.IsFieldPresent(fieldId))
                    {
                        field = _fieldListValidator.GetField(fieldId);

                        if (null != field && field.FieldStatus == 0)
                        {
                            // This parse uses the current culture, consistent with the other time
                            // fields parsed directly.
                            if (DateTime.TryParse(GetActivFieldValue(field), out dateValue))
                            {
                                quote.ActivityTimeLast = dateValue;
                                foundValue = true;
                            }
                        }
                    }
                }

                if (!foundValue)
                {
                    if (quote.Security.Type == SecurityType.Future || quote.Security.Type == SecurityType.CurrencyFuture ||
                        quote.Security.Type == SecurityType.Equity || quote.Security.Type == SecurityType.Purchasable ||
                        quote.Security.Type == SecurityType.MiniSpinoff)
                    {
                        // The three time fields must all be usable before GetLatestDate is called.
                        // One unusable field leaves ActivityTimeLast unchanged for these types.
                        if (_fieldListValidator.IsFieldPresent(8) &&
                            _fieldListValidator.IsFieldPresent(3) &&
                            _fieldListValidator.IsFieldPresent(ContractTypeJumbo))
                        {
                            FieldListValidator.Field fieldMiniCloseTime = _fieldListValidator.GetField(8);
                            FieldListValidator.Field fieldMMFCloseTime = _fieldListValidator.GetField(3);
                            FieldListValidator.Field fieldJumboCloseTime = _fieldListValidator.GetField(ContractTypeJumbo);

                            if (null != fieldMiniCloseTime && null != fieldMMFCloseTime && null != fieldJumboCloseTime)
                            {
                                if (fieldMiniCloseTime.FieldStatus == 0 && fieldMMFCloseTime.FieldStatus == 0 &&
                                    fieldJumboCloseTime.FieldStatus == 0)
                                {
                                    quote.ActivityTimeLast = GetLatestDate(
                                        GetActivFieldValue(fieldMiniCloseTime),
                                        GetActivFieldValue(fieldMMFCloseTime),
                                        GetActivFieldValue(fieldJumboCloseTime));

                                    foundValue = true;
                                }
                            }
                        }
                    }
                }

                if (!foundValue)
                {
                    if (quote.Security.Type == SecurityType.Option || quote.Security.Type == SecurityType.MiniPercentage)
                    {
                        // Option and MiniPercentage combine two time fields. The local names here
                        // are reused from the branch above and do not describe these fields.
                        if (_fieldListValidator.IsFieldPresent(RELATIONSHIP_ID_NBBO_JUMBO_OPTION) &&
                            _fieldListValidator.IsFieldPresent(141))
                        {
                            FieldListValidator.Field fieldJumboCloseTime = _fieldListValidator.GetField(RELATIONSHIP_ID_NBBO_JUMBO_OPTION);
                            FieldListValidator.Field fieldMMFCloseTime = _fieldListValidator.GetField(141);
                            
                            if (null != fieldJumboCloseTime && null != fieldMMFCloseTime)
                            {
                                if (fieldJumboCloseTime.FieldStatus == 0 && fieldMMFCloseTime.FieldStatus == 0)
                                {
                                    quote.ActivityTimeLast = GetLatestDate(
                                        GetActivFieldValue(fieldJumboCloseTime),
                                        GetActivFieldValue(fieldMMFCloseTime));

                                    foundValue = true;
                                }
                            }
                        }
                    }
                }

                // StructuredProducts reads the same field as the primary LastTickTime candidate.
                // Because this is the last branch, foundValue is not set.
                if (!foundValue && quote.Security.Type == SecurityType.StructuredProducts && _fieldListValidator.IsFieldPresent(ContractTypeJumbo))
                {
                    field = _fieldListValidator.GetField(ContractTypeJumbo);

                    if (null != field && field.FieldStatus == 0)
                    {
                        if (DateTime.TryParse(GetActivFieldValue(field), out dateValue))
                        {
                            quote.ActivityTimeLast = dateValue;
                        }
                    }
                }

                #endregion

                #region LoadPercent

                // LoadPercent is read directly for Option and MiniMerger. Options without that
                // field derive it from two other fields.
                fieldId = FID_FPS_LOAD_PERCENT;
                alternateFieldId1 = RELATIONSHIP_ID_NBBO_STANDARD_OPTION;
                alternateFieldId2 = 61;
                foundValue = false;

                // The direct read is gated by security type first, so no other type ever gets
                // LoadPercent from this field.
                if (quote.Security.Type == SecurityType.Option || quote.Security.Type == SecurityType.MiniMerger)
                {
                    if (_fieldListValidator.IsFieldPresent(fieldId))
                    {
                        field = _fieldListValidator.GetField(fieldId);

                        if (null != field && field.FieldStatus == 0)
                        {
                            GetActivFieldValue(field, out doubleValue);
                            quote.LoadPercent = doubleValue;

                            foundValue = true;
                        }
                    }
                }

                // The derived value needs both fields present and status 0. It applies only to
                // Option, not MiniMerger.
                if (!foundValue && quote.Security.Type == SecurityType.Option &&
                    _fieldListValidator.IsFieldPresent(alternateFieldId1) && _fieldListValidator.IsFieldPresent(alternateFieldId2))
                {
                    FieldListValidator.Field ask = _fieldListValidator.GetField(alternateFieldId1);
                    FieldListValidator.Field bid = _fieldListValidator.GetField(alternateFieldId2);

                    if (null != ask && ask.FieldStatus == 0 &&
                        null != bid && bid.FieldStatus == 0)
                    {
                        GetActivFieldValue(ask, out doubleValue);
                        double doubleBid;
                        GetActivFieldValue(bid, out doubleBid);

                        // The zero check avoids dividing by a zero first value, which for doubles
                        // would store Infinity or NaN. With values 2.00 and 1.90 the result is
                        // (2.00 - 1.90) * 100 / 2.00 = 5.0.
                        if (doubleValue != 0d)
                            quote.LoadPercent = ((doubleValue - doubleBid)) * 100d / doubleValue;
                    }
                }
                #endregion

                #region PrimaryExchangeName
                // The raw primary-exchange code is kept in fpsPrimaryExchange as well as being
                // mapped onto the quote. The futures bid/ask fallback below needs the raw code
                // again.
                fieldId = FID_FPS_PRIMARY_EXCHANGE;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        fpsPrimaryExchange = GetActivFieldValue(field);
                        // The primary exchange is mapped with GetFPSExchangeName, while trade, bid
                        // and ask codes go through GetExchangeName.
                        quote.PrimaryExchange = GetFPSExchangeName(fpsPrimaryExchange);
                    }
                }
                #endregion

                #region Volatility, Average5DayVolume
                // Average5DayVolume and Volatility5Day are filled only for MiniSpinoff securities
                // and have no fallback fields.
                fieldId = 918;
                if (quote.Security.Type == SecurityType.MiniSpinoff && _fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out longValue);
                        quote.Average5DayVolume = longValue;
                    }
                }

                fieldId = 924;
                if (quote.Security.Type == SecurityType.MiniSpinoff && _fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out doubleValue);
                        quote.Volatility5Day = doubleValue;
                    }
                }
                #endregion

                #region LastExchange, BidExchange, AskExchange
                // LastExchange also records the raw trade-exchange code in fpsTradeExchange, and
                // the halt Condition region depends on that code.
                fieldId = ContractTypeJumboSpinoff;
                alternateFieldId1 = 66;
                foundValue = false;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        fpsTradeExchange = GetActivFieldValue(field);
                        quote.LastExchange = GetExchangeName(fpsTradeExchange);
                        foundValue = true;
                    }
                }

                // This fallback applies only to Future and CurrencyFuture. It also refreshes
                // fpsTradeExchange, so the halt step can run from either source.
                if (!foundValue && _fieldListValidator.IsFieldPresent(alternateFieldId1))
                {
                    if (quote.Security.Type == SecurityType.Future || quote.Security.Type == SecurityType.CurrencyFuture)
                    {
                        field = _fieldListValidator.GetField(alternateFieldId1);

                        if (null != field && field.FieldStatus == 0)
                        {
                            fpsTradeExchange = GetActivFieldValue(field);
                            quote.LastExchange = GetExchangeName(fpsTradeExchange);
                        }
                    }
                }

                // BidExchange has no fallback field. Its value is handled differently for futures
                // than for every other type.
                fieldId = 4;
                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        string fpsBidExchange = GetActivFieldValue(field);

                        if (quote.Security.Type == SecurityType.Future)
                        {
                            // For a future, an empty bid code is not passed to GetExchangeName.
                            // The quote falls back to the primary exchange only when FliNumber is
                            // "2"; any other future keeps its previous BidExchange.
                            if (!string.IsNullOrEmpty(fpsBidExchange))
                            {
                                quote.BidExchange = GetExchangeName(fpsBidExchange);
                            }
                            else
                            {
                                if (quote.Security.FliNumber.Equals("2"))
                                {
                                    // This reads fpsPrimaryExchange from the PrimaryExchangeName
                                    // region. If that field was unusable, the initial empty string
                                    // is passed instead.
                                    quote.BidExchange = GetFPSExchangeName(fpsPrimaryExchange);
                                }
                            }
                        }
                        else
                        {
                            // Non-futures always pass the code through GetExchangeName, even when
                            // it is empty.
                            quote.BidExchange = GetExchangeName(fpsBidExchange);
                        }
                    }
                }

                // AskExchange mirrors the BidExchange logic, including the FliNumber "2" fallback
                // for futures.
                fieldId = 9;
                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        string fpsAskExchange = GetActivFieldValue(field);

                        if (quote.Security.Type == SecurityType.Future)
                        {
                            if (!string.IsNullOrEmpty(fpsAskExchange))
                            {
                                quote.AskExchange = GetExchangeName(fpsAskExchange);
                            }
                            else
                            {
                                if (quote.Security.FliNumber.Equals("2"))
                                {
                                    quote.AskExchange = GetFPSExchangeName(fpsPrimaryExchange);
                                }
                            }
                        }
                        else
                        {
                            quote.AskExchange = GetExchangeName(fpsAskExchange);
                        }
                    }
                }

                //BID Ask exchange for underlier will be fixed
                if (quote.Security.FliNumber == "4" && string.IsNullOrEmpty(quote.BidExchange) && string.IsNullOrEmpty(quote.AskExchange))
                {
                    // This runs only after both bid and ask handling leave the two properties
                    // empty, and only for FliNumber "4".
                    string underLierExchange = string.Empty;

                    // Suffixes are tested in order, EXCHANGE_TO before EXCHANGE_V. Substring(1)
                    // drops the first character of the matched suffix constant before the lookup.
                    if (quote.Security.Symbol.EndsWith(EXCHANGE_TO))
                    {
                        underLierExchange = GetExchangeName(EXCHANGE_TO.Substring(1));
                    }
                    else if (quote.Security.Symbol.EndsWith(EXCHANGE_V))
                    {
                        underLierExchange = GetExchangeName(EXCHANGE_V.Substring(1));
                    }
                    // Both properties are assigned even if no suffix matched, in which case they
                    // stay empty strings.
                    quote.BidExchange = underLierExchange;
                    quote.AskExchange = underLierExchange;
                }
                #endregion

                #region Condition
                // A halt condition is looked up only when a trade-exchange code was captured above
                // and both halt fields are present.
                if (!string.IsNullOrEmpty(fpsTradeExchange) &&
                    _fieldListValidator.IsFieldPresent(1133) && _fieldListValidator.IsFieldPresent(1134))
                {
                    FieldListValidator.Field haltCodeField = _fieldListValidator.GetField(1133);
                    FieldListValidator.Field haltReasonField = _fieldListValidator.GetField(1134);

                    if (null != haltCodeField && haltCodeField.FieldStatus == 0 &&
                        null != haltReasonField && haltReasonField.FieldStatus == 0)
                    {
                        // Both halt values are converted with ConvertHexToAscii before they form
                        // the key.
                        string halt_code = ConvertHexToAscii(GetActivFieldValue(haltCodeField));
                        string halt_reason = ConvertHexToAscii(GetActivFieldValue(haltReasonField));
                        // The key joins the two converted values with a tilde, so code "A" and
                        // reason "B" give the key "A~B".
                        string halt_key = string.Format("{0}{1}{2}", halt_code, "~", halt_reason);
                        string condition = string.Empty;

                        //Applying Halt message mapping
                        if (_afAdapter._tradingExchagesCTA.Contains(fpsTradeExchange) && _afAdapter._tradingHaltCodeMapCTA.TryGetValue(halt_key, out condition))
                        {
                            quote.Condition = condition;
                        }
                        else if (fpsTradeExchange == "Q" && _afAdapter._tradingHaltCodeMapNasdaq.TryGetValue(halt_key, out condition))
                        {
                            quote.Condition = condition;
                        }
                    }
                }
                #endregion


                #region LastSize

                // LastSize has a single source field and no security-type filter. If that field is
                // unusable, the quote keeps its previous LastSize.
                fieldId = ContractTypeMiniMerger;

                if (_fieldListValidator.IsFieldPresent(fieldId))
                {
                    field = _fieldListValidator.GetField(fieldId);

                    if (null != field && field.FieldStatus == 0)
                    {
                        GetActivFieldValue(field, out longValue);
                        quote.LastSize = longValue;
                    }
                }
                #endregion
            }
        }
    }
}
