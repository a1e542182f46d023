/*
 * Builds a fixed text command for the news server port, choosing one of two command strings by the
 * singledrain flag. It exposes the command through IMessageElement with header command 0 and no
 * special flag.
 */
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    internal class GlobalHeartbeatMessage : IMessageElement
    {
        public GlobalHeartbeatMessage(IAccountNumber acctNumber, bool singledrain)
        {
            m_AccountNumb = acctNumber;

            if ( singledrain )
                m_Command = "!1024 1 0";
            else
                m_Command = "!1024 80 DI";
        }

        private string Command
        {
            get { return m_Command; }
        }

        #region IMessageElement Members

        /// <summary>
        /// Asks the IAccountNumber on every read instead of storing the number at construction.
        /// </summary>
        public int AccountNumb
        {
            get { return m_AccountNumb.AccountNumber; }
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
        /// Encodes the command as UTF-8 anew on every read, so each caller gets its own array.
        /// </summary>
        public byte[] Payload
        {
            get { return Encoding.UTF8.GetBytes(Command); }
        }

        /// <summary>
        /// Write-only and ignored, because the message does not depend on a channel.
        /// </summary>
        public int ChannelID
        {
            set { /*Not Used*/ }
        }

        #endregion

        private IAccountNumber m_AccountNumb;
        private string m_Command;
    }
}
