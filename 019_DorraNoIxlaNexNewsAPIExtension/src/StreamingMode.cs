namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// Transport mode; None is the last value, not zero.
    /// </summary>
    public enum StreamingMode
    {
        Streaming = 0,
        Polling = 1,
        None = 2
    }
}
