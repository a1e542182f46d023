namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data
{
    using System;
    
    /// <summary>
    /// Represents the DataColumn
    /// </summary>
    public class DataColumn
    {
        /// <summary>
        /// Initializes a new instance of the DataColumn class
        /// </summary>
        public DataColumn()
        {
            // Defaulting to object keeps DataType non-null, because TypeSignature hashes it for
            // every column.
            this.DataType = typeof(object);
        }

        /// <summary>
        /// Gets or sets the DataType
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// Gets or sets the ColumnName
        /// </summary>
        public string ColumnName { get; set; }
    }
}
