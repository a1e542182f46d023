// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the constants of the records (namespace ActivFinancial.ContentPlatform.ContentGatewayApi).
namespace ActivFinancial.ContentPlatform.ContentGatewayApi
{
    public static class Consts
    {
        /// <summary>
        /// Kind of security a record describes (the unsigned value of its entity type field).
        /// </summary>
        public enum EntityTypeEnum
        {
            ENTITY_TYPE_EQUITY = 1,
            ENTITY_TYPE_ETF,
            ENTITY_TYPE_UNIT_TRUST,
            ENTITY_TYPE_PARTIAL_UNIT_TRUST
        }

        /// <summary>
        /// Kind of event a record update reports.
        /// </summary>
        public enum EventTypeEnum
        {
            RealtimeStockTrade,
            RealtimeDOB,
            IncrementalStockTrade,
            IncrementalOptionTrade,
            IncrementalOptionSalesCondition,

            /// <summary>
            /// A change of a record that is not a trade or depth of book (bid, ask, sizes, ...).
            /// </summary>
            RealtimeQuote
        }
    }
}
