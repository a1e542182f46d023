/*
 * Public, read-only result of a story read, handed to client handlers. It holds an error, a
 * cancellation flag, or a piece of story content for the requested resource ID, with Begin and End
 * flags marking the first and last pieces. The constructor is internal, so only this library
 * creates instances. The token the caller supplied is returned unchanged in UserToken.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// This class conveys the event info when user invokes ReceiveStory and the story is received
	/// successfully or encounters error or is cancelled by user.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "This is how Microsoft defines customized event args class")]
	public class StoryReadCompletedEventArgs : EventArgs
	{
		private Exception m_Error;
		private bool m_Cancelled;
		private string m_Content;
		private string m_ResourceID;
		private Object m_UserToken;
		private bool m_Begin;
		private bool m_End;

		internal StoryReadCompletedEventArgs(Exception error, bool cancelled, string content, string resourceID, bool begin, bool end, Object usertoken)
		{
			// Every value is stored once here and afterwards only read, so one instance can be
			// handed to several handlers without changing.
			m_Error = error;
			m_Cancelled = cancelled;
			m_Content = content;
			m_ResourceID = resourceID;
			m_UserToken = usertoken;
			m_Begin = begin;
			m_End = end;
		}
		/// <summary>
		/// This property tells client if there is any error.
		/// </summary>
		public Exception Error
		{
			// No check ties Error, Cancelled and Content together; each getter returns exactly
			// what the constructor was given, null included.
			get { return m_Error; }
		}

		/// <summary>
		/// This property tells client if the operation is cancelled.
		/// </summary>
		public bool Cancelled
		{
			get { return m_Cancelled; }
		}

		/// <summary>
		/// This property returns the story content received from IxlaNex server.
		/// </summary>
		public string Content
		{
			get { return m_Content; }
		}
		/// <summary>
		/// This property returns the resource id requested.
		/// </summary>
		public string ResourceID
		{
			get { return m_ResourceID; }
		}
		/// <summary>
		/// This property tells client if this is the beginning of the content.
		/// </summary>
		public bool Begin
		{
			get { return m_Begin; }
		}
		/// <summary>
		/// This property tells client if this is the end of the content.
		/// </summary>
		public bool End
		{
			get { return m_End; }
		}
		/// <summary>
		/// This property returns an application-provided token value that was specified in the call,
		/// if any.
		/// </summary>
		public Object UserToken
		{
			get { return m_UserToken; }
		}
	}
}
