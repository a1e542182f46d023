using System;
using ANEAPINews = DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
  /// <summary>
  /// Wraps one service story read. The content is delivered through StoryCompleted.
  /// </summary>
  class StoryStreamingImp : IStory, IDisposable
  {
    #region Member Variables
    /// <summary>
    /// Reference to IxlaNex API implementation.  Logic of the streaming
    /// interface model is often implemented in the underlying API.
    /// This is used to follow the same implementation style of the rest
    /// of the NewsAPI.
    /// </summary>
    ANEAPINews.IStoryRead m_StoryRead;

    /// <summary>
    /// Event triggered when story content is ready
    /// </summary>
    public event EventHandler<StoryCompletedEventArgs> StoryCompleted;

    /// <summary>
    /// Dispose flag
    /// </summary>
    bool m_Disposed = false;
    #endregion

    #region Constructor/Dispose
    internal StoryStreamingImp(ANEAPINews.IStoryRead storyread)
    {
      m_StoryRead = storyread;
      m_StoryRead.Tag = this;
      m_StoryRead.Completed += new EventHandler<ANEAPINews.StoryReadCompletedEventArgs>(m_StoryRead_Completed);
    }

    /// <summary>
    /// Cancelled comes before the error flag in this constructor, unlike in the search wrappers.
    /// The message is empty when there is no error, and the content and user token pass through.
    /// </summary>
    void m_StoryRead_Completed(object sender, ANEAPINews.StoryReadCompletedEventArgs e)
    {
      if (StoryCompleted != null)
      {
        bool hasError = (e.Error != null);
        string message = "";
        if (hasError) message = e.Error.Message;
        StoryCompletedEventArgs eventArgs = new StoryCompletedEventArgs(e.Cancelled,
          hasError, message, e.Content, e.UserToken);
 
        StoryCompleted(this, eventArgs);
      }
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    ~StoryStreamingImp()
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
          // The handler and the back-reference are removed before the wrapped read is disposed.
          // This wrapper owns that read.
          m_StoryRead.Completed -= new EventHandler<ANEAPINews.StoryReadCompletedEventArgs>(m_StoryRead_Completed);
          m_StoryRead.Tag = null;
          m_StoryRead.Dispose();
          m_StoryRead = null;
        }
        m_Disposed = true;
      }
    }
    #endregion

    #region IStory Implementation
    /// <summary>
    /// Updates the story resource ID to return
    /// </summary>
    public string ResourceID
    {
      get { return m_StoryRead.ResourceID; }
      set { m_StoryRead.ResourceID = value; }
    }

    /// <summary>
    /// Updates the stylesheet to use on the story resource ID
    /// </summary>
    public string StyleSheet
    {
      get { return m_StoryRead.StyleSheet; }
      set { m_StoryRead.StyleSheet = value; }
    }

    /// <summary>
    /// Instructs the server to return the text for the full story chain
    /// matching the specified Resource ID.
    /// </summary>
    public bool ShowChain
    {
      get { return m_StoryRead.ShowChain; }
      set { m_StoryRead.ShowChain = value; }
    }



    /// <summary>
    /// Read the story.  When the story is ready the StoryCompleted event is triggered.
    /// </summary>
    /// <param name="rid">resourceid of story</param>
    /// <param name="userToken">Identifier for the request</param>
    /// <returns>true/false value indicating successful submit</returns>
    public bool ReadStoryAsync(string rid, object userToken)
    {
      // The id is stored on the wrapped read before the start, replacing any earlier ResourceID.
      // StyleSheet and ShowChain keep whatever values were set.
      ResourceID = rid;
      // Always returns true. The content arrives through StoryCompleted.
      m_StoryRead.StartReadAsync(userToken);
      return true;
    }

    /// <summary>
    /// Allows sync'ed cancels
    /// </summary>
    public void CancelRead()
    {
      m_StoryRead.Cancel();
    }
    /// <summary>
    /// Enables data object to track editor data.
    /// </summary>
    public object Tag { get; set; }
    #endregion

  }
}
