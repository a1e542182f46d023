using System;
using System.Collections.Generic;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
  #region UpdateCompletedEventArgs
  /// <summary>
  /// Event arguments for the update completed event.
  /// </summary>
  public class UpdateCompletedEventArgs : EventArgs
  {
    private Exception m_Error;
    private string m_UID;
    private object m_UserToken;

    internal UpdateCompletedEventArgs(Exception error, string uid, object usertoken)
    {
      m_Error = error;
      m_UID = uid;
      m_UserToken = usertoken;
    }

    /// <summary>
    /// The exception thrown in the background thread by the update method is stored here.
    /// This property will be null if no exception was thrown.
    /// </summary>
    public Exception Error
    {
      get { return m_Error; }
    }

    /// <summary>
    /// The user generated UID parameter in the RefreshHeadlinesAsync method
    /// is stored here.
    /// </summary>
    public string UID
    {
      get { return m_UID; }
    }

    /// <summary>
    /// This property will contains the user-supplied state object passed to the RefreshHeadlinesAsync method.
    /// </summary>
    public object UserToken
    {
      get { return m_UserToken; }
    }
  }
  #endregion

  #region SuspendCompletedEventArgs
  /// <summary>
  /// Event arguments for the suspend completed event.
  /// </summary>
  public class SuspendCompletedEventArgs : EventArgs
  {
    private Exception m_Error;
    private string m_UID;
    private object m_UserToken;

    internal SuspendCompletedEventArgs(Exception error, string uid, object usertoken)
    {
      m_Error = error;
      m_UID = uid;
      m_UserToken = usertoken;
    }

    /// <summary>
    /// The exception thrown in the background thread by the suspend method is stored here.
    /// This property will be null if no exception was thrown.
    /// </summary>
    public Exception Error
    {
      get { return m_Error; }
    }

    /// <summary>
    /// The user generated UID parameter is stored here.
    /// </summary>
    public string UID
    {
      get { return m_UID; }
    }

    /// <summary>
    /// This property will contains the user-supplied state object.
    /// </summary>
    public object UserToken
    {
      get { return m_UserToken; }
    }
  }
  #endregion

  #region AlertEventArgs
  /// <summary>
  /// Event arguments for the alert received event.
  /// </summary>
  public class AlertEventArgs : EventArgs
  {
    private List<IHeadline> m_Headlines;
    private Exception m_Error;
    private string m_UID;
    private object m_UserToken;

    /// <summary>
    /// Headlines is null when an error is reported; callers should check Error before reading it.
    /// </summary>
    internal AlertEventArgs(List<IHeadline> hls, Exception error, string uid, object usertoken)
    {
      m_Headlines = hls;
      m_Error = error;
      m_UID = uid;
      m_UserToken = usertoken;
    }

    /// <summary>
    /// The headline(s) arriving in the alert - may be null
    /// if an error occurred.
    /// </summary>
    public List<IHeadline> Headlines
    {
      get { return m_Headlines; }
    }

    /// <summary>
    /// The exception thrown in the background thread by the update method is stored here.
    /// This property will be null if no exception was thrown.
    /// </summary>
    public Exception Error
    {
      get { return m_Error; }
    }

    /// <summary>
    /// The user generated UID parameter in the RefreshHeadlinesAsync method
    /// is stored here.
    /// </summary>
    public string UID
    {
      get { return m_UID; }
    }

    /// <summary>
    /// This property will contains the user-supplied state object passed to the RefreshHeadlinesAsync method.
    /// </summary>
    public object UserToken
    {
      get { return m_UserToken; }
    }
  }
  #endregion


    /// <summary>
    /// Request message for top stories: the query text is sent verbatim as the payload, addressed
    /// by account number to the news UDP port.
    /// </summary>
    internal class TopStoriesMessage : IMessageElement
    {
        private string m_Query;
        private IAccountNumber m_AccountNumb;

        public TopStoriesMessage(IAccountNumber acctNumber, string query)
        {
            m_AccountNumb = acctNumber;
            m_Query = query;
        }

        private string Command
        {
            get { return m_Query; }
        }


        #region IMessageElement Members

        public int AccountNumb
        {
            // Reads through the stored account object on each call, so a null account passed to
            // the constructor only fails here, not at construction.
            get { return m_AccountNumb.AccountNumber; }
        }
        public QuipHeader.QuipPort Port
        {
            get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; }
        }
        public byte HeaderCommand
        {
            // Zero header command and no special flag; the request is told apart by port and
            // payload alone.
            get { return 0; }
        }
        public bool SpecialFlag
        {
            get { return false; }
        }
        public byte[] Payload
        {
            get
            {
                // Encoded fresh on each read, so callers get a new array each time. A null query
                // makes GetBytes throw ArgumentNullException.
                return System.Text.Encoding.UTF8.GetBytes(Command);
            }
        }
        public int ChannelID
        {
            // Setter has no effect; the assigned channel is discarded and this message keeps no
            // channel state.
            set { }
        }

        #endregion
    }


  public sealed class APIInfo
  {
    /// <summary>
    /// Private constructor so the class is used only through its static members.
    /// </summary>
    private APIInfo() { }

    /// <summary>
    /// The version number of the current IxlaNex API.
    /// </summary>
    public static string Version
    {
      get
      {
        string version = string.Empty;
        // FullName is comma-separated as "Name, Version=x.y.z.w, Culture=..., PublicKeyToken=...",
        // so each part is trimmed before matching because every token after the first begins with
        // a space.
        string[] parts = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' });
        string versionPrefix = "Version=";
        foreach (string part in parts)
        {
          string p = part.Trim();
          if (p.StartsWith(versionPrefix))
          {
            version = p.Remove(0, versionPrefix.Length);
            break;
          }
        }
        return version;
      }
    }

    /// <summary>
    /// The name of the current IxlaNex API (will always be "DorraNo.IxlaNex.API.News")
    /// </summary>
    public static string Name
    {
      get
      {
        string[] parts = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' });
        // The simple assembly name is always the first comma-separated token of FullName, so no
        // search is needed here.
        return parts[0];
      }
    }

    /// <summary>
    /// The compnay name of the current IxlaNex API (will always be "DorraNo")
    /// </summary>
    public static string CompanyName
    {
      get
      {
        // Indexing [0] below throws IndexOutOfRangeException when the assembly carries no
        // AssemblyCompanyAttribute, so that attribute must stay in the assembly info.
        object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
        return ((System.Reflection.AssemblyCompanyAttribute)attributes[0]).Company;
      }
    }
  }

  /// <summary>
  /// Carries one measured ping round-trip time; visible only inside this library.
  /// </summary>
  internal class PingTimeEventArgs : EventArgs
  {
    private TimeSpan m_Elapsed;

    internal PingTimeEventArgs(TimeSpan elapsed)
    {
      m_Elapsed = elapsed;
    }

    internal TimeSpan Elapsed
    {
      get { return m_Elapsed; }
    }
  }
}
