/*
 * Configures and runs a paged asynchronous headline search. The time window is one of all history,
 * a from-to range, before a time or since a time, each with an Is flag to read it back. Other
 * settings cover the headline cap, chain heads, suppression options, metadata, wires, the filter
 * string and a count of today's items. StartSearchAsync begins a search and StartNextPageAsyn asks
 * for the following page, and both report through SearchCompleted.
 */
using System;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface ISearch : System.IDisposable
    {
        bool ReturnTodaysCount
        {
            get;
            set;
        }

        uint HeadlineLimit
        {
            get;
            set;
        }

        void ResetToAllHistory();

        bool IsAllHistory
        {
            get;
        }

        void Range(System.DateTime from, System.DateTime to);

        bool IsInRange
        {
            get;
        }

        bool GetRange(out System.DateTime from, out System.DateTime to);

        System.DateTime Before
        {
            set;
            get;
        }

        bool IsBefore
        {
            get;
        }

        System.DateTime Since
        {
            set;
            get;
        }

        bool IsSince
        {
            get;
        }

        bool ShowChainHeadOnly
        {
            get;
            set;
        }

        bool SuppressHLineOnly
        {
            get;
            set;
        }

        bool SuppressTempStories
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

        uint IntersetLevel
        {
            get;
            set;
        }

        string FilterString
        {
            get;
            set;
        }

        bool IsNextPageAvailable
        {
            get;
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

        /// <summary>
        /// Pairs with IsNextPageAvailable, which the completion args also carry.
        /// </summary>
        bool StartNextPageAsyn(object userToken);

        event System.EventHandler<SearchCompletedEventArgs> SearchCompleted;
    }
}
