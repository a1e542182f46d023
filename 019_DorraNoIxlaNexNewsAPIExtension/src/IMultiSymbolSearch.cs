/*
 * Configures and runs one asynchronous headline search across several symbols, with a headline
 * cap, days back, metadata level, wire include or exclude list and filter string. StartSearchAsync
 * begins it, and Completed delivers MultiSymbolSearchCompletedEventArgs with the results grouped
 * by key. Include and Wires are read-only and change through IncludeWires and ExcludeWires.
 */
using System;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IMultiSymbolSearch : System.IDisposable
    {
        uint HeadlineLimit
        {
            get;
            set;
        }

        uint DaysBack
        {
            get;
            set;
        }

        MetaDataType MetaDataType
        {
            get;
            set;
        }

        void IncludeWires(string wireCodes);

        void ExcludeWires(string wireCodes);

        bool Include
        {
            get;
        }

        string Wires
        {
            get;
        }

        string FilterString
        {
            get;
            set;
        }

        object Tag
        {
            get;
            set;
        }

        string Name
        {
            set;
            get;
        }

        bool StartSearchAsync(object userToken);

        event System.EventHandler<MultiSymbolSearchCompletedEventArgs> Completed;
    }
}
