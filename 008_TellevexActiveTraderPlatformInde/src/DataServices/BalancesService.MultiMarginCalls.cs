/*
 * Parses a multi-margin reply and writes its figures into the cached balances of the account named
 * in the request. The work runs in a fixed order: find the cache entry, check the reply status,
 * then read the status message, the prior timestamp, the related accounts, the margin indicator
 * and the current and end-of-day margin figures. SetChangeMultiMarginBalances then runs, and after
 * it two current balances have their signs flipped. Every path ends in exactly one InvokeComplete
 * call: an Error response for an unknown account, the parsed response otherwise, or null when an
 * exception escapes. The shared state is _accountBalancesCache, whose entries are changed in place
 * rather than returned.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System.Xml.Linq;

using Tellevex.Kali.Common.Abstractions;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class BalancesService : BaseHttpService, IBalancesService, IMessagingListener
    {
        /// <summary>
        /// Reads the multi-margin reply for the account named in the request and writes the figures
        /// straight into that account's cached AccountBalances object. The caller is notified
        /// through InvokeComplete: with the response on success, or with null if anything throws.
        /// </summary>
        protected void ProcessMultiMarginCallsAsync(BaseHttpService.HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {
            // The wrapper is built before the try so that every exit inside the try can complete
            // with the same object. This covers the unknown-account exit, the non-success exit and
            // the full parse. Its Status is set here only at the unknown-account exit and where
            // the status element carries a message. In every other case it keeps whatever the
            // wrapper and ParseMauiStatus leave in it. The logger passed in is the service's own
            // base logger.
            ResponseWrapper<AccountBalances> response = new ResponseWrapper<AccountBalances>(base._logger);
            // Everything from the cache lookup to the final completion sits inside this try,
            // including the InvokeComplete calls themselves. So an exception raised by the
            // request's completion handler also reaches the catch below, which then completes the
            // request again with null. Any exception in the XML queries ends the method the same
            // way. Examples are a missing element dereferenced with .Value or a second element
            // where SingleOrDefault expects one.
            try
            {
                // Only accounts already in the cache are updated. For any other account the request
                // completes here with an Error status and no balances.
                BalancesService.AccountBalancesCache accountBalanceCache = _accountBalancesCache.FirstOrDefault((BalancesService.AccountBalancesCache a) => a.AccountNumber == asyncContext.Request.RequestParams.Account.Number);
                // FirstOrDefault returns the first entry whose AccountNumber equals the request's
                // account number. If the cache holds two entries for the same number, only the
                // earlier one is ever updated here. An empty cache gives null and takes this
                // branch. If the request's Account is null, the lambda throws inside the lookup,
                // and the exception goes to the catch rather than to this branch.
                if (accountBalanceCache == null)
                {
                    // Error is kept apart from the null sent by the catch. A caller can tell
                    // "account not cached" (a response with Error) from "processing threw" (no
                    // response at all). No cached data is touched on this path.
                    response.Status = ResponseStatusCode.Error;
                    // The request is completed before the return, so this early exit still answers
                    // the caller exactly once. The response carries only the Error status and no
                    // balances.
                    asyncContext.Request.InvokeComplete(response);
                    // Returning here means the reply's XML is never read, not even for its status,
                    // when the account is not cached.
                    return;
                }
                // Every write below goes through this one variable, so all parsed values land on
                // the object held by the matched cache entry. Nothing is copied into the response.
                // Any other code that holds the same entry sees the fields change one by one as
                // the parse proceeds.
                AccountBalances accountBalances = accountBalanceCache.AccountBalancesItem;
                // All later queries call Descendants on this whole document. A tag therefore
                // matches wherever it sits in the tree, not only directly under the root. Two
                // elements with the same tag in different branches count as duplicates for the
                // SingleOrDefault calls.
                XDocument xmlData = asyncContext.Context.XmlData;
                // The rest of the parsing runs only when the reply's status parses as Success. For
                // any other status the response is passed to InvokeComplete without further parsing.
                if (response.ParseMauiStatus(xmlData, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Success)
                {
                    // SingleOrDefault throws if the reply holds more than one status element. That
                    // exception is caught below and reported as a null completion.
                    var result = (from status in xmlData.Descendants(MultiMarginStatusTag)
                                  select new
                                      {
                                          // Message and IsError both come from the same status
                                          // element. The severity test uses C# string equality,
                                          // which is exact and case-sensitive. So only "E" marks
                                          // an error, and "e", " E" or an empty severity all lead
                                          // to SuccessWithErrors when a message is present.
                                          Message = status.GetElemValue(ErrorTextTag),
                                          IsError = (status.GetElemValue(ErrorSeverityTag) == "E")
                                      }).SingleOrDefault();
                    // An empty or missing message leaves both StatusMessage and the response
                    // status as they were. Severity "E" marks the response Fail; any other
                    // severity marks it SuccessWithErrors. The message is stored in both cases.
                    if (result != null && !string.IsNullOrEmpty(result.Message))
                    {
                        // The message is stored exactly as GetElemValue returns it, with no
                        // trimming or joining. A later reply that carries a message replaces this
                        // one completely.
                        accountBalances.StatusMessage = result.Message;
                        // Marking the response Fail does not stop the parse. With severity "E",
                        // the dates, related accounts, indicator and all margin figures below are
                        // still written into the cached object. The caller sees Fail alongside
                        // freshly updated balances.
                        response.Status = (result.IsError ? ResponseStatusCode.Fail : ResponseStatusCode.SuccessWithErrors);
                    }

                    // This lookup uses the literal "Dates" rather than a tag constant.
                    // SingleOrDefault returns null when the reply has no such element and throws
                    // when it has two. With null, the next line throws on dates.Element. In both
                    // cases the catch completes the request with null, after the status message
                    // has already been stored.
                    XElement dates = xmlData.Descendants("Dates").SingleOrDefault();
                    // Element returns null when the child is absent. The two .Value reads that
                    // follow would then throw, so a reply with a Dates element but no
                    // nightly-cycle child also ends in a null completion.
                    XElement nightlyCycleTimesTag = dates.Element(NightlyCycleTimesTag);

                    // Both parts are read as raw text and checked only for length below. An empty
                    // element gives an empty string, which fails the length test and leaves the
                    // stored Timestamp as it was. A missing child element throws instead.
                    string priorDate = nightlyCycleTimesTag.Element(PriorTimestampDateTag).Value;
                    // The time is split by position: for example "143005" gives hour 14, minute
                    // 30, second 5. The split does not check that the characters are digits until
                    // Convert.ToInt32 parses each piece.
                    string priorTime = nightlyCycleTimesTag.Element(PriorTimestampTimeTag).Value;
                    // The prior timestamp is built only from an 8-character date laid out as year,
                    // month, day (yyyyMMdd) and a 6-character time laid out as hour, minute,
                    // second (HHmmss). Any other length keeps the previous Timestamp. Digits that
                    // form an invalid date or time throw, and that exception ends the whole parse.
                    if ((priorDate.Length == 8) && (priorTime.Length == 6))
                    {
                        // Only MultiMarginPrior.Timestamp is set in this method;
                        // MultiMarginCurrent has no timestamp written here. The constructor used
                        // makes a DateTime whose Kind is Unspecified, so no time zone is attached
                        // to the stored value. A month of 13 or an hour of 25 makes the
                        // constructor throw, and that exception takes the catch path.
                        accountBalances.MultiMarginPrior.Timestamp = new DateTime(Convert.ToInt32(priorDate.Substring(0, 4)),
                                                                                  Convert.ToInt32(priorDate.Substring(4, 2)),
                                                                                  Convert.ToInt32(priorDate.Substring(6, 2)),
                                                                                  Convert.ToInt32(priorTime.Substring(0, 2)),
                                                                                  Convert.ToInt32(priorTime.Substring(2, 2)),
                                                                                  Convert.ToInt32(priorTime.Substring(4, 2)));
                    }

                    // Each related-table element adds one account number. The numbers are joined
                    // in document order with ", ", so two accounts A and B become "A, B".
                    var relatedAccounts = xmlData.Descendants(MultipleMarginRelatedTableTag).Select(reltable => reltable.Element(MultipleMarginRltdAcctTag).Value);
                    // The query on the line above is lazy. Nothing is read from the XML until
                    // string.Join enumerates it on the next line. A related-table element that
                    // lacks the related-account child makes .Value throw at that point.
                    if (relatedAccounts != null)
                    {
                        // With no related-table elements, Join returns an empty string. That empty
                        // string replaces any earlier list, so a reply without related accounts
                        // clears MultiMarginAccounts rather than keeping the old value.
                        accountBalances.MultiMarginAccounts = string.Join(", ", relatedAccounts);
                    }

                    // As with Dates, SingleOrDefault throws when there are two customer-data
                    // elements and returns null when there are none. A null result makes the next
                    // line throw. The whole parse then ends in the catch, after the timestamp and
                    // related accounts have already been written.
                    XElement customerMarginData = xmlData.Descendants(CustomerDataTag).SingleOrDefault();
                    // Unlike the nightly-cycle lookup above, a missing indicator child is allowed.
                    // The null is checked before use, so only the customer-data element itself is
                    // required.
                    XElement marginIndicatorTag = customerMarginData.Element(MultiMarginIndicatorTag);
                    // The flag is true only for the exact value "Y". If the element is absent, the
                    // flag keeps its previous value.
                    if (marginIndicatorTag != null)
                    {
                        // Any value other than exactly "Y" sets the flag to false. That includes
                        // "N", "y" and an empty element, because the comparison is case-sensitive
                        // and has no trimming.
                        accountBalances.IsMultipleMarginIndicator = marginIndicatorTag.Value == "Y";
                    }

                    // Every property of these anonymous objects also assigns into accountBalances.
                    // The writes happen only while FirstOrDefault enumerates the query, and only
                    // for the first MultipleMargin element, because FirstOrDefault stops after
                    // one. The anonymous result itself is used only as a null check below.
                    var multiMarginData = (from multiplemargin in xmlData.Descendants(MultipleMarginTag)
                                           select new
                                               {
                                                   // Within one field, the tags are tried in order and
                                                   // the first one present wins: zero, then credit as
                                                   // given, then debit negated. If none is present the
                                                   // field is 0. For example, a debit of 250 is stored
                                                   // as -250.
                                                   CurrentUnsettledTrades = accountBalances.MultiMarginCurrent.UnsettledTrades = (multiplemargin.Element(CurrentUnSettledTradeZeroTag) != null
                                                                                 ? multiplemargin.GetElemValue(
                                                                                     CurrentUnSettledTradeZeroTag,
                                                                                     Convert.ToDecimal)
                                                                                 : multiplemargin.Element(
                                                                                     CurrentUnSettledTradeCreditTag) !=
                                                                                   null
                                                                                       ? multiplemargin.
                                                                                             GetElemValue(
                                                                                                 CurrentUnSettledTradeCreditTag,
                                                                                                 Convert.ToDecimal)
                                                                                       : multiplemargin.Element(
                                                                                           CurrentUnSettledTradeDebitTag) !=
                                                                                         null
                                                                                             ? -multiplemargin.
                                                                                                    GetElemValue(
                                                                                                        CurrentUnSettledTradeDebitTag,
                                                                                                        Convert.ToDecimal)
                                                                                             : (decimal)0),
                                                   CurrentMarginBalance = accountBalances.MultiMarginCurrent.MarginBalance = (multiplemargin.Element(
                                                       CurrentMarginBalanceZeroTag) != null
                                                                               ? multiplemargin.GetElemValue(
                                                                                   CurrentMarginBalanceZeroTag,
                                                                                   Convert.ToDecimal)
                                                                               : multiplemargin.Element(
                                                                                   CurrentMarginBalanceCreditTag) !=
                                                                                 null
                                                                                     ? -multiplemargin.
                                                                                            GetElemValue(
                                                                                                CurrentMarginBalanceCreditTag,
                                                                                                Convert.ToDecimal)
                                                                                     : multiplemargin.Element(
                                                                                         CurrentMarginBalanceDebitTag) !=
                                                                                       null
                                                                                           ? multiplemargin.
                                                                                                 GetElemValue(
                                                                                                     CurrentMarginBalanceDebitTag,
                                                                                                     Convert.ToDecimal)
                                                                                           : (decimal)0),
                                                                                                                       CurrentShortBalance = accountBalances.MultiMarginCurrent.ShortBalance = (multiplemargin.Element(
                                                                                                                           CurrentShortBalanceDebitTag) != null
                                                                                                                                              ? multiplemargin.GetElemValue(
                                                                                                                                                  CurrentShortBalanceDebitTag,
                                                                                                                                                  Convert.ToDecimal)
                                                                                                                                              : multiplemargin.Element(
                                                                                                                                                  CurrentShortBalanceCreditTag) !=
                                                                                                                                                null
                                                                                                                                                    ? -multiplemargin.
                                                                                                                                                           GetElemValue(
                                                                                                                                                               CurrentShortBalanceCreditTag,
                                                                                                                                                               Convert.ToDecimal)
                                                                                                                                                    : (decimal)0),
                                                                                                                       CurrentForMarginTrades = accountBalances.MultiMarginCurrent.ForMarginTrades = (multiplemargin.Element(
                                                                                                                           CurrentForMarginTradesMultiTag) != null
                                                                                                                          ? multiplemargin.GetElemValue(
                                                                                                                              CurrentForMarginTradesMultiTag,
                                                                                                                              Convert.ToDecimal)
                                                                                                                          : (decimal)0),
                                                                                                                       CurrentTotalCashAndMargins = accountBalances.MultiMarginCurrent.TotalCashAndMargin = (multiplemargin.Element(
                                                                                                                           CurrentTotalCashAndMarginTag) != null
                                                                                                                          ? multiplemargin.GetElemValue(
                                                                                                                              CurrentTotalCashAndMarginTag,
                                                                                                                              Convert.ToDecimal)
                                                                                                                          : (decimal)0),
                                                                                   CurrentForNonMarginSecurity = accountBalances.MultiMarginCurrent.ForNonMarginSecurities = (multiplemargin.Element(
                                                                                       CurrentForNonMarginSecuritiesTag) != null
                                                                                      ? multiplemargin.GetElemValue(
                                                                                          CurrentForNonMarginSecuritiesTag,
                                                                                          Convert.ToDecimal)
                                                                                      : (decimal)0),
                                                                                   CurrentForCorporateBonds = accountBalances.MultiMarginCurrent.ForCorporateBonds =
                                                                                       (multiplemargin.Element(
                                                                                           CurrentForCorporateBondsMultiTag) !=
                                                                                        null
                                                                                            ? multiplemargin.
                                                                                                  GetElemValue(
                                                                                                      CurrentForCorporateBondsMultiTag,
                                                                                                      Convert.ToDecimal)
                                                                                            : (decimal)0),
                                                                                   CurrentForMunicipalBonds = accountBalances.MultiMarginCurrent.ForMunicipalBonds =
                                                                                       (multiplemargin.Element(
                                                                                           CurrentForMunicipalBondsMultiTag) !=
                                                                                        null
                                                                                            ? multiplemargin.
                                                                                                  GetElemValue(
                                                                                                      CurrentForMunicipalBondsMultiTag,
                                                                                                      Convert.ToDecimal)
                                                                                            : (decimal)0),
                                                                                   CurrentForGovernmentBonds = accountBalances.MultiMarginCurrent.ForGovernmentBonds =
                                                                                       (multiplemargin.Element(
                                                                                           CurrentForGovernmentBondsMultiTag) !=
                                                                                        null
                                                                                            ? multiplemargin.
                                                                                                  GetElemValue(
                                                                                                      CurrentForGovernmentBondsMultiTag,
                                                                                                      Convert.ToDecimal)
                                                                                            : (decimal)0),
                                                                                   CurrentActualMulti = (from multiMarginCall in multiplemargin.Descendants(MultipleMarginIntradayTag)
                                                                                                         select
                                                                                                             new
                                                                                                                 {
                                                                                                                     // Intraday fields take the debit value as sent and
                                                                                                                     // negate the credit value. So a credit of 1000 is
                                                                                                                     // stored as -1000. Only the first intraday element
                                                                                                                     // is read.
                                                                                                                     CurrentTotalAcctValue = accountBalances.MultiMarginCurrent.TotalAccountValue =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentTotalAcctValueDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentTotalAcctValueDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentTotalAcctValueCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentTotalAcctValueCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentCoreMoneyMarket = accountBalances.MultiMarginCurrent.CoreMoneyMarket =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentCoreMoneyMarketDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentCoreMoneyMarketDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentCoreMoneyMarketCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentCoreMoneyMarketCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentCashMarketValue = accountBalances.MultiMarginCurrent.CashMarketValue =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentCashMarketValueDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentCashMarketValueDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentCashMarketValueCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentCashMarketValueCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentHeldInMargin = accountBalances.MultiMarginCurrent.HeldInMargin =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentHeldInMarginDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentHeldInMarginDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentHeldInMarginCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentHeldInMarginCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentHeldShortMarket = accountBalances.MultiMarginCurrent.HeldShort =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentHeldShortDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentHeldShortDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentHeldShortCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentHeldShortCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentOptions = accountBalances.MultiMarginCurrent.Options =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentOptionsDebitTag) != null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentOptionsDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentOptionsCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentOptionsCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentOptionsInTheMoney = accountBalances.MultiMarginCurrent.OptionsInTheMoney =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentoptionsITMTag) != null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentoptionsITMTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : (decimal)0),
                                                                                                                     CurrentMarginEquity = accountBalances.MultiMarginCurrent.MarginEquity =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentMarginEquityDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentMarginEquityDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentMarginEquityCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentMarginEquityCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentMarginEquityPercent = accountBalances.MultiMarginCurrent.MarginEquityPercentage =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentMarginEquityPercentageTag) !=
                                                                                                                         null
                                                                                                                             ? (multiMarginCall.
                                                                                                                                    GetElemValue(
                                                                                                                                        CurrentMarginEquityPercentageTag,
                                                                                                                                        Convert.ToDecimal) /
                                                                                                                                100)
                                                                                                                             : (decimal)0),
                                                                                                                     CurrentHouseCallSurp = accountBalances.MultiMarginCurrent.HouseCallSurplus =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentHouseCallSurplusDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentHouseCallSurplusDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentHouseCallSurplusCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentHouseCallSurplusCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentExchCallSurp = accountBalances.MultiMarginCurrent.ExchangeCallSurplus =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentExchangeCallSurplusDebitTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentExchangeCallSurplusDebitTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentExchangeCallSurplusCreditTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentExchangeCallSurplusCreditTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentFedCall = accountBalances.MultiMarginCurrent.FederalCall =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentFedCallCreditTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CurrentFedCallCreditTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 CurrentFedCallDebitTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              CurrentFedCallDebitTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : (decimal)0),
                                                                                                                     CurrentAcctEquityPercent = accountBalances.MultiMarginCurrent.AcctEquityPercent =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CurrentAccountEquityPercentageTag) !=
                                                                                                                         null
                                                                                                                             ? (multiMarginCall.
                                                                                                                                    GetElemValue(
                                                                                                                                        CurrentAccountEquityPercentageTag,
                                                                                                                                        Convert.ToDecimal) /
                                                                                                                                100)
                                                                                                                             : (decimal)0),
                                                                                                                     CurrentAvailNoMarginImpact = accountBalances.MultiMarginCurrent.AvailNoMarginImpact =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CreditAvailableTradeNoMarginImpactTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CreditAvailableTradeNoMarginImpactTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 DebitAvailableTradeNoMarginImpactTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              DebitAvailableTradeNoMarginImpactTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : multiMarginCall.Element(
                                                                                                                                       PriorAvailableTradeNoMarginImpactTag) !=
                                                                                                                                     null
                                                                                                                                         ? multiMarginCall.
                                                                                                                                               GetElemValue(
                                                                                                                                                   PriorAvailableTradeNoMarginImpactTag,
                                                                                                                                                   Convert.
                                                                                                                                                       ToDecimal)
                                                                                                                                         : (decimal)0),
                                                                                                                     CurrentDailyMargToMarket = accountBalances.MultiMarginCurrent.DailyMarkToMarket =
                                                                                                                        (multiMarginCall.Element(
                                                                                                                            CreditDailyMarkToMarketTag) !=
                                                                                                                         null
                                                                                                                             ? multiMarginCall.
                                                                                                                                   GetElemValue(
                                                                                                                                       CreditDailyMarkToMarketTag,
                                                                                                                                       Convert.ToDecimal)
                                                                                                                             : multiMarginCall.Element(
                                                                                                                                 DebitDailyMarkToMarketTag) !=
                                                                                                                               null
                                                                                                                                   ? -multiMarginCall.
                                                                                                                                          GetElemValue(
                                                                                                                                              DebitDailyMarkToMarketTag,
                                                                                                                                              Convert.ToDecimal)
                                                                                                                                   : multiMarginCall.Element(
                                                                                                                                       PriorMarginDailyMarkToMarketTag) !=
                                                                                                                                     null
                                                                                                                                         ? multiMarginCall.
                                                                                                                                               GetElemValue(
                                                                                                                                                   PriorMarginDailyMarkToMarketTag,
                                                                                                                                                   Convert.
                                                                                                                                                       ToDecimal)
                                                                                                                                         : (decimal)0)
                                                                                                                 }).FirstOrDefault(),
                                                   CurrentEODMulti = (from multiMarginCall in multiplemargin.Descendants(MultipleMarginEODTag)
                                                                      select new
                                                                      {
                                                                          // End-of-day fields fill MultiMarginPrior, not
                                                                          // MultiMarginCurrent. Only the first end-of-day
                                                                          // element is read. For unsettled trades the credit
                                                                          // value is kept as sent and the debit value is
                                                                          // negated.
                                                                          PreviousUnsettledTrades = accountBalances.MultiMarginPrior.UnsettledTrades = (multiMarginCall.Element(PriorUnsettledTradesZeroTag) != null
                                                                                         ? multiMarginCall.GetElemValue(
                                                                                             PriorUnsettledTradesZeroTag,
                                                                                             Convert.ToDecimal)
                                                                                         : multiMarginCall.Element(
                                                                                             PriorUnsettledTradesCreditTag) !=
                                                                                           null
                                                                                               ? multiMarginCall.
                                                                                                     GetElemValue(
                                                                                                         PriorUnsettledTradesCreditTag,
                                                                                                         Convert.
                                                                                                             ToDecimal)
                                                                                               : multiMarginCall.Element(
                                                                                                   PriorUnsettledTradesDebitTag) !=
                                                                                                 null
                                                                                                     ? -multiMarginCall.
                                                                                                            GetElemValue
                                                                                                            (
                                                                                                                PriorUnsettledTradesDebitTag
                                                                                                                ,
                                                                                                                Convert
                                                                                                                    .
                                                                                                                    ToDecimal
                                                                                                                )
                                                                                                     : (decimal)0),
                                                                          PreviousMarginBalance = accountBalances.MultiMarginPrior.MarginBalance =
                                                                             (multiMarginCall.Element(
                                                                                 PriorMarginBalanceZeroTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorMarginBalanceZeroTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorMarginBalanceCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(PriorMarginBalanceCreditTag, Convert.ToDecimal)
                                                                                        : multiMarginCall.Element(PriorMarginBalanceDebitTag) != null
                                                                                              ? multiMarginCall.GetElemValue(
                                                                                                  PriorMarginBalanceDebitTag,
                                                                                                  Convert.ToDecimal)
                                                                                              : (decimal)0),
                                                                          PreviousShortBalance = accountBalances.MultiMarginPrior.ShortBalance =
                                                                             (multiMarginCall.Element(
                                                                                 PriorShortBalanceDebitTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorShortBalanceDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorShortBalanceCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorShortBalanceCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousForMarginTrades = accountBalances.MultiMarginPrior.ForMarginTrades =
                                                                             (multiMarginCall.Element(
                                                                                 PriorForMarginTradeTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorForMarginTradeTag,
                                                                                      Convert.ToDecimal)
                                                                                  : (decimal)0),
                                                                          PreviousTotalCashAndMargins = accountBalances.MultiMarginPrior.TotalCashAndMargin =
                                                                             (multiMarginCall.Element(
                                                                                 PriorTotalCashAndMarginsTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorTotalCashAndMarginsTag,
                                                                                      Convert.ToDecimal)
                                                                                  : (decimal)0),
                                                                          PreviousForNonMarginSecurity = accountBalances.MultiMarginPrior.ForNonMarginSecurities =
                                                                             (multiMarginCall.Element(
                                                                                 PriorForNonMarginSecurityTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorForNonMarginSecurityTag,
                                                                                      Convert.ToDecimal)
                                                                                  : (decimal)0),
                                                                          PreviousForCorporateBonds = accountBalances.MultiMarginPrior.ForCorporateBonds =
                                                                             (multiMarginCall.Element(
                                                                                 PriorForCorporateBondsMultiTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorForCorporateBondsMultiTag,
                                                                                      Convert.ToDecimal)
                                                                                  : (decimal)0),
                                                                          PreviousForMunicipalBonds = accountBalances.MultiMarginPrior.ForMunicipalBonds =
                                                                             (multiMarginCall.Element(
                                                                                 PriorForMunicipalBondsMultiTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorForMunicipalBondsMultiTag,
                                                                                      Convert.ToDecimal)
                                                                                  : (decimal)0),
                                                                          PreviousForGovernmentBonds = accountBalances.MultiMarginPrior.ForGovernmentBonds =
                                                                             (multiMarginCall.Element(
                                                                                 PriorForGovernmentBondsMultiTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorForGovernmentBondsMultiTag,
                                                                                      Convert.ToDecimal)
                                                                                  : (decimal)0),
                                                                          PreviousTotalAcctValue = accountBalances.MultiMarginPrior.TotalAccountValue =
                                                                             (multiMarginCall.Element(
                                                                                 PriorTotalAcctValueDebitTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorTotalAcctValueDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorTotalAcctValueCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorTotalAcctValueCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousCoreMoneyMarket = accountBalances.MultiMarginPrior.CoreMoneyMarket =
                                                                             (multiMarginCall.Element(
                                                                                 PriorCoreMoneyMarketDebitTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorCoreMoneyMarketDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorCoreMoneyMarketCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorCoreMoneyMarketCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousCashMarketValue = accountBalances.MultiMarginPrior.CashMarketValue =
                                                                             (multiMarginCall.Element(
                                                                                 PriorCashMarketValueDebitTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorCashMarketValueDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorCashMarketValueCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorCashMarketValueCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousHeldInMargin = accountBalances.MultiMarginPrior.HeldInMargin =
                                                                             (multiMarginCall.Element(
                                                                                 PriorHeldInMarginDebitTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorHeldInMarginDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorHeldInMarginCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorHeldInMarginCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousHeldShortMarket = accountBalances.MultiMarginPrior.HeldShort =
                                                                             (multiMarginCall.Element(
                                                                                 PriorHeldShortDebitTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorHeldShortDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorHeldShortCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorHeldShortCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousOptions = accountBalances.MultiMarginPrior.Options =
                                                                             (multiMarginCall.Element(
                                                                                 PriorOptionsDebitTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorOptionsDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorOptionsCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorOptionsCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousOptionsInTheMoney = accountBalances.MultiMarginPrior.OptionsInTheMoney =
                                                                             (multiMarginCall.Element(
                                                                                 PrioroptionsITMTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PrioroptionsITMTag,
                                                                                      Convert.ToDecimal)
                                                                                  : (decimal)0),
                                                                          PreviousMarginEquity = accountBalances.MultiMarginPrior.MarginEquity =
                                                                             (multiMarginCall.Element(
                                                                                 PriorMarginEquityDebitTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorMarginEquityDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorMarginEquityCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorMarginEquityCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousMarginEquityPercent = accountBalances.MultiMarginPrior.MarginEquityPercentage =
                                                                             (multiMarginCall.Element(
                                                                                 PriorMarginEquityPercentageTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorMarginEquityPercentageTag,
                                                                                      Convert.ToDecimal)/100
                                                                                  : (decimal)0),
                                                                          PreviousHouseCallSurp = accountBalances.MultiMarginPrior.HouseCallSurplus =
                                                                             (multiMarginCall.Element(
                                                                                 PriorHouseCallSurplusDebitTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorHouseCallSurplusDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorHouseCallSurplusCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorHouseCallSurplusCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousExchangeCallSurp = accountBalances.MultiMarginPrior.ExchangeCallSurplus =
                                                                             (multiMarginCall.Element(
                                                                                 PriorExchangeCallSurplusDebitTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorExchangeCallSurplusDebitTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorExchangeCallSurplusCreditTag) !=
                                                                                    null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorExchangeCallSurplusCreditTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousFedCall = accountBalances.MultiMarginPrior.FederalCall =
                                                                             (multiMarginCall.Element(
                                                                                 PriorFedCallCreditTag) != null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorFedCallCreditTag,
                                                                                      Convert.ToDecimal)
                                                                                  : multiMarginCall.Element(
                                                                                      PriorFedCallDebitTag) != null
                                                                                        ? -multiMarginCall.
                                                                                               GetElemValue(
                                                                                                   PriorFedCallDebitTag,
                                                                                                   Convert.ToDecimal)
                                                                                        : (decimal)0),
                                                                          PreviousAcctEquityPercent = accountBalances.MultiMarginPrior.AcctEquityPercent =
                                                                             (multiMarginCall.Element(
                                                                                 PriorAccountEquityPercentageTag) !=
                                                                              null
                                                                                  ? multiMarginCall.GetElemValue(
                                                                                      PriorAccountEquityPercentageTag,
                                                                                      Convert.ToDecimal)/100
                                                                                  : (decimal)0),
                                                                          PreviousAvailNoMarginImpact = accountBalances.MultiMarginPrior.AvailNoMarginImpact =
                                                                              multiMarginCall.GetElemValue(
                                                                                      PriorAvailableTradeNoMarginImpactTag,
                                                                                      Convert.ToDecimal),
                                                                          PreviousDailyMargToMarket = accountBalances.MultiMarginPrior.DailyMarkToMarket =
                                                                              multiMarginCall.GetElemValue(
                                                                                      PriorMarginDailyMarkToMarketTag,
                                                                                      Convert.ToDecimal)
                                                                      }).FirstOrDefault()
                                               }).FirstOrDefault();
                    // A null here means the reply had no MultipleMargin element. In that case no
                    // change figures are computed and no signs are flipped, but the status,
                    // timestamp, account and flag updates above still stand.
                    if (multiMarginData != null)
                    {
                        // The changes must be computed before the two sign flips below. Moving the
                        // flips first would compute the changes against the negated current short
                        // and margin balances.
                        SetChangeMultiMarginBalances(accountBalances);
                        // This flips the stored signs of the current short and margin balances
                        // after the changes are taken. Because it negates the cached value in
                        // place, running it twice on the same object would cancel out.
                        accountBalances.MultiMarginCurrent.ShortBalance =
                            -accountBalances.MultiMarginCurrent.ShortBalance;
                        // Combined with the parse above, the flip gives the final stored signs. A
                        // current margin credit of 500 is parsed as -500 and ends as 500. A margin
                        // debit of 300 is parsed as 300 and ends as -300. For the short balance, a
                        // debit of 200 is parsed as 200 and ends as -200. A field parsed as 0
                        // because no tag was present stays 0.
                        accountBalances.MultiMarginCurrent.MarginBalance =
                            -accountBalances.MultiMarginCurrent.MarginBalance;
                    }

                    // The same response object carries the status set above, including Fail or
                    // SuccessWithErrors from the status message. The account figures are not in
                    // it; the caller reads them from the cache.
                    asyncContext.Request.InvokeComplete(response);
                }
                else
                {
                    // On this path the reply's status did not parse as Success. The cache lookup
                    // has run, but the cached AccountBalances is left untouched. The response goes
                    // back carrying whatever status it holds after ParseMauiStatus.
                    asyncContext.Request.InvokeComplete(response);
                }
            }
            catch (Exception e)
            {
                // Fields are written as they are parsed, so an exception partway through can leave
                // the cached AccountBalances partly updated. The caller still receives a null
                // completion.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing Multi Margin Calls response", e);
                // A null completion is the only signal of failure here. The exception itself goes
                // only to the log, together with the current method and the fixed message. Callers
                // must accept a null response, and they cannot learn which step failed or how much
                // of the cached object was already updated.
                asyncContext.Request.InvokeComplete(null);
            }
        }
    }
}
