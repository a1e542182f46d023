using System.Collections.Generic;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.IxlaNex.NewsAPI.Interface
{
    /// <summary>
    /// What the server reported at login: its limits, the entitled wires and the topic codes.
    /// </summary>
    public interface IServerDetails
    {
        IServerInfo ServerInfo { get; }

        List<IWireInfo> WireSources { get; }

        List<ITopicCode> TopicCodes { get; }

        bool IsValidFilterString(string filterString);
    }
}
