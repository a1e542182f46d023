namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// MetaData types
    /// </summary>
    public enum MetaDataType
    {
        /// <summary>
        /// no meta-data
        /// </summary>
        MT_NONE = 0,

        /// <summary>
        /// symbols and custom codes are retrieved
        /// </summary>
        MT_SYMBOLS_AND_CODES = 1,

        /// <summary>
        /// only symbol meta-data is retrieved
        /// </summary>
        MT_SYMBOLS_ONLY = 2,

        /// <summary>
        /// only user-defined code meta-data is retrieved
        /// </summary>
        MT_CODES_ONLY = 3
    };

    /// <summary>
    /// internal meta-data type
    /// </summary>
    enum InternalMetaDataType
    {
        /// <summary>
        /// symbol and special code meta-data are retrieved
        /// </summary>
        MT_SYMBOLS_AND_SPECIAL = 7
    }

}
