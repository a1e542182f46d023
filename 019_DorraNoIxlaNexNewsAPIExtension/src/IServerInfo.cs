/*
 * Exposes a filter string length limit, set once in ServerInfoImp.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IServerInfo
    {
        uint FilterStringLengthLimit
        {
            get;
        }

    }
}
