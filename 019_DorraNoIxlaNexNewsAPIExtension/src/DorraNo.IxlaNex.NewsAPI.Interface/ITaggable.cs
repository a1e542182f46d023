namespace DorraNo.IxlaNex.NewsAPI.Interface
{
    /// <summary>
    /// An object that carries user data for its owner; the library never reads it.
    /// </summary>
    public interface ITaggable
    {
        object Tag { get; set; }
    }
}
