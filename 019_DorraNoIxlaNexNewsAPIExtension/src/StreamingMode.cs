namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// Transport mode; None and Failed come last, not zero.
    /// </summary>
    public enum StreamingMode
    {
        Streaming = 0,
        Polling = 1,
        None = 2,
        Failed = 3
    }
}
