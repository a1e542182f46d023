using System;
using ANEAPINews = DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
  /// <summary>
  /// Wraps one service alert behind IStreaming. Settings and calls pass straight through to the
  /// wrapped alert. The service's completion events are raised again as this layer's event
  /// arguments, with this wrapper as sender.
  /// </summary>
  class AlertStreamingImp : IStreaming, IDisposable
  {
    #region Member Variables

    /// <summary>
    /// Reference to IxlaNex API implementation.  Logic of the streaming
    /// interface model is often implemented in the underlying API.
    /// This is used to follow the same implementation style of the rest
    /// of the NewsAPI.
    /// </summary>
    ANEAPINews.IAlert m_Alert;

    /// <summary>
    /// Event fired when streaming is ready
    /// </summary>
    public event EventHandler<StreamingEventArgs> StreamingReady;

    /// <summary>
    /// Event fired when delete is completed
    /// </summary>
    public event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;

    /// <summary>
    /// Event fired when update is completed
    /// </summary>
    public event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;

    /// <summary>
    /// Dispose flag
    /// </summary>
    bool m_Disposed = false;
    #endregion

    #region Constructor/Dispose
    internal AlertStreamingImp(ANEAPINews.IAlert alert)
    {
      m_Alert = alert;
      // The wrapped alert's Tag points back at this wrapper until Dispose, or a reported delete,
      // clears it. The wrapper's own Tag property is a separate value.
      m_Alert.Tag = this;
      // These three handlers are the only route by which results reach subscribers, and Dispose
      // removes all three.
      m_Alert.AlertReady += new EventHandler<ANEAPINews.AlertEventArgs>(m_Alert_AlertReady);
      m_Alert.DeleteCompleted += new EventHandler<ANEAPINews.DeleteCompletedEventArgs>(m_Alert_DeleteCompleted);
      m_Alert.UpdateCompleted += new EventHandler<ANEAPINews.UpdateCompletedEventArgs>(m_Alert_UpdateCompleted);
    }

    /// <summary>
    /// No error gives a false error flag and an empty message; otherwise the error's Message is
    /// used. The user token and UID pass through unchanged.
    /// </summary>
    void m_Alert_UpdateCompleted(object sender, ANEAPINews.UpdateCompletedEventArgs e)
    {
      // Nothing is built or raised when no one is subscribed.
      if (UpdateCompleted != null)
      {
        UpdateCompletedEventArgs eventArgs = null;
        if (e.Error == null)
          eventArgs = new UpdateCompletedEventArgs(false, "", e.UserToken, e.UID);
        else
          eventArgs = new UpdateCompletedEventArgs(true, e.Error.Message, e.UserToken, e.UID);
        UpdateCompleted(this, eventArgs);
      }
    }

    void m_Alert_DeleteCompleted(object sender, ANEAPINews.DeleteCompletedEventArgs e)
    {
      if (DeleteCompleted != null)
      {
        DeleteCompletedEventArgs eventArgs = null;
        if (e.Error == null)
          eventArgs = new DeleteCompletedEventArgs(false, "", e.UserToken, e.UID);
        else
          eventArgs = new DeleteCompletedEventArgs(true, e.Error.Message, e.UserToken, e.UID);
        DeleteCompleted(this, eventArgs);
        // Once the delete has been reported, the wrapped alert no longer refers back to this
        // wrapper.
        m_Alert.Tag = null;
      }
    }

    /// <summary>
    /// Headlines are wrapped in both branches, so the service must supply a non-null list even when
    /// Error is set. Enumerating a null list throws.
    /// </summary>
    void m_Alert_AlertReady(object sender, ANEAPINews.AlertEventArgs e)
    {
      if (StreamingReady != null)
      {
        StreamingEventArgs eventArgs = null;
        if (e.Error == null)
          eventArgs = new StreamingEventArgs(HeadlineStreamingImp.Create(e.Headlines), e.UserToken, e.UID);
        else
          eventArgs = new StreamingEventArgs(HeadlineStreamingImp.Create(e.Headlines), true, e.Error.Message, e.UserToken, e.UID);
        StreamingReady(this, eventArgs);
      }
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    ~AlertStreamingImp()
    {
      // Finalizer path: only the flag is set, because the wrapped alert may already have been
      // finalized.
      Dispose(false);
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // After an explicit dispose the finalizer has nothing left to do.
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
          m_Alert.Tag = null;
          // A new delegate still removes the handler, because delegates compare equal when their
          // target and method match.
          m_Alert.AlertReady -= new EventHandler<ANEAPINews.AlertEventArgs>(m_Alert_AlertReady);
          m_Alert.DeleteCompleted -= new EventHandler<ANEAPINews.DeleteCompletedEventArgs>(m_Alert_DeleteCompleted);
          m_Alert.UpdateCompleted -= new EventHandler<ANEAPINews.UpdateCompletedEventArgs>(m_Alert_UpdateCompleted);
          // From here on, any member that reaches the wrapped alert throws NullReferenceException.
          m_Alert = null;
        }
        m_Disposed = true;
      }
    }
    #endregion

    #region IStreaming Implementation

    /// <summary>
    /// Adds codes to be included in search results
    /// </summary>
    /// <param name="wireCodes">Space delimted list of codes to include</param>
    public void IncludeWires(string wireCodes)
    {
      m_Alert.IncludeWireCodes(wireCodes);
    }

    /// <summary>
    /// Adds codes to be excluded from search results
    /// </summary>
    /// <param name="wireCodes">Space delimted list of codes to be excluded</param>
    public void ExcludeWires(string wireCodes)
    {
      m_Alert.ExcludeWireCodes(wireCodes);
    }

    /// <summary>
    /// Inquires if Include or Exclude is set
    /// </summary>
    public bool Include
    {
      get { return m_Alert.Include; }
    }

    /// <summary>
    /// Returns a space delimited list of codes that has
    /// been set for either inclusion or exclusion
    /// </summary>
    public string Wires
    {
      get { return m_Alert.WireCodes; }
    }

    /// <summary>
    /// When set to true, editor class recall is enabled
    /// </summary>
    public bool BackFillEnabled
    {
      get { return m_Alert.BackFillEnabled;}
      set { m_Alert.BackFillEnabled = value;}
    }

    /// <summary>
    /// From ixlanex programming guide:<br></br>
    /// When set to true, query will return all topics. When set to
    /// false, query will return all topics but EDIT-ONLY.
    /// Note that this field is deprecated. We recommend that you use Editor Only topics to prevent a user from adding an EDIT-ONLY topic to your profile.
    /// </summary>
    public bool ShowAll
    {
      get { return m_Alert.ShowAll;}
      set { m_Alert.ShowAll = value;}
    }

    /// <summary>
    /// Relates to Editor Tags. </summary>
    /// <remarks>From Wire Services Online Access via IxlaNex, API 3.1.1, page 62:
    /// Only headlines containing H-lines will be returned.
    /// This option overrides instructions by the provider to
    /// return all content. If the query or search
    /// contains wire codes that exclude retrieval of tagged content,
    /// no headlines will be returned.
    /// </remarks>
    public bool HLineTagOnly
    {
      get { return m_Alert.HLineTagOnly;}
      set { m_Alert.HLineTagOnly = value;}
    }

    /// <summary>
    /// Relates to Editor Tags. </summary>
    /// <remarks>From Wire Services Online Access via IxlaNex, API 3.1.1, page 62:
    /// When Hlinetagsonly is set to False, suppresses
    /// retrieval of headlines or stories from providers
    /// that tag content.
    /// </remarks>
    public bool SuppressHLineOnly
    {
      get { return m_Alert.SuppressHLineOnly;}
      set { m_Alert.SuppressHLineOnly = value;}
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
      get { return m_Alert.SuppressTempStories; }
      set { m_Alert.SuppressTempStories = value; }
    }

    /// <summary>
    /// Gets or sets the meta data type used in an alert. 
    /// </summary>
    public MetaDataType MetaDataType
    {
      get { return (MetaDataType)m_Alert.MetaData; }
      set { m_Alert.MetaData = (ANEAPINews.MetaDataType)value; }
    }

    /// <summary>
    /// From Wire Services Online Access via IxlaNex, API 3.1.1, page 63:
    /// An interest level allows the return of a subset of headlines, altering the richness of the returned set of
    /// headlines. An interest level is a value of 1 to 5 where one
    /// indicates the least returned stories.
    /// </summary>
    public uint IntersetLevel
    {
      get { return m_Alert.IntersetLevel; }
      set { m_Alert.IntersetLevel = value; }
    }

    /// <summary>
    /// From Wire Services Online Access via IxlaNex, API 3.1.1, page 63:
    /// Stories containing this string of characters will be filtered out.
    /// </summary>
    public string FilterString
    {
      get { return m_Alert.FilterString; }
      set { m_Alert.FilterString = value; }
    }
    /// <summary>
    /// Gets or sets the unique ID of the Alert
    /// </summary>
    public string UID
    {
      get { return m_Alert.UID; }
      set { m_Alert.UID = value; }
    }
    /// <summary>
    /// Starts an asynchronous submit
    /// </summary>
    /// <param name="userToken">Identifier for the request</param>
    /// <returns>true/false value indicating whether operation was successfull</returns>
    public bool SubmitAsync(object userToken)
    {
      // Always returns true. The service's outcome, including any error, arrives later through
      // StreamingReady.
      m_Alert.StartStreamingAsync(userToken);
      return true;
    }
    /// <summary>
    /// Enables data object to track editor data.
    /// </summary>
    public object Tag { get; set; }

    /// <summary>
    /// Stops streaming and deletes alert from the server
    /// </summary>
    /// <param name="userToken">Unique identifier for the request</param>
    /// <returns>true/false indicating success/failure</returns>
    public bool DeleteAsync(object userToken)
    {
      // Streaming stops first, then the delete request goes out. The result is reported through
      // DeleteCompleted.
      m_Alert.StopStreaming();
      m_Alert.DeleteAsync(userToken);
      return true;
    }

    /// <summary>
    /// Update the alert on the server
    /// </summary>
    /// <param name="userToken">Unique identifier for the request</param>
    /// <returns>true/false indicating success/failure</returns>
    public bool UpdateAsync(object userToken)
    {
      // Always returns true. The result, including any error, is reported through UpdateCompleted.
      m_Alert.UpdateAsync(userToken);
      return true;
    }
    #endregion
  }
}
