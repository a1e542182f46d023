/*
 * Applies streaming field updates from the quote feed to Quote objects, fills option root terms
 * from snapshot fields, and logs conflation interval changes reported by the gateway client.
 * ProcessFieldData drives the streaming path: it loads the update into the shared
 * _fieldListValidator, classifies it with IsNonRegularTick and IsExtendedHoursTick, lets
 * PreProcessStreamingFields derive time, price, size and VWAP from fields that need combining or
 * tick-type rules, applies the remaining fields through UpdateSecurityData, and ends with
 * ConvertTimeStamp. The LastTickTimeReset flag set during preprocessing is what lets
 * ConvertTimeStamp shift a freshly built trade time once. UpdateOptionRootAndDeliverables reuses
 * the same validator instance, so it replaces whatever data ProcessFieldData had loaded.
 * ConflationInfoCallback keeps the last step and ideal state it logged so that an info line is
 * written only when they change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using ActivFinancial.ContentPlatform.ContentGatewayApi;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using ActivFinancial.Middleware.FieldTypes;
using System.Globalization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// A class that wraps the activ client API as well as consisting of all the API callbacks for the application
    /// </summary>
    public partial class ActivFinancialAdapter
    {
        /// <summary>
        /// Provide real time responses via  delegates for all subscriptions
        /// </summary>
        public partial class RealTimeResponsesCallback : RealtimeResponsesCallbackAdapter
        {
            #region Internal Methods

            /// <summary>
            /// Process FieldData objects sent to Quotes subscribers in response to subscriptions
            /// </summary> 
            /// <param name="fieldData">Field data to process</param>
            private void ProcessFieldData(FieldData fieldData, string responseKey, Quote quote, bool isOptionQuote = false)
            {
                // Stays false unless the tick is first classified as non-regular, because
                // IsExtendedHoursTick is consulted only for non-regular ticks.
                bool isExtendedTick = false;
                if (quote == null)
                {
                    // A null quote returns before Initialize is called, so the shared validator
                    // keeps whatever data it held from the previous call.
                    return;
                }

                // Initialize loads this update into the shared validator, and every later step in
                // this call (tick classification, preprocessing, both field loops and the VWAP
                // calculation) reads from that loaded state, so it must run first.
                _fieldListValidator.Initialize(fieldData);
                // For option quotes every field with FIELDING_OK status is applied here whatever
                // the tick type; the filtered loop below then applies the fields that pass its
                // test a second time.
                if (isOptionQuote)
                {
                    foreach (FieldListValidator.Field field in _fieldListValidator)
                    {
                        if (FieldingStatus.FIELDING_OK == field.FieldStatus)
                        {
                            UpdateSecurityData(quote, field);
                        }
                        else
                        {
                            if (_afAdapter._isDetailLog)
                            {
                                AppendToLog(field.FieldId, "Undefined field");
                            }
                        }
                    }
                }

                // Classification happens before any field is applied because both
                // PreProcessStreamingFields and the filter in the loop below depend on it.
                bool isNonRegularTick = IsNonRegularTick(_fieldListValidator);
                if (isNonRegularTick)
                {
                    isExtendedTick = IsExtendedHoursTick(_fieldListValidator);
                }

                // handle fields with multiple source fields
                PreProcessStreamingFields(isNonRegularTick, isExtendedTick, quote);

                foreach (var field in _fieldListValidator)
                {
                    // A field is applied on every regular tick; on a non-regular tick only when
                    // its id is in _fieldsThatAlwaysUpdate or, for an extended-hours tick, in
                    // _extendedHoursFieldsThatUpdate. Example: a non-regular tick that is not
                    // extended hours applies only the fields listed in _fieldsThatAlwaysUpdate.
                    bool process = (!isNonRegularTick || _afAdapter._fieldsThatAlwaysUpdate.Contains(field.FieldId) ||
                            (isExtendedTick && _afAdapter._extendedHoursFieldsThatUpdate.Contains(field.FieldId)));

                    if (process)
                    { 
                        // Fields whose status is not FIELDING_OK are never applied; at most they
                        // are noted in the detail log.
                        if (FieldingStatus.FIELDING_OK == field.FieldStatus)
                        { 
                            UpdateSecurityData(quote, field);
                        }
                        else
                        {
                            if (_afAdapter._isDetailLog)
                            {
                                AppendToLog(field.FieldId, "Undefined field");
                            }
                        }
                    }
                }
                // Runs last so it sees the LastDateTime and LastTickTimeReset values that
                // PreProcessStreamingFields may have just set on this quote.
                ConvertTimeStamp(quote, responseKey);
            }
            /// <summary>
            /// Method to extract VWAP data from Fieldlist validator if requested field ids has Total Volume & Turnover.
            /// </summary>
            /// <param name="_fieldListValidator">Fieldlidator</param>
            /// <returns>Nullable VWAP value</returns>
            private double? ExtractVWAP(FieldListValidator _fieldListValidator)
            {
                // Field 52 is the divisor; if it is absent, not FIELDING_OK or zero, the method
                // returns null and PreProcessStreamingFields leaves quote.VWAP at its previous
                // value.
                FieldListValidator.Field volumeField = _fieldListValidator.GetField(52);
                if (volumeField == null || volumeField.FieldStatus != FieldingStatus.FIELDING_OK)
                    return null;
                long totalVolume;
                GetActivFieldValue(volumeField, out totalVolume);

                // Stops before dividing by zero, which with doubles would yield infinity or NaN
                // rather than an error.
                if (totalVolume == 0)
                    return null;

                // Field 51 is read only after the divisor has passed its checks; a missing or
                // non-OK field 51 also gives null.
                FieldListValidator.Field turnoverField = _fieldListValidator.GetField(51);
                if (turnoverField == null || turnoverField.FieldStatus != FieldingStatus.FIELDING_OK)
                    return null;
                long totalTurnover;
                GetActivFieldValue(turnoverField, out totalTurnover);
                // Both longs are converted to double before dividing so the fraction is kept:
                // 1,500,000 / 10,000 gives 150.0, and 10 / 4 gives 2.5 rather than the integer
                // result 2.
                return (double)totalTurnover / (double)totalVolume;
            }
            /// <summary>
            /// Processes fields that are populated from multiple activ fields
            /// </summary> 
            /// <param name="isNonRegularTick">Specifies if tick is non regular</param> 
            /// <param name="isExtendedHoursTick">Specifies if tick is extended hours</param> 
            /// <param name="quote">The quote representing the process data</param>
            private void PreProcessStreamingFields(bool isNonRegularTick, bool isExtendedHoursTick, Quote quote)
            {
                // Writes the quote values that come from combined fields or depend on tick type,
                // before ProcessFieldData's general loop; field is reused for each group and reset
                // to null between them.
                FieldListValidator.Field field = null;

                // When the field whose id is ContractTypeJumboAdjustment is present, its Date
                // value drives the trade timestamp; otherwise the else branch falls back to the
                // ContractTypeJumbo time field alone.
                int repField = ActivFinancialAdapter.ContractTypeJumboAdjustment;
                if (_fieldListValidator.IsFieldPresent(repField))
                {
                    field = _fieldListValidator.GetField(repField);

                    // Only regular ticks with an OK date update the regular trade time;
                    // non-regular ticks are handled by the extended-hours block below or ignored.
                    if (!isNonRegularTick && field.FieldStatus == FieldingStatus.FIELDING_OK)
                    {
                        // The field's value is expected to be a Date; the cast relies on that.
                        Date date = (Date)field.FieldType;

                        FieldListValidator.Field jumboField = null;
                        if (_fieldListValidator.IsFieldPresent(ActivFinancialAdapter.ContractTypeJumbo))
                        {
                            jumboField = _fieldListValidator.GetField(ActivFinancialAdapter.ContractTypeJumbo);

                            if (jumboField.FieldStatus == FieldingStatus.FIELDING_OK)
                            {
                                Time time = (Time)jumboField.FieldType;

                                // The calendar day comes from the date field and the time of day,
                                // down to milliseconds, from the ContractTypeJumbo field; on a
                                // regular tick LastDateTime and ExtendedLastDateTime receive the
                                // same value.
                                quote.ExtendedLastDateTime = quote.LastDateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, time.Millisecond);

                                // Asks ConvertTimeStamp, which runs at the end of
                                // ProcessFieldData, to shift this freshly built time once.
                                quote.LastTickTimeReset = true;
                            }
                        }
                        else
                        {
                            // With a date but no time field only LastTickDate is set; LastDateTime
                            // keeps its earlier value. A time field present with a non-OK status
                            // sets neither.
                            quote.LastTickDate = new DateTime(date.Year, date.Month, date.Day);
                        }
                    }
                    // Extended-hours ticks are non-regular, so the block above skipped them; here
                    // only ExtendedLastDateTime is set and LastTickTimeReset is not, so no zone
                    // shift follows.
                    if (isExtendedHoursTick && field.FieldStatus == FieldingStatus.FIELDING_OK)
                    {
                        Date date = (Date)field.FieldType;

                        FieldListValidator.Field jumboField = null;
                        if (_fieldListValidator.IsFieldPresent(ActivFinancialAdapter.ContractTypeJumbo))
                        {
                            jumboField = _fieldListValidator.GetField(ActivFinancialAdapter.ContractTypeJumbo);

                            if (jumboField.FieldStatus == FieldingStatus.FIELDING_OK)
                            {
                                Time time = (Time)jumboField.FieldType;
                                quote.ExtendedLastDateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
                            }
                        }
                    }
                }
                else
                {
                    field = null;

                    // Fallback when no date field arrived: only the time field is used.
                    repField = ActivFinancialAdapter.ContractTypeJumbo;

                    if (_fieldListValidator.IsFieldPresent(repField))
                    {
                        field = _fieldListValidator.GetField(repField);
                        if (!isNonRegularTick && field.FieldStatus == FieldingStatus.FIELDING_OK)
                        {

                            Time time = (Time)field.FieldType;
                            // Year, month and day come from the local clock at processing time,
                            // not from the feed; the feed supplies only the time of day. Only
                            // regular ticks with an OK time field reach this.
                            quote.LastTickTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
                        }
                    }
                }

                // Get Field Data from Last Changed Type
                field = null;
                // The ContractTypeMiniSpinoff field takes priority; field 776 is read only when it
                // is absent.
                repField = ActivFinancialAdapter.ContractTypeMiniSpinoff;
                if (_fieldListValidator.IsFieldPresent(repField))
                {
                    field = _fieldListValidator.GetField(repField);
                    if (field.FieldStatus == FieldingStatus.FIELDING_OK)
                    {
                        double lastPrice;
                        // Tick is set from this field for regular and non-regular ticks alike,
                        // before the price itself is filtered by tick type.
                        quote.Tick = GetActivTickValue(field);
                        GetActivFieldValue(field, out lastPrice);
                        // A regular tick sets both LastPrice and ExtendedLastPrice; a non-regular
                        // extended-hours tick sets only ExtendedLastPrice; any other non-regular
                        // tick leaves both prices unchanged.
                        if (!isNonRegularTick)
                        {
                            quote.ExtendedLastPrice = quote.LastPrice = lastPrice;
                            // The fraction-formatted price string is filled only when the security
                            // type's integer value equals the ContractTypeMiniSpinoff constant.
                            if ((int)quote.Security.Type == (int)ActivFinancialAdapter.ContractTypeMiniSpinoff)
                                quote.LastPriceStringValue = GetActivFieldFractionValue(field);
                        }
                        else
                        {
                            if (isExtendedHoursTick)
                            {
                                //extended hours time is sent like a non regular tick
                                quote.ExtendedLastPrice = lastPrice;
                            }
                        }
                    }
                }
                else if (_fieldListValidator.IsFieldPresent(776))
                {
                    field = _fieldListValidator.GetField(776);
                    // Unlike the branch above, field 776 is used only on regular ticks, and Tick
                    // is updated only then too.
                    if (!isNonRegularTick && field.FieldStatus == FieldingStatus.FIELDING_OK)
                    {
                        double lastPrice;
                        quote.Tick = GetActivTickValue(field);
                        GetActivFieldValue(field, out lastPrice);
                        quote.ExtendedLastPrice = quote.LastPrice = lastPrice;
                        if ((int)quote.Security.Type == (int)ActivFinancialAdapter.ContractTypeMiniSpinoff)
                            quote.LastPriceStringValue = GetActivFieldFractionValue(field);
                    }
                }

                // Get Field Data from Last Size Type
                field = null;
                // Size follows the same rule as price: regular ticks set LastSize and
                // ExtendedLastSize, extended-hours ticks set only ExtendedLastSize, other
                // non-regular ticks set neither.
                repField = ActivFinancialAdapter.ContractTypeMiniMerger;
                if (_fieldListValidator.IsFieldPresent(repField))
                {
                    field = _fieldListValidator.GetField(repField);
                    if (field.FieldStatus == FieldingStatus.FIELDING_OK)
                    {
                        long lastSize;
                        GetActivFieldValue(field, out lastSize);
                        // LastSize is assigned only for regular trades, like LastPrice.
                        if (!isNonRegularTick)
                        {
                            quote.ExtendedLastSize = quote.LastSize = lastSize;
                        }
                        else
                        {
                            if (isExtendedHoursTick)
                            {
                                //extended hours time is sent like a non regular tick
                                quote.ExtendedLastSize = lastSize;
                            }
                        }
                    }
                }
                // VWAP is recalculated on every update regardless of tick type; a null result
                // leaves the previous value in place.
                double? vwap = ExtractVWAP(_fieldListValidator);
                if (vwap.HasValue)
                    quote.VWAP = vwap.Value;
            }

            /// <summary>
            /// Determines if the latest update is a non-regular trade
            /// Indication of a non-regular trade:
            /// Previous trade field = 776
            ///         - arrives separately - contains price of non-regular tick
            ///         - if field present and rule flag not set - do not update
            /// 
            /// Conditions Rules field is set for non-regular trades
            /// </summary>
            /// <param name="fieldListValidator">FieldListValidator instance</param>
            /// <returns>Returns whether trade is non regular (true/false)</returns>
            private bool IsNonRegularTick(FieldListValidator fieldListValidator)
            {
                // An update with no fields counts as regular, because the check below is skipped
                // and false is returned.
                bool isNonRegularTick = false;
                if (fieldListValidator.GetNumberOfFields() > 0)
                {
                    FieldListValidator.Field field = null;

                    // Only the first field present in this order is examined:
                    // ContractTypeMiniSpinoff, 776, ContractTypeJumbo, 779; later ones are ignored
                    // even if they carry the flag.
                    if (fieldListValidator.IsFieldPresent(ActivFinancialAdapter.ContractTypeMiniSpinoff))
                    {
                        field = fieldListValidator.GetField(ActivFinancialAdapter.ContractTypeMiniSpinoff);
                    }
                    else if (fieldListValidator.IsFieldPresent(776))
                    {
                        field = fieldListValidator.GetField(776);
                    }
                    else if (fieldListValidator.IsFieldPresent(ActivFinancialAdapter.ContractTypeJumbo))
                    {
                        field = fieldListValidator.GetField(ActivFinancialAdapter.ContractTypeJumbo);
                    }
                    else if (fieldListValidator.IsFieldPresent(779))
                    {
                        field = fieldListValidator.GetField(779);
                    }

                    // A chosen field whose status is not FIELDING_OK makes the tick count as
                    // regular.
                    if (field != null && field.FieldStatus == FieldingStatus.FIELDING_OK)
                    {
                        // Only bit 0 of Rules matters: Rules 5 (binary 101) marks the tick
                        // non-regular, while Rules 4 (binary 100) does not.
                        if ((field.Rules & 1) != 0)
                            isNonRegularTick = true;
                    }
                }
                return isNonRegularTick;
            }

            /// <summary>
            /// The GMT offset and the exchange TimeZone can be used to calculate the timestamp from
            /// web services with respect to the exchange time. 
            /// (timestamp sent from the Activ feed uses GMT time that is why this conversion is very much necessary)
            /// </summary>
            /// <param name="quote">Quote obect given from the GUI</param>
            /// <param name="responseKey">contains the exchange code to retrieve the offset list</param>
            private void ConvertTimeStamp(Quote quote, string responseKey)
            {
                // Quotes with no trade time yet are left untouched and keep LastTickTimeReset as
                // it is.
                if (quote != null && (quote.LastDateTime != null))
                {
                    // All four conditions must hold: the reset flag set by
                    // PreProcessStreamingFields, a stock security, and a response key containing a
                    // '.' from which the exchange code is taken.
                    if (quote.LastTickTimeReset.GetValueOrDefault(false) && (quote.Security.Type == SecurityType.Stock)
                        && !string.IsNullOrWhiteSpace(responseKey) && responseKey.Contains('.'))
                    {
                        // Example: a response key "ABC.X" splits into "ABC" and "X", and "X" is
                        // the exchange code looked up; any parts after the second are ignored.
                        var parts = responseKey.Split('.');
                        string exchangeCode = parts[1];
                        var exchangeTimeZone = _afAdapter._activData.TimeZoneList.Where(timeZone => timeZone.Exchange.Equals(exchangeCode)).FirstOrDefault();
                        // Exchanges with no time zone entry, or whose TZ_Win is "Eastern Standard
                        // Time", keep the time unshifted, but the flag below is still cleared.
                        if (exchangeTimeZone != null && !"Eastern Standard Time".Equals(exchangeTimeZone.TZ_Win))
                        {
                            List<OffSetMap> offsetLst = exchangeTimeZone.OffsetList;
                            // The offset comes from the entry whose OffsetDate falls on the
                            // trade's calendar day; with no matching entry FirstOrDefault yields a
                            // zero TimeSpan and the time is unchanged. Example: an offset of minus
                            // five hours turns 14:30 into 09:30.
                            var gmtOffset = offsetLst.Where(item => item.OffsetDate.Date.Equals(quote.LastDateTime.Value.Date)).Select(item => item.Offset).FirstOrDefault();
                            quote.LastDateTime = quote.LastDateTime.Value.Add(gmtOffset);
                        }

                        // Clearing the flag means a later update that does not rebuild the trade
                        // time cannot shift the same value a second time.
                        quote.LastTickTimeReset = false;
                    }
                }
            }

            /// <summary>
            /// Update the RelatedRics from a OptionRoot object and a FieldData object in the snap step                           
            /// </summary>
            /// <param name="root">OptionRoot object</param>
            /// <param name="fieldData">FieldData object</param>
            /// <param name="relationshipId">A relationship id that is used to determine if the deliverables related to option root or underlying </param>
            private void UpdateOptionRootAndDeliverables(FieldData fieldData, OptionRoot root, int relationshipId, string responseKey = null)
            {
                // A null root does nothing, and the shared validator is not reinitialized in that
                // case.
                if (root != null)
                {
                    // Replaces whatever update ProcessFieldData last loaded into the shared
                    // validator.
                    _fieldListValidator.Initialize(fieldData);
                    double cashPerContract;
                    long sharesPerContract, contractType;
                    bool bOptionRootHasDeliverables = false;
                    foreach (FieldListValidator.Field field in _fieldListValidator)
                    {
                        // Field ids not listed in this switch are ignored; each listed id
                        // overwrites its root property.
                        switch (field.FieldId)
                        {
                            case 355:
                                GetActivFieldValue(field, out sharesPerContract);
                                // A relationship id of 107 routes the shares value to
                                // DeliverableSharesPerContract and field 481 to DeliverableSymbol;
                                // any other id fills SharesPerContract and UnderlyingSymbol
                                // instead.
                                if (107 == relationshipId)
                                    root.DeliverableSharesPerContract = sharesPerContract;
                                else
                                    root.SharesPerContract = sharesPerContract;
                                break;
                            case 258:
                                GetActivFieldValue(field, out contractType);
                                root.ContractType = contractType;
                                break;
                            case 257:
                                GetActivFieldValue(field, out cashPerContract);
                                root.ContractMultiplier = cashPerContract;
                                break;
                            case 250:
                                GetActivFieldValue(field, out cashPerContract);
                                root.CashPerContract = cashPerContract;
                                break;
                            case 279:
                                root.ExerciseStyle = GetActivFieldValue(field);
                                break;
                            case 248:
                                root.CashInLieuOf = GetActivFieldValue(field);
                                break;
                            case 613:
                                // Only the exact string "Y" counts; "y", "N" or an empty value set
                                // HasDeliverables to false.
                                bOptionRootHasDeliverables = "Y".Equals(GetActivFieldValue(field));
                                root.HasDeliverables = bOptionRootHasDeliverables;
                                // The follow-up deliverables request is made only when a response
                                // key was passed, so callers that omit it get HasDeliverables set
                                // without that request.
                                if(bOptionRootHasDeliverables && !string.IsNullOrWhiteSpace(responseKey))
                                {
                                    // issue OPTION CONTRACT snap for option deliverables to get deliverable symbol
                                    _afAdapter.GetOptionDeliverables(responseKey);
                                }
                                break;
                            case 481:
                                // For the deliverable case the text from the first '.' on is
                                // dropped, so "ABC.X" becomes "ABC" and a value with no '.' is
                                // kept whole; the underlying symbol keeps the full value.
                                string fpsSymbol = GetActivFieldValue(field);
                                //assuming value exists otherwise underlying symbol cannot be determined
                                if (107 == relationshipId)
                                    root.DeliverableSymbol = fpsSymbol.IndexOf('.') >= 0 ? fpsSymbol.Substring(0, fpsSymbol.IndexOf('.')) : fpsSymbol;
                                else
                                    root.UnderlyingSymbol = fpsSymbol;
                                break;
                        }
                    }
                }
            }
            /// <summary>
            /// Determines whether a tick is extended hours tick
            /// </summary>
            /// <param name="fieldListValidator">FieldListValidator instance</param>
            private bool IsExtendedHoursTick(FieldListValidator fieldListValidator)
            {
                // Returns false when the ContractTypeMiniPercentage field is absent from the
                // update.
                bool retVal = false;

                if (fieldListValidator.IsFieldPresent(ActivFinancialAdapter.ContractTypeMiniPercentage))
                {
                    FieldListValidator.Field field = fieldListValidator.GetField(ActivFinancialAdapter.ContractTypeMiniPercentage);
                    // The field's value is expected to be a BinaryString; its status is not
                    // checked before the cast.
                    BinaryString conditionCode = (BinaryString)field.FieldType;
                    char code = GetCodeFromActivString(conditionCode);
                    // Only 'P' and 'T' from GetCodeFromActivString count as extended hours; every
                    // other code, including ' ' for unrecognised input, does not.
                    if (code == 'P' || code == 'T')
                    {
                        //P = premarket, T = after market, could use a switch stmt w/ many more types
                        retVal = true;
                    }
                }
                return retVal;
            }
            /// <summary>
            /// This method finds the simple letter code within the ASCII representation of a time and sales
            /// condition field
            /// </summary>
            /// <param name="conditionCode"></param>
            /// <returns></returns>
            private char GetCodeFromActivString(BinaryString conditionCode)
            {
                // Every position defaults to a space, so bytes beyond the data's length compare as
                // spaces.
                char first = ' ';
                char second = ' ';
                char third = ' ';
                char fourth = ' ';
                char letterCode = ' ';
                // A null condition code returns ' '. Empty data leaves first as a space, which
                // enters the ' ' case where every length test fails, so ' ' is returned as well.
                if (conditionCode != null)
                {
                    int arrayLen = conditionCode.Data.Length;
                    if (conditionCode.Data.Length > 0)
                    {
                        // Each byte is cast directly to a char, one byte per character.
                        first = (char)conditionCode.Data[0];
                    }
                    if (conditionCode.Data.Length > 1)
                    {
                        second = (char)conditionCode.Data[1];
                    }
                    if (conditionCode.Data.Length > 2)
                    {
                        third = (char)conditionCode.Data[2];
                    }
                    if (conditionCode.Data.Length > 3)
                    {
                        fourth = (char)conditionCode.Data[3];
                    }
                    // The first character decides the branch; most letters map to themselves,
                    // while 'C' and 'D' give 'C', 'F', 'J', 'L' and 'O' give 'O', and 'B' gives
                    // 'W'.
                    switch (first)
                    {
                        case 'C':
                        case 'D':
                            letterCode = 'C';
                            break;
                        case 'R':
                            letterCode = 'R';
                            break;
                        case 'Z':
                            letterCode = 'Z';
                            break;
                        case 'N':
                            letterCode = 'N';
                            break;
                        case 'F':
                        case 'J':
                        case 'L':
                        case 'O':
                            letterCode = 'O';
                            break;
                        case 'I':
                            letterCode = 'I';
                            break;
                        case 'P':
                            letterCode = 'P';
                            break;
                        case 'T':
                            letterCode = 'T';
                            break;
                        case 'W':
                            letterCode = 'W';
                            break;
                        case 'G':
                            letterCode = 'G';
                            break;
                        case 'B':
                            letterCode = 'W';
                            break;
                        case 'H':
                            letterCode = 'H';
                            break;
                        // Rules are tried in order and the first match wins. Example: "@4T"
                        // matches the third rule and gives 'T'; "@5TW" fails the fourth rule
                        // because its fourth character is 'W', then matches the later second '5',
                        // third 'T', fourth 'W' rule and gives 'W'.
                        case '@':
                            // TCLN translation
                            if (arrayLen > 1 && second == 'O') letterCode = 'O'; //opening trade
                            else if (arrayLen > 2 && third == 'Z') letterCode = 'Z'; // out of sequence
                            else if (arrayLen > 2 && (second == '4' || second == '6' || second == 'F') && third == 'T')
                                letterCode = 'T'; // extended hours
                            else if (arrayLen > 3 && second == '5' && third == 'T' && fourth != 'W')
                                letterCode = 'T'; // extended hours
                            else if (arrayLen > 3 && third != 'T' && fourth == 'H')
                                letterCode = 'H'; // halted
                            else if (arrayLen > 3 && third != 'T' && fourth == 'P')
                                letterCode = 'P'; // premarket
                            else if (arrayLen > 3 && third != 'T' && fourth == 'G')
                                letterCode = 'G'; // duplicate
                            else if (arrayLen > 3 && third != 'T' && fourth == 'W')
                                letterCode = 'W'; // average price
                            else if (arrayLen > 3 && third == 'T' && second == '5' && fourth == 'W')
                                letterCode = 'W'; // average price
                            else if (arrayLen > 2 && third == 'T')
                                letterCode = 'T'; // extended hours
                            else letterCode = ' ';
                            break;
                        // Same shape as the '@' case, but a fourth 'B' takes the part of 'W' and a
                        // fourth 'I' is added. Example: " 2XB" gives 'W', while " 5TB" fails both
                        // 'B' rules and falls to the final third-is-'T' rule, giving 'T'.
                        case ' ':
                            // Not TCLN translation
                            if (arrayLen > 1 && second == 'O') letterCode = 'O'; //opening trade
                            else if (arrayLen > 2 && third == 'Z') letterCode = 'Z'; // out of sequence
                            else if (arrayLen > 2 && (second == '4' || second == '6' || second == 'F') && third == 'T')
                                letterCode = 'T'; // extended hours
                            else if (arrayLen > 3 && second == '5' && third == 'T' && fourth != 'B')
                                letterCode = 'T'; // extended hours
                            else if (arrayLen > 3 && third != 'T' && fourth == 'H')
                                letterCode = 'H'; // halted
                            else if (arrayLen > 3 && third != 'T' && fourth == 'P')
                                letterCode = 'P'; // premarket
                            else if (arrayLen > 3 && third != 'T' && fourth == 'B')
                                letterCode = 'W'; // average price
                            else if (arrayLen > 3 && third != 'T' && fourth == 'I')
                                letterCode = 'I'; // Odd Lot
                            else if (arrayLen > 2 && third == 'T')
                                letterCode = 'T'; // extended hours
                            else letterCode = ' ';
                            break;
                        // Any other first character yields ' ', which IsExtendedHoursTick treats
                        // as not extended.
                        default:
                            // nothing to do
                            letterCode = ' ';
                            break;
                    }
                }
                return letterCode;
            }
            /// <summary>
            /// Maps the fps equity exchange to activ exchange codes
            /// </summary>
            /// <param name="exchangeCode">silo,exchange combination from fps</param>
            /// <returns>valid activ exchange code</returns>
            private string MapFPSExchangeCodeToActivExchangeCode(string exchangeCode)
            {
                // Null or empty input returns string.Empty without a lookup.
                string retCode = string.Empty;
                if (!string.IsNullOrEmpty(exchangeCode))
                {
                    ActivFinancialAdapter._fpsToActivExchangeCodeMap.TryGetValue(exchangeCode, out retCode); 
                }
                return retCode;
            }
        

            /// <summary>
            /// Append a name and value of a field to trace log
            /// </summary>
            /// <param name="fieldId">Field Id</param>
            /// <param name="fieldValue">Field Value</param>
            private void AppendToLog(int fieldId, string fieldValue)
            {
                // Writes only when detail logging is on and the id has a name in
                // _fieldIdToNameMap; unnamed ids are skipped without a line.
                if (_afAdapter._isDetailLog && _afAdapter._fieldIdToNameMap.Keys.Contains(fieldId))
                {
                // The name is padded to MAX_FIELDNAME_LENGTH so values line up in columns;
                // PadRight does not truncate longer names. Lines accumulate in logBuilder.
                logBuilder.AppendLine(string.Format("{0}: {1}", 
                    _afAdapter._fieldIdToNameMap[fieldId].PadRight(MAX_FIELDNAME_LENGTH, ' '), fieldValue));
                }
            }

            /// <summary>
            /// Turns each pair of hex digits into one character: "4142" gives "AB". Null or
            /// whitespace input returns an empty string.
            /// </summary>
            private static string ConvertHexToAscii(string hexString)
            {
                if (string.IsNullOrWhiteSpace(hexString))
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();

                int idx = 0;
                // When the text contains "0x" or "0X", parsing starts at index 2, so "0x41" gives
                // "A".
                if (hexString.Contains("0x") || hexString.Contains("0X"))
                {
                    idx = 2;
                }

                // Each step consumes two characters, so Substring needs the remaining length to be
                // even.
                for (; idx < hexString.Length; idx += 2)
                {
                    String hs = hexString.Substring(idx, 2);
                    sb.Append(Convert.ToChar(int.Parse(hs, NumberStyles.HexNumber)));
                }

                return sb.ToString();
            }

            /// <summary>
            /// Returns true for contract types 1 through 9, 11 through 14 and 16 through 19; 0, 10,
            /// 15 and any value not listed, such as 20 or -1, return false.
            /// </summary>
            private bool CheckIsAdjustedOption(long contractType)
            {
                bool bRetVal = false;

                switch (contractType)
                {
                    case 0: // CALL
                    case 10: //CALLBASEADJUSTED
                    case 15: // PUT
                        break;
                    case 1: //AMERICANCALLADJUSTED
                    case 2: //EUROPEANCALLADJUSTED
                    case 3: // AMERICANPUTADJUSTED
                    case 4: //EUROPEANPUTADJUSTED
                    case 5: //LOCAL CALL ADJUSTED
                    case 6: //LOCAL PUT ADJUSTED
                    case 7: //LOCAL50 CALL ADJUSTED
                    case 8: //LOCAL50 PUT ADJUSTED
                    case 9: // CALLBASE
                    case 11: // AMERICANCALLBASEADJUSTED
                    case 12: // AMERICANPUTBASEADUSTED
                    case 13: // EUROPEANCALLBASEADJUSTED
                    case 14: // EUROPEANPUTBASEADJUSTED
                    case 16: //LOCALCALLADJUSTED2
                    case 17: // LOCALPUTADJUSTED2
                    case 18: //LOCAL50CALLADJUSTED2
                    case 19: //LOCAL50PUTADJUSTED2
                        bRetVal = true;
                        break;
                }

                return bRetVal;
            }
            #endregion
        }
        /// <summary>
        /// Provide conflation controller info callback
        /// </summary>
        public class ConflationInfoCallback : ConflationInfoCallbackAdapter
        {
            #region Member variables
            /// <summary>
            /// Provides ValidConflationIntervals for the step calculation and the Logger used for
            /// both log outputs.
            /// </summary>
            private ActivFinancialAdapter _afAdapter;
            /// <summary>
            /// The step and ideal state last written to the info log; they start as 0 and true, so
            /// a first change that yields step 0 at the ideal interval is not logged.
            /// </summary>
            private int _lastStep = 0;
            private bool _lastIsIdeal = true;
            #endregion

            public ConflationInfoCallback(ActivFinancialAdapter afAdapter)
                : base()
            {
                _afAdapter = afAdapter;
            }

            public override void OnDynamicConflationChange(DynamicConflationInfo dynamicConflationInfo)
            {
                // Only an actual interval change is considered for the info log.
                if (dynamicConflationInfo.PreviousConflationInterval != dynamicConflationInfo.ConflationInterval)
                {
                    // The step is the difference of the two intervals' positions in
                    // ValidConflationIntervals: previous at index 3 and current at index 1 gives
                    // 2, and the reverse change gives -2.
                    int newStep = _afAdapter.ValidConflationIntervals.IndexOf(dynamicConflationInfo.PreviousConflationInterval) - _afAdapter.ValidConflationIntervals.IndexOf(dynamicConflationInfo.ConflationInterval);
                    bool newIsIdeal = dynamicConflationInfo.ConflationInterval == dynamicConflationInfo.IdealConflationInterval;
                    // Logging only when the step or ideal state differs from the last logged pair
                    // keeps repeated identical changes from filling the log.
                    if (_lastStep != newStep || _lastIsIdeal != newIsIdeal)
                    {
                        _afAdapter.Logger.Info($"OnDynamicConflationChange:  Step: {newStep}  Ideal: {newIsIdeal}");
                        _lastStep = newStep;
                        _lastIsIdeal = newIsIdeal;
                    }
                }

                // The detailed dump is written on every callback when debug logging is enabled,
                // even when the interval did not change.
                if (_afAdapter.Logger.IsDebugEnabled)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("OnDynamicConflationChange - Message from gateway client:");
                    sb.Append("Subscription Cookie: ");
                    sb.AppendLine(dynamicConflationInfo.SubscriptionCookie.ToString());
                    sb.Append("Ideal Conflation Interval: ");
                    sb.AppendLine(dynamicConflationInfo.IdealConflationInterval.ToString());
                    sb.Append("Previous Conflation Interval: ");
                    sb.AppendLine(dynamicConflationInfo.PreviousConflationInterval.ToString());
                    sb.Append("Conflation Interval: ");
                    sb.AppendLine(dynamicConflationInfo.ConflationInterval.ToString());
                    sb.Append("Last Client Bandwidth: ");
                    sb.AppendLine(dynamicConflationInfo.LastClientBandwidth.ToString());
                    sb.Append("Client Bandwidth Threshold: ");
                    sb.AppendLine(dynamicConflationInfo.ClientBandwidthThreshold.ToString());
                    sb.Append("Dynamic Conflation Trigger: ");
                    sb.AppendLine(dynamicConflationInfo.DynamicConflationTrigger.ToString());

                    _afAdapter.Logger.Debug(sb.ToString());
                }
            }
        }
    }
}
