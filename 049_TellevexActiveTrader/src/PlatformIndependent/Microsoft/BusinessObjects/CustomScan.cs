/*
 * Holds one saved market scan: a name, a description and a list of field filters. Each field keeps
 * its order, sort order, optional minimum and maximum bounds, type, parameter name and field ID,
 * all set only through its constructor.
 */
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Holds all the Market Scan data
    /// </summary>
    public class CustomScan
    {
        #region PublicData
        public CustomScan(string name, string description)
        {
            Name = name;
            Description = description;
            // The list starts empty so callers can add fields without a null check. The private
            // setter stops the list from being replaced, but its contents can still be changed.
            ScanFieldList = new List<CustomScanField>();
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public List<CustomScanField> ScanFieldList { get; private set; }

        #endregion


        #region Embedded Classes

        public class CustomScanField
        {
            /// <summary>
            /// The minimum and maximum are nullable so a missing bound stays distinct from zero.
            /// Note that minValue is the third argument and maxValue the last, so positional calls
            /// must keep that order.
            /// </summary>
            public CustomScanField(string order, string sortOrder, double? minValue, string typeValue, string paramName, string fieldID, double? maxValue)
            {
                Order = order;
                SortOrder = sortOrder;
                MinValue = minValue;
                TypeValue = typeValue;
                ParamName = paramName;
                FieldID = fieldID;
                MaxValue = maxValue;
            }

            public string Order { get; private set; }
            public string SortOrder { get; private set; }
            public double? MinValue { get; private set; }
            public string TypeValue { get; private set; }
            public string ParamName { get; private set; }
            public string FieldID { get; private set; }
            public double? MaxValue { get; private set; }
        }

        #endregion

    }
}
