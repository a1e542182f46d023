/*
 * Wraps one fixed text command for the news server port as an IMessageElement, with the same
 * header values as GlobalHeartbeatMessage and a ChannelID that is ignored.
 */
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    internal class StopAllDrainsMessage : IMessageElement
    {
        string m_Command;
        IAccountNumber m_AccountNumb;

        public StopAllDrainsMessage(IAccountNumber acctNumber)
        {
            m_AccountNumb = acctNumber;

            m_Command = "!1026";
        }

        #region IMessageElement Members

        /// <summary>
        /// Read from the IAccountNumber on every get, not stored at construction.
        /// </summary>
        public int AccountNumb
        {
            get {return m_AccountNumb.AccountNumber;}
        }

        public QuipHeader.QuipPort Port
        {
            get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; }
        }

        public byte HeaderCommand
        {
            get { return 0; }
        }

        public bool SpecialFlag
        {
            get { return false; }
        }

        /// <summary>
        /// Produces a fresh UTF-8 array on every read.
        /// </summary>
        public byte[] Payload
        {
            get { return Encoding.UTF8.GetBytes(m_Command); }
        }

        public int ChannelID
        {
            set {/*not used*/ }
        }

        #endregion
    }
}
