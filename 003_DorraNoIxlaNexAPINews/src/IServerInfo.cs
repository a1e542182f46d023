using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// An interface that gives access to System related information (filter count, time zone, number
    /// of historical days...). It can only be instantiated by GetServerInfo().
    /// </summary>
    public interface IServerInfo
    {
        // the max length of a filter query (default is 128 if unknown)
        int FilterMaxLength { get; }

        // the number of days history archived by IxlaNex
        int HistoricalDepth { get; }

        // retrieve IxlaNex server timezone name (i.e. US/Eastern)
        string ServerTimeZoneName { get; }
        
        // retrieve a list of wires (encapsulated in a IWireInfo object) - wires (services) are parents, 
        // subwires are children
        List<IWireInfo> AllWires { get; }

        // retrieve a list of codes (encapsulated in a ITopicCode object) - code are parents,
        // subcodes are children
        List<ITopicCode> AllCodes { get; }
    }
}
