/*
 * Stores the filter string length limit given at construction. The limit cannot change afterwards.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class ServerInfoImp : IServerInfo
    {
        public ServerInfoImp(uint maxlength)
        {
            FilterStringLengthLimit = maxlength;
        }

        public uint FilterStringLengthLimit
        {
            get;
            private set;
        }

    }
}
