using System;
using ANEAPINews = DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
  /// <summary>
  /// Wraps one service top-stories request. Results are raised again through RetrieveCompleted,
  /// with this wrapper as sender.
  /// </summary>
  class TopStoriesStreamingImp : ITopStories, IDisposable
  {
    #region Member Variables
    /// <summary>
    /// Reference to IxlaNex API implementation.  Logic of the streaming
    /// interface model is often implemented in the underlying API.
    /// This is used to follow the same implementation style of the rest
    /// of the NewsAPI.
    /// </summary>
    ANEAPINews.ITopStories m_TopStories;

    /// <summary>
    /// Event fired when retrieval is completed
    /// </summary>
    public event EventHandler<TopStoriesEventArgs> RetrieveCompleted;

    /// <summary>
    /// Dispose flag
    /// </summary>
    bool m_Disposed = false;
    #endregion

    #region Constructor/Dispose
    internal TopStoriesStreamingImp(ANEAPINews.ITopStories topstories)
    {
      m_TopStories = topstories;
      m_TopStories.Tag = this;
      m_TopStories.Completed += new EventHandler<ANEAPINews.TopStoriesCompletedEventArgs>(OnCompleted);
    }


    /// <summary>
    /// Error becomes a flag plus its Message, empty when there is no error. Cancelled and the user
    /// token pass through. Headlines are wrapped even after an error, so the list must be non-null.
    /// </summary>
    void OnCompleted(object sender, ANEAPINews.TopStoriesCompletedEventArgs e)
    {
      if (RetrieveCompleted != null)
      {
        bool hasError = (e.Error != null);
        string message = "";
        if (hasError) message = e.Error.Message;
        TopStoriesEventArgs eventArgs= new TopStoriesEventArgs(HeadlineStreamingImp.Create(e.Headlines),
          hasError, e.Cancelled, message, e.UserToken);

        RetrieveCompleted(this, eventArgs);
      }

    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    ~TopStoriesStreamingImp()
    {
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
      if (!m_Disposed)
      {
        if (disposing)
        {
          // The handler and the back-reference are removed before the wrapped object is disposed.
          // This wrapper owns that object.
          m_TopStories.Completed -= new EventHandler<ANEAPINews.TopStoriesCompletedEventArgs>(OnCompleted);
          m_TopStories.Tag = null;
          m_TopStories.Dispose();
          m_TopStories = null;
        }
        m_Disposed = true;
      }
    }
    #endregion

    #region ITopStories Implementation
    /// <summary>
    /// Performs topstories
    /// </summary>
    /// <param name="userToken">Identifier for the request</param>
    /// <returns>true/false value indicating successful submit</returns>
    public bool RetrieveAsync(object userToken)
    {
      // Always returns true. The result arrives through RetrieveCompleted.
      m_TopStories.RetrieveAsync(userToken);
      return true;
    }

    /// <summary>
    /// Cancel topstories
    /// </summary>
    public void CancelAsync()
    {
      m_TopStories.Cancel();
    }

    /// <summary>
    /// Enables data object to track editor data.
    /// </summary>
    public object Tag { get; set; }
    #endregion

  }
}
