/*
 * Kinds of change reported in StreamingObjectChangedEventArgs.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public enum StreamingObjectChangedType
    {
        Property = 0,
        Created = 1,
        Deleted = 2
    }
}
