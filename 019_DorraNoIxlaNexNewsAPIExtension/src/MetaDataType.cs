namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// How much metadata to return with headlines.
    /// </summary>
    public enum MetaDataType
    {
        MT_NONE = 0,
        MT_SYMBOLS_AND_CODES = 1,
        MT_SYMBOLS = 2,
        MT_CODES_ONLY = 3,
        // full metadata is symbols and codes
        FULL_METADATA = MT_SYMBOLS_AND_CODES
    }
}
