using System;
using ANEAPINews = DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
  /// <summary>
  /// Wraps one service historical search behind ISearch. The date settings are handed to the
  /// service, which tracks the mode that IsAllHistory, IsInRange, IsBefore and IsSince report.
  /// Results come back through SearchCompleted, with this wrapper as sender.
  /// </summary>
  class SearchStreamingImp : ISearch, IDisposable
  {
    #region Constructor/Dispose

    ANEAPINews.IHistoricalSearch m_Search;

    /// <summary>
    /// Search completed event
    /// </summary>
    public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

    /// <summary>
    /// Dispose flag
    /// </summary>
    bool m_Disposed = false;

    internal SearchStreamingImp(ANEAPINews.IHistoricalSearch search)
    {
      m_Search = search;
      // The wrapped search's Tag points back at this wrapper until Dispose clears it. The
      // wrapper's own Tag property is a separate value.
      m_Search.Tag = this;
      m_Search.Completed += new EventHandler<ANEAPINews.HistoricalSearchCompletedEventArgs>(m_Search_Completed);
    }

    /// <summary>
    /// Error becomes a flag plus its Message, and the message is empty when there is no error.
    /// Cancelled, IsNextPageAvailable, UserToken, Name and TodayCount are copied as they are.
    /// </summary>
    void m_Search_Completed(object sender, ANEAPINews.HistoricalSearchCompletedEventArgs e)
    {
      // Nothing is built or raised when no one is subscribed.
      if (SearchCompleted != null)
      {
        bool hasError = (e.Error != null);
        string message = "";
        if (hasError) message = e.Error.Message;
        // Headlines are wrapped even after an error or a cancel, so the service's list must be
        // non-null.
        SearchCompletedEventArgs eventArgs = new SearchCompletedEventArgs(HeadlineStreamingImp.Create(e.Headlines),
          hasError, e.Cancelled, message, e.IsNextPageAvailable, e.UserToken, e.Name, e.TodayCount);

        SearchCompleted(this, eventArgs);
      }
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    ~SearchStreamingImp()
    {
      // Finalizer path: only the flag is set, because the wrapped search may already have been
      // finalized.
      Dispose(false);
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    /// <param name="disposing">true = Called from the public Dispose;
    /// false = Called from the finalizer</param>
    protected virtual void Dispose(bool disposing)
    {
      // Calls after the first do nothing.
      if (!m_Disposed)
      {
        if (disposing)
        {
          // The handler and the back-reference are removed before the search is disposed, so
          // teardown does not deliver a completion to this wrapper.
          m_Search.Completed -= new EventHandler<ANEAPINews.HistoricalSearchCompletedEventArgs>(m_Search_Completed);
          m_Search.Tag = null;
          // This wrapper owns the wrapped search and disposes it.
          m_Search.Dispose();
          // From here on, any member that reaches the wrapped search throws
          // NullReferenceException.
          m_Search = null;
        }
        m_Disposed = true;
      }
    }
    #endregion

    #region ISearch Implementation
    /// <summary>
    /// Flag to enable return of totals in addition to searching for stories
    /// </summary>
    public bool ReturnTodaysCount 
    {
      get { return m_Search.ReturnTodayCount; }
      set { m_Search.ReturnTodayCount = value; }
    }

    /// <summary>
    /// Limit number of items returned to client.
    /// </summary>
    public UInt32 HeadlineLimit
    {
      get { return m_Search.HeadlineLimit; }
      set { m_Search.HeadlineLimit = value; }
    }

    /// <summary>
    /// From IxlaNex:
    /// Return all history.
    ///     Search results will include all matching headlines in all history
    /// </summary>
    public void ResetToAllHistory()
    {
      m_Search.ResetToAllHistory();
      return;
    }

    /// <summary>
    /// From IxlaNex:
    /// Return all history.
    ///     Search results will include all matching headlines in all history
    /// </summary>
    public bool IsAllHistory
    {
      get { return m_Search.IsAllHistory;}
    }

    /// <summary>
    /// Set the desired date and time range to search
    /// </summary>
    /// <param name="from">Date to start search from</param>
    /// <param name="to">Date to end search at</param>
    public void Range(DateTime from, DateTime to)
    {
      m_Search.Range(from,to);
      return;
    }

    /// <summary>
    /// From IxlaNex:
    /// Returns 'true' if search Mode is 'Range'
    /// </summary>
    public bool IsInRange
    {
      get { return m_Search.IsInRange;}
    }
    /// <summary>
    /// From IxlaNex:
    /// Returns a time and date range
    /// </summary>
    /// <remarks>
    /// Returns 'false' if search Mode is not 'Range'
    /// Upon detecting a 'false' return code, no values will be set for either
    /// the onto reference or the OUT parameter
    /// </remarks>
    /// <param name="from">Date to start search from</param>
    /// <param name="to">Date to end search at</param>
    public bool GetRange(out DateTime from, out DateTime to)
    {
      // The out values come from the service. Rely on them only when the result is true.
      return m_Search.GetRange(out from, out to);
    }

    /// <summary>
    /// From IxlaNex:
    /// All stories until to time and date 
    /// Equal to Since:None
    /// </summary>
    public DateTime Before
    {
      get{ return m_Search.Before;}
      set { m_Search.Before = value;}
    }

    /// <summary>
    /// From IxlaNex:
    /// Returns 'true' if search Mode is 'Before'
    /// </summary>
    public bool IsBefore
    {
      get { return m_Search.IsBefore;}
    }

    /// <summary>
    /// From IxlaNex:
    /// All stories from time and date. Equivalent to Before:None
    /// </summary>
    public DateTime Since
    {
      get{ return m_Search.Since;}
      set { m_Search.Since = value;}
    }

    /// <summary>
    /// From IxlaNex:
    /// Returns 'true' if search Mode is 'Since'
    /// </summary>
    public bool IsSince
    {
      get{ return m_Search.IsSince;}
    }

    /// <summary>
    /// The codes are what suppresses HLine only topics from being
    /// returned in search results. If set to true, this allows the
    /// editors to suppress temporary content in search results.
    /// </summary>
    public bool ShowChainHeadOnly
    {
      get { return m_Search.ShowChainHeadOnly; }
      set { m_Search.ShowChainHeadOnly = value; }
    }

    /// <summary>
    /// Relates to Editor Tags. </summary>
    /// <remarks>From Wire Services Online Access via IxlaNex, API 3.1.1, page 62:
    /// If set to true, only headlines containing
    /// H-lines will be returned. This option
    /// overrides instructions by the provider to
    /// return all content. If the query or search 
    /// contains wire codes that exclude retrieval of tagged content,
    /// no headlines will be returned.
    /// </remarks>
    public bool SuppressHLineOnly
    {
      get { return m_Search.SuppressHLineOnly; }
      set { m_Search.SuppressHLineOnly = value; }
    }

    /// <summary>
    /// From Wire Services Online Access via IxlaNex, API 3.1.1, page 63:
    /// When True, suppresses temporary or updated versions of stories
    /// (stories coded as FLASH, UPDATE, or BULLETIN).
    /// Only the most recent version of the story is included in
    /// the search results. When False, all
    /// versions of all stories matching the search criteria are
    /// included in search results.
    /// </summary>
    public bool SuppressTempStories
    {
      get { return m_Search.SuppressTempStories; }
      set { m_Search.SuppressTempStories = value; }
    }

    /// <summary>
    /// Gets or sets the meta data type used in an alert. 
    /// </summary>
    public MetaDataType MetaDataType
    {
      get { return (MetaDataType)m_Search.MetaData; }
      set { m_Search.MetaData = (ANEAPINews.MetaDataType)value; }
    }

    /// <summary>
    /// Adds codes that should be included in the search results
    /// </summary>
    /// <param name="wireCodes">Space delimited list of codes to include</param>
    public void IncludeWires(string wireCodes)
    {
      m_Search.IncludeWireCodes(wireCodes);
    }

    /// <summary>
    /// Adds codes that should be excluded in the search results
    /// </summary>
    /// <param name="wireCodes">Space delimited list of codes to exclude</param>
    public void ExcludeWires(string wireCodes)
    {
      m_Search.ExcludeWireCodes(wireCodes);
    }

    /// <summary>
    /// Inquires if Include or Exclude is set
    /// </summary>
    public bool Include
    {
      get { return m_Search.Include;}
    }

    /// <summary>
    /// Returns a space delimited list of codes that has
    /// been set for either inclusion or exclusion
    /// </summary>
    public string Wires
    {
      get { return m_Search.WireCodes;}
    }

    /// <summary>
    /// From Wire Services Online Access via IxlaNex, API 3.1.1, page 63:
    /// An interest level allows the return of a subset of headlines, altering the richness of the returned set of
    /// headlines. An interest level is a value of 1 to 5 where one
    /// indicates the least returned stories.
    /// </summary>
    public UInt32 IntersetLevel
    {
      get { return m_Search.IntersetLevel; }
      set { m_Search.IntersetLevel = value; }
    }

    /// <summary>
    /// From Wire Services Online Access via IxlaNex, API 3.1.1, page 63:
    /// Stories containing this string of characters will be filtered out.
    /// </summary>
    public string FilterString
    {
      get { return m_Search.FilterString; }
      set { m_Search.FilterString = value; }
    }

    /// <summary>
    /// Flag indicating whether search has more pages to retrieve
    /// </summary>
    public bool IsNextPageAvailable
    {
      get { return m_Search.IsNextPageAvailable;}
    }

    /// <summary>
    /// Starts an asynchronous submit
    /// </summary>
    /// <param name="userToken">Identifier for the request</param>
    /// <returns>true/false value indicating whether operation was successfull</returns>
    public bool StartSearchAsync(object userToken)
    {
      // Always returns true. The outcome arrives through SearchCompleted.
      m_Search.StartAsync(userToken);
      return true;
    }

    /// <summary>
    /// Enables data object to track editor data.
    /// </summary>
    public object Tag { get; set; }

    /// <summary>
    /// Starts an asynchronous submit.  This method assumes a search
    /// has already been performed and IsNextPageAvailable
    /// was queried immediately upon search completion
    /// </summary>
    /// <param name="userToken">Identifier for the request</param>
    /// <returns>true/false value indicating whether operation was successfull</returns>
    public bool StartNextPageAsyn(object userToken)
    {
      // IsNextPageAvailable is not checked here, and the method always returns true. The page
      // arrives through SearchCompleted, whose IsNextPageAvailable tells whether yet another page
      // follows.
      m_Search.StartNextPageAsync(userToken);
      return true;
    }

    /// <summary>
    /// Gets or sets the name associated with this search.
    /// </summary>
    public string Name
    {
      get { return m_Search.Name; }
      set { m_Search.Name = value; }
    }

    #endregion
  }
}
