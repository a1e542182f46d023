// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the field list of a record and the validator that reads it (namespace
// ActivFinancial.ContentPlatform.ContentGatewayApi.Common).
using System.Collections;
using System.Collections.Generic;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.FieldTypes;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.Common
{
    /// <summary>
    /// Whether a field of a record holds a value.
    /// </summary>
    public enum FieldingStatus
    {
        FIELDING_OK = 0,

        /// <summary>
        /// The field is listed in the record but has no value yet.
        /// </summary>
        FIELDING_UNDEFINED
    }

    /// <summary>
    /// The fields of one record, in the order they were added: field id, value and rule flags.
    /// </summary>
    public class FieldData
    {
        private readonly List<FieldListValidator.Field> _fields = new List<FieldListValidator.Field>();

        /// <summary>
        /// Adds a field. A null value adds the field as undefined. Rules are flags the feed sets
        /// on the value (bit 0 marks a non-regular trade).
        /// </summary>
        public void Add(int fieldId, FieldType value, uint rules = 0)
        {
            _fields.Add(new FieldListValidator.Field(fieldId, value, rules));
        }

        internal IEnumerable<FieldListValidator.Field> Fields
        {
            get { return _fields; }
        }
    }

    /// <summary>
    /// Reads the field list of a record: after Initialize the fields can be walked in order, or
    /// looked up by id.
    /// </summary>
    public class FieldListValidator : IEnumerable<FieldListValidator.Field>
    {
        private readonly List<Field> _fields = new List<Field>();
        private readonly Dictionary<int, Field> _fieldsById = new Dictionary<int, Field>();

        /// <summary>
        /// Loads the fields of a record, replacing those of the record read before. When a field
        /// id comes twice, the later value is the one looked up by id.
        /// </summary>
        public StatusCode Initialize(FieldData fieldData)
        {
            _fields.Clear();
            _fieldsById.Clear();
            if (fieldData == null)
            {
                return StatusCode.Failure;
            }

            foreach (var field in fieldData.Fields)
            {
                _fields.Add(field);
                _fieldsById[field.FieldId] = field;
            }
            return StatusCode.Success;
        }

        public bool IsFieldPresent(int fieldId)
        {
            return _fieldsById.ContainsKey(fieldId);
        }

        /// <summary>
        /// The field with this id, or null when the record has none.
        /// </summary>
        public Field GetField(int fieldId)
        {
            Field field;
            return _fieldsById.TryGetValue(fieldId, out field) ? field : null;
        }

        public int GetNumberOfFields()
        {
            return _fields.Count;
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return _fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// One field of a record. FieldType is the value, null when the field is undefined.
        /// </summary>
        public class Field
        {
            internal Field(int fieldId, FieldType value, uint rules)
            {
                FieldId = fieldId;
                FieldType = value;
                Rules = rules;
                FieldStatus = value != null ? FieldingStatus.FIELDING_OK : FieldingStatus.FIELDING_UNDEFINED;
            }

            public int FieldId { get; private set; }

            public FieldingStatus FieldStatus { get; private set; }

            public FieldType FieldType { get; private set; }

            public uint Rules { get; private set; }
        }
    }
}
