using System;
using System.Collections.Generic;
using System.Text;

namespace DorraNo.IxlaNex.API.News {
	#region SearchMessage
	/// <summary>
	/// Create query message for IxlaNex Search Server
	/// </summary>
	internal class SearchMessage : IMessageElement {
		private string m_SearchQuery;
		private IAccountNumber m_AccountNumb;

		/// <summary>
		/// Neither argument is checked here; a null account number only fails when AccountNumb is
		/// read, and a null query only fails when Payload is read.
		/// </summary>
		public SearchMessage(IAccountNumber acctNumber, string query) {
			m_AccountNumb = acctNumber; m_SearchQuery = query;
		}

		private string Command {
			get { return m_SearchQuery; }
		}

		#region IMessageElement Members

		public int AccountNumb {
			get { return m_AccountNumb.AccountNumber; }
		}

		public QuipHeader.QuipPort Port {
			get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; }
		}

		/// <summary>
		/// A search message always sends a zero header command; the query text alone in the payload
		/// carries the request.
		/// </summary>
		public byte HeaderCommand {
			get { return 0x0; }
		}

		public bool SpecialFlag {
			get { return false; }
		}

		/// <summary>
		/// A new UTF-8 array is built on every read, so a query of "IBM" gives three bytes and an
		/// empty query gives an empty array.
		/// </summary>
		public byte[] Payload {
			get {
				return Encoding.UTF8.GetBytes(Command);
			}
		}

		/// <summary>
		/// A search message has no channel, so the value the context assigns is dropped.
		/// </summary>
		public int ChannelID {
			set { /* do nothing */ }
		}

		#endregion
	}
	#endregion

	#region TopStoriesCompletedEventArgs
	/// <summary>
	/// Holds the outcome of a top-story request; when Error is set or Cancelled is true, Headlines
	/// may not hold a usable list.
	/// </summary>
	public class TopStoriesCompletedEventArgs : EventArgs {
		List<IHeadline> m_Headlines;
		/// <summary>
		/// Exception generated from asynchronous operation
		/// </summary>
		public Exception Error { get { return m_Error; } }
		/// <summary>
		/// User supplied token to identify individual request
		/// </summary>
		public object UserToken { get { return m_UserToken; } }
		/// <summary>
		/// Indicate if the operation canceled
		/// </summary>
		public bool Cancelled { get { return m_Cancelled; } }
		/// <summary>
		/// Headlines returned from the top story server
		/// </summary>
		public List<IHeadline> Headlines { get { return m_Headlines; } }
		/// <summary>
		/// The list is stored as given, not copied, so changes made later by the caller show
		/// through Headlines.
		/// </summary>
		public TopStoriesCompletedEventArgs(List<IHeadline> hls, Exception err, bool cancelled, object usertoken) {
			m_Headlines = hls; m_Error = err; m_Cancelled = cancelled; m_UserToken = usertoken;
		}
		
		Exception m_Error;
		bool m_Cancelled;
		object m_UserToken;
	}
	#endregion
}
