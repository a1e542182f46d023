/*
 * Describes a request to the news UDP port for a named resource. Its Payload is the text "F
 * client/" followed by the name, such as "F client/page.html", and AccountNumb is read from the
 * supplied account object on each access.
 */
using System;
using System.Text;

namespace DorraNo.IxlaNex.API.News {
	internal class ResourceRetrievalMessage : IMessageElement {
		String m_ResourceName = null;
		private IAccountNumber m_AccountNumb;

		public ResourceRetrievalMessage(IAccountNumber acctNumber, String resourcename) {
			m_AccountNumb = acctNumber;
			m_ResourceName = resourcename;
		}

		private String Command { get { return "F"; } }
		public int AccountNumb { get { return m_AccountNumb.AccountNumber; } }
		public QuipHeader.QuipPort Port { get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; } }
		public byte HeaderCommand { get { return (byte)0; } }
		public bool SpecialFlag { get { return false; } }
		public byte[] Payload { get { return System.Text.Encoding.UTF8.GetBytes(Command + " client/" + m_ResourceName); } }
		public int ChannelID { set { } }  // not used when make request
	}
}
