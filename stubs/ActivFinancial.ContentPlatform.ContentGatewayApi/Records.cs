// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the keys, request blocks, response blocks and record updates that requests and replies are made
// of (namespace ActivFinancial.ContentPlatform.ContentGatewayApi.Common).
using System.Collections.Generic;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.System;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.Common
{
    /// <summary>
    /// Key of a record: its symbol and the table it lives in.
    /// </summary>
    public class SymbolId
    {
        public SymbolId()
        {
            Symbol = string.Empty;
        }

        public SymbolId(string symbol)
        {
            Symbol = symbol;
        }

        public string Symbol { get; set; }

        public int TableNumber { get; set; }
    }

    /// <summary>
    /// Caller's id of a request, handed back in every message of its reply. Two ids with the same
    /// number are equal.
    /// </summary>
    public class RequestId
    {
        private readonly long _id;

        public RequestId(long id)
        {
            _id = id;
        }

        public override bool Equals(object obj)
        {
            var other = obj as RequestId;
            return other != null && other._id == _id;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public override string ToString()
        {
            return _id.ToString();
        }
    }

    /// <summary>
    /// What to fetch for each symbol of a request: the records related by RelationshipId (0 is the
    /// record itself), and the fields listed in FieldIdList, or all when the list is empty.
    /// </summary>
    public class RequestBlock
    {
        public const uint Full = 1;

        public const uint BidAsk = 2;

        public RequestBlock()
        {
            FieldIdList = new List<int>();
        }

        public uint Flags { get; set; }

        public IList<int> FieldIdList { get; set; }

        public int RelationshipId { get; set; }
    }

    /// <summary>
    /// One record of a reply: the key asked for, the key of the record found through the
    /// relationship, and its fields.
    /// </summary>
    public class ResponseBlock
    {
        public ResponseBlock()
        {
            RequestedKey = new SymbolId();
            ResponseKey = new SymbolId();
            FieldData = new FieldData();
        }

        public int RelationshipId { get; set; }

        public SymbolId RequestedKey { get; set; }

        public SymbolId ResponseKey { get; set; }

        public FieldData FieldData { get; set; }

        /// <summary>
        /// Status of this record; a symbol that is not found gives a block with a failure status.
        /// </summary>
        public StatusCode Status { get; set; }

        public bool IsValidResponse()
        {
            return Status == StatusCode.Success;
        }
    }

    /// <summary>
    /// A change to a subscribed record: its key, the kind of event and the fields that changed.
    /// </summary>
    public class RecordUpdate
    {
        public RecordUpdate()
        {
            SymbolId = new SymbolId();
            FieldData = new FieldData();
        }

        public SymbolId SymbolId { get; set; }

        public Consts.EventTypeEnum EventType { get; set; }

        public FieldData FieldData { get; set; }
    }

    public static class RecordUpdateHelper
    {
        /// <summary>
        /// Reads the record update that a message carries into recordUpdate. Fails for a message
        /// that carries anything else.
        /// </summary>
        public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage message, RecordUpdate recordUpdate)
        {
            var body = message != null ? message.Body as RecordUpdate : null;
            if (body == null || recordUpdate == null)
            {
                return StatusCode.Failure;
            }

            recordUpdate.SymbolId = body.SymbolId;
            recordUpdate.EventType = body.EventType;
            recordUpdate.FieldData = body.FieldData;
            return StatusCode.Success;
        }
    }

    /// <summary>
    /// How a request subscribes to the records it fetches.
    /// </summary>
    public class SubscribeParameters
    {
        public enum TypeEnum
        {
            SubscribeStart,
            SubscribeStartFloat
        }

        public TypeEnum Type { get; set; }
    }
}
