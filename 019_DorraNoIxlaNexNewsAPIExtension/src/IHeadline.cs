/*
 * Describes one news headline: its resource ID, display and publish times, text and synopsis,
 * ticker symbols and story codes, provider and wire details, update and alert-take data, and a
 * caller-owned Tag. Clone returns an IHeadline copy of the item.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IHeadline
    {
        string ResourceID
        {
            get;
        }

        DateTime DisplayDateTime
        {
            get;
        }

        DateTime PublishedDateTime
        {
            get;
        }

        string HeadlineText
        {
            get;
        }

        string Synopsis
        {
            get;
        }

        string TickerSymbols
        {
            get;
        }

        bool MultipleTickerSymbols
        {
            get;
        }

        /// <summary>
        /// Works with a list the caller supplies, alongside the single-string TickerSymbols form.
        /// StoryCodeList pairs with StoryCodes the same way.
        /// </summary>
        uint TickerSymbolList(List<string> exchangetickers);

        string StoryCodes
        {
            get;
        }

        uint StoryCodeList(List<string> codes);

        bool Matched
        {
            get;
        }

        bool Missed
        {
            get;
        }

        string ProvideName
        {
            get;
        }

        string ServiceName
        {
            get;
        }

        string ProviderSvc
        {
            get;
        }

        string DisplayID
        {
            get;
        }

        string ExtDisplayWireID
        {
            get;
        }

        string WireDescription
        {
            get;
        }

        bool IsUpdate
        {
            get;
        }

        int AlertTakeNumber
        {
            get;
        }

        bool IsCompleteStory
        {
            get;
        }

        Object Tag { get; set; }

        IHeadline Clone();
    }
}
