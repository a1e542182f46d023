namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data
{
    using System;

    /// <summary>
    /// Represents the DataRow class
    /// </summary>
    public class DataRow
    {
        /// <summary>
        /// DataTable instance
        /// </summary>
        private readonly DataTable _owner;

        /// <summary>
        /// DynamicObject instance
        /// </summary>
        private DynamicObject _rowObject;

        /// <summary>
        /// Initializes a new instance of the DataRow class
        /// </summary>
        /// <param name="owner">DataTable instance</param>
        protected internal DataRow(DataTable owner)
        {
            // The owner's ElementType decides which type every row object is created as.
            this._owner = owner;
        }

        /// <summary>
        /// Gets the RowObject
        /// </summary>
        internal DynamicObject RowObject
        {
            get
            {
                this.EnsureRowObject();
                return this._rowObject;
            }
        }

        /// <summary>
        /// Ensures the DynamicObject
        /// </summary>
        private void EnsureRowObject()
        {
            if (this._rowObject == null)
            {
                // The row object is created lazily, once, through the owner's ElementType
                // parameterless constructor. That type must derive from DynamicObject or the cast
                // throws. Creation is not synchronized.
                this._rowObject = (DynamicObject)Activator.CreateInstance(this._owner.ElementType);
            }
        }

        /// <summary>
        /// Indexer to return the value for the given column
        /// </summary>
        /// <param name="columnName">Property name</param>
        /// <returns>Indexed value</returns>
        public object this[string columnName]
        {
            get
            {
                // Reads and writes both go through RowObject, so the first indexer access of
                // either kind creates the row object.
                return this.RowObject.GetValue<object>(columnName);
            }

            set
            {
                this.RowObject.SetValue<object>(columnName, value);
            }
        }
    }
}
