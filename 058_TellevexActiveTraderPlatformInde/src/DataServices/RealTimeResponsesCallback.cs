/*
 * Applies a snapshot response block from the ActivFinancial content gateway to a Quote, and writes
 * depth-of-book fields into per-level bid and ask entries. ProcessResponseBlock loads the block's
 * field data into the shared _fieldListValidator, runs PreProcessSnapFields on the quote, then
 * passes each field with status 0 to UpdateSecurityData with the change indicator set. When the
 * adapter's _isDetailLog flag is set, the shared logBuilder is cleared, given start and end lines,
 * and sent to the adapter's Logger as one trace entry. UpdateDepthOfBook maps a field id to a book
 * level by its position in one of six static id lists, growing the target collection before
 * writing that level.
 */
using System;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
        public partial class RealTimeResponsesCallback : RealtimeResponsesCallbackAdapter
        {
            /// <summary>
            /// Both the field loop and the trailing log depend on the validator and logBuilder
            /// state set up at the top, so the steps must run in this order.
            /// </summary>
            private void ProcessResponseBlock(Quote quote, ResponseBlock responseBlock)
            {
                // Must run before the foreach below, which enumerates whatever field data the
                // validator was last initialized with.
                _fieldListValidator.Initialize(responseBlock.FieldData);


                // The same flag is checked again at the end, so the start line, any per-field
                // entries and the end line are emitted together as one trace message.
                if (_afAdapter._isDetailLog)
                {
                    logBuilder.Clear();
                    logBuilder.AppendLine(string.Format(
                    @"Snap response for symbol: {0}, relationship id: {1}  response key: {2}",
                    quote.Security.Symbol, responseBlock.RelationshipId.ToString(), responseBlock.ResponseKey.Symbol));
                }

                // Runs once per block, before any field is applied to the quote.
                PreProcessSnapFields(quote);
                foreach (FieldListValidator.Field field in _fieldListValidator)
                {
                    // Only status 0 fields are applied; any other status is treated as a field
                    // with no mapping and, at most, logged.
                    if (field.FieldStatus == 0)
                    {
                        UpdateSecurityData(
                            quote, // stock
                            field, // field
                            responseBlock.RelationshipId, // relationship id
                            true); // update value change indicator
                    }
                    else
                    {
                        // This field id cannot be mapped to any field in quote entity.
                        // We may log this field for the purpose of diagnoses program issue.
                        if (_afAdapter._isDetailLog)
                        {
                            AppendToLog(field.FieldId, "Undefined field");
                        }
                    }
                }
                if (_afAdapter._isDetailLog)
                {
                    logBuilder.Append(string.Format(
                        @"Snap response end for symbol: {0}, relationship id: {1}  response key: {2}",
                        quote.Security.Symbol, responseBlock.RelationshipId.ToString(), responseBlock.ResponseKey.Symbol));
                    // The whole accumulated builder, start line included, goes out as a single
                    // DataServices trace.
                    CustomLog log = new CustomLog(TraceMasks.DataServices);
                    log.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                    log.Message = logBuilder.ToString();
                    _afAdapter.Logger.Trace(log);
                }


            }
            /// <summary>
            /// Pads the collection with empty items so that fieldIndex is a valid index afterwards;
            /// a null collection is left untouched.
            /// </summary>
            private void FillMissingItemsForBidAskList(int fieldIndex, System.Collections.ObjectModel.ObservableCollection<DepthOfBookItem> bidAskDepthOfBookCollection)
            {
                if (bidAskDepthOfBookCollection != null)
                {
                    int numOfMissingItems = fieldIndex - bidAskDepthOfBookCollection.Count;
                    // The loop adds numOfMissingItems + 1 items. Example: fieldIndex 3 with Count
                    // 1 gives 2, so three items are added and Count becomes 4. With Count 4 and
                    // fieldIndex 2 the value is -2 and nothing is added.
                    for (int i = 0; i <= numOfMissingItems; i++)
                    {
                        bidAskDepthOfBookCollection.Add(new DepthOfBookItem());
                    }
                }
            }

            /// <summary>
            /// The six lists are tried in a fixed order (bid price, participant, size, then ask
            /// price, participant, size); the first list containing the id decides the level and
            /// the property written, and the method returns.
            /// </summary>
            private void UpdateDepthOfBook(DepthOfBook depthOfBook, FieldListValidator.Field field)
            {

                if (field.FieldStatus == 0)
                {
                    // The id's position in the list is the book level, so the list order defines
                    // level 0, 1, 2 and so on.
                    int fieldIndex = ActivFinancialAdapter._bidDepthOfBookBidFieldList.IndexOf(field.FieldId);
                    if (fieldIndex != -1)
                    {
                        FillMissingItemsForBidAskList(fieldIndex, depthOfBook.BidDepthOfBook);
                        // Price fields may arrive as TRational or as Rational; both are read as a
                        // double, and any other field type fails the cast.
                        depthOfBook.BidDepthOfBook[fieldIndex].Price = field.FieldType is ActivFinancial.Middleware.FieldTypes.TRational ? ((ActivFinancial.Middleware.FieldTypes.TRational)field.FieldType).Value.Double : ((ActivFinancial.Middleware.FieldTypes.Rational)field.FieldType).Double;
                        return;
                    }
                    fieldIndex = ActivFinancialAdapter._bidDepthOfBookParticipantFieldList.IndexOf(field.FieldId);
                    if (fieldIndex != -1)
                    {
                        FillMissingItemsForBidAskList(fieldIndex, depthOfBook.BidDepthOfBook);

                        // The participant text is stored as the level's Market.
                        depthOfBook.BidDepthOfBook[fieldIndex].Market = ((ActivFinancial.Middleware.FieldTypes.TextString)field.FieldType).ToString();
                        return;
                    }

                    fieldIndex = ActivFinancialAdapter._bidDepthOfBookSizeFieldList.IndexOf(field.FieldId);
                    if (fieldIndex != -1)
                    {
                        FillMissingItemsForBidAskList(fieldIndex, depthOfBook.BidDepthOfBook);

                        // The unsigned size value is cast to int for Shares.
                        depthOfBook.BidDepthOfBook[fieldIndex].Shares = (int)((ActivFinancial.Middleware.FieldTypes.UInt)field.FieldType).Value;
                        return;
                    }
                    // Ask-side lookups mirror the bid side but write into AskDepthOfBook.
                    fieldIndex = ActivFinancialAdapter._askDepthOfBookBidFieldList.IndexOf(field.FieldId);
                    if (fieldIndex != -1)
                    {
                        FillMissingItemsForBidAskList(fieldIndex, depthOfBook.AskDepthOfBook);

                        depthOfBook.AskDepthOfBook[fieldIndex].Price = field.FieldType is ActivFinancial.Middleware.FieldTypes.TRational ? ((ActivFinancial.Middleware.FieldTypes.TRational)field.FieldType).Value.Double : ((ActivFinancial.Middleware.FieldTypes.Rational)field.FieldType).Double;
                        return;
                    }
                    fieldIndex = ActivFinancialAdapter._askDepthOfBookParticipantFieldList.IndexOf(field.FieldId);
                    if (fieldIndex != -1)
                    {
                        FillMissingItemsForBidAskList(fieldIndex, depthOfBook.AskDepthOfBook);

                        depthOfBook.AskDepthOfBook[fieldIndex].Market = ((ActivFinancial.Middleware.FieldTypes.TextString)field.FieldType).ToString();
                        return;
                    }
                    fieldIndex = ActivFinancialAdapter._askDepthOfBookSizeFieldList.IndexOf(field.FieldId);
                    if (fieldIndex != -1)
                    {
                        FillMissingItemsForBidAskList(fieldIndex, depthOfBook.AskDepthOfBook);

                        // An id found in none of the six lists, or a field with nonzero status,
                        // leaves the book unchanged.
                        depthOfBook.AskDepthOfBook[fieldIndex].Shares = (int)((ActivFinancial.Middleware.FieldTypes.UInt)field.FieldType).Value;
                        return;
                    }

                }
            }
        }
    }
}
