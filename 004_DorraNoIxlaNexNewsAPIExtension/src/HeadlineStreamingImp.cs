using System;
using System.Collections.Generic;
using ANEAPINews = DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
  /// <summary>
  /// Read-only view over one service headline. Every property reads through to the wrapped headline
  /// on each call; only Tag is held by the wrapper itself.
  /// </summary>
  class HeadlineStreamingImp : IHeadline
  {

    /// <summary>
    /// Member reference to headline
    /// </summary>
    ANEAPINews.IHeadline m_Headline;

    internal HeadlineStreamingImp(ANEAPINews.IHeadline hl)
    {
      m_Headline = hl;
    }

    #region IHeadline Implementation
    /// <summary>
    /// Identifier the headline object uses to support data retrieval of the associated story 
    /// </summary>
    public string ResourceID
    {
      get { return m_Headline.ResourceID;}
    }
    /// <summary>
    /// Time and date which stories are listed (local client's time)
    /// </summary>
    public DateTime DisplayDateTime
    {
      get { return m_Headline.DisplayDateTime; }
    }
    /// <summary>
    /// Time and date the story was published (provider issued date)
    /// </summary>
    public DateTime PublishedDateTime
    {
      get { return m_Headline.PublishedDateTime; }
    }
    /// <summary>
    /// Headline text
    /// </summary>
    public string HeadlineText
    {
      get { return m_Headline.HeadlineText; }
    }
    /// <summary>
    /// Expanded headline text
    /// </summary>
    public string Synopsis
    {
      get { return m_Headline.Synopsis; }
    }
    /// <summary>
    /// List of associated Reuters ticker codes
    /// </summary>
    /// <remarks>This value should be interpreted according to whether or not headline
    /// has multiple ticker symbols</remarks>
    public string TickerSymbols
    {
      get { return m_Headline.TickerSymbols; }
    }
    /// <summary>
    /// Gets a flag indicating whether item contains multiple symbols
    /// </summary>
    public bool MultipleTickerSymbols
    {
      get { return m_Headline.MultipleTickerSymbols; }
    }

    /// <summary>
    /// List of associated ticker codes
    /// </summary>
    /// <param name="exchangetickers">Passed in collection to be populated with 
    /// ticker symbols (eg. /NYSE C) </param>
    /// <returns>Returns the count of symbols retrieved</returns>
    public uint TickerSymbolList(List<string> exchangetickers)
    {
      // The caller's list is cleared first, so its earlier contents are lost, and a null list
      // throws. The return value is the resulting count; for example, three symbols give 3.
      exchangetickers.Clear();
      exchangetickers.AddRange(m_Headline.TickerSymbolList);
      return (uint)exchangetickers.Count;
    }
    /// <summary>
    /// List of associated proprietary story codes
    /// </summary>
    /// <remarks>This value should be interpreted according to whether or not headline
    /// has multiple story codes</remarks>
    public string StoryCodes
    {
      get { return m_Headline.StoryCodes; }
    }
    /// <summary>
    /// List of associated proprietary story codes
    /// </summary>
    /// <param name="codes">Passed in collection to be populated with story codes</param>
    /// <returns>Returns the count of codes retrieved</returns>
    public uint StoryCodeList(List<string> codes)
    {
      // The caller's list is cleared first, and a null list throws. The return value equals the
      // list's new count.
      codes.Clear();
      codes.AddRange(m_Headline.StoryCodeList);
      return (uint)codes.Count;
    }

    /// <summary>
    /// Flag indicating whether headline/story matched on the codes provided
    /// </summary>
    public bool Matched
    {
      get { return m_Headline.Matched; }
    }

    /// <summary>
    /// Flag indicating whether headline/story missed the codes provided
    /// </summary>
    public bool Missed
    {
      get { return m_Headline.Missed; }
    }

    /// <summary>
    /// Provider full name - the feed source.
    /// </summary>
    public string ProvideName
    {
      get { return m_Headline.ProvideName;}
    }
    /// <summary>
    /// Name of exclusive wire service.
    /// </summary>
    public string ServiceName
    {
      get { return m_Headline.ServiceName;}
    }
    /// <summary>
    /// The provider service abbreviation.
    /// </summary>
    public string ProviderSvc
    {
      get { return m_Headline.ProviderSvc;}
    }
    /// <summary>
    /// The provider display wire code. NOTE: this is not the STORY CODE!!
    /// </summary>
    public string DisplayID
    {
      // Exposed as DisplayID but read from the headline's DisplayWireID.
      get { return m_Headline.DisplayWireID;}
    }
       
    /// <summary>
    /// The provider code  - NOTE: this is not the STORY CODE!!
    /// </summary>
    public string ExtDisplayWireID
    {
      get { return m_Headline.ExtDisplayWireID; }
    }

    /// <summary>
    /// Description of the wire service
    /// </summary>
    public string WireDescription
    {
      get { return m_Headline.WireDescription;}
    }

    /// <summary>
    /// A story that has one or more updates will return this as True. 
    /// </summary>
    public bool IsUpdate
    {
      get { return m_Headline.IsUpdate;}
    }

   /// <summary>
   /// The take number assigned to the story.  See the IxlaNex 3.1 Core Schemas
   /// Reference Guide for information about take number.  This is distinguished from IsUpdate;
   /// sometimes a story have a low number that is greater than 1. 
   /// </summary>
    public int AlertTakeNumber
    {
      get { return m_Headline.AlertTakeNumber;}
    }

    /// <summary>
    /// Returns true if the story has not been truncated (when using rule files)
    /// </summary>
    public bool IsCompleteStory
    {
      get { return m_Headline.IsCompleteStory;}
    }
    /// <summary>
    /// Enables data object to track editor data
    /// </summary>
    public object Tag { get; set; }

    #endregion

    #region ICloneable Implementation

    /// <summary>
    /// Makes a shallow copy of the object
    /// </summary>
    /// <returns>Returns a shallow copy of the object</returns>
    public IHeadline Clone()
    {
      // Shallow copy: the clone wraps the same underlying headline and starts with the same Tag
      // reference. Assigning Tag afterwards changes only one of the two.
      return (HeadlineStreamingImp) this.MemberwiseClone();
    }

    #endregion

    /// <summary>
    /// Builds one wrapper per item, in input order. An empty input gives an empty list, and a null
    /// input throws.
    /// </summary>
    public static List<IHeadline> Create(List<ANEAPINews.IHeadline> hl)
    {
      List<IHeadline> headlines = new List<IHeadline>();

      foreach (ANEAPINews.IHeadline h in hl)
      {
        // The wrappers share the service's headline objects rather than copying their data.
        headlines.Add(new HeadlineStreamingImp(h));
      }
      return headlines;
    }
  }
}
