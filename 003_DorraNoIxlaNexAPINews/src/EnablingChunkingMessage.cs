/*
 * Builds the message that asks the news service to turn on chunking. It is sent as UTF-8 text to
 * the news UDP port and carries the command, a fixed chunk size of 8 and the channel ID, separated
 * by spaces. The caller supplies the account, and should set ChannelID before Payload is read;
 * otherwise the text carries -1.
 */
using System;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    internal class EnablingChunkingMessage : IMessageElement
    {
        #region
        private const int m_ChunkSize = 8;

        private IAccountNumber m_AccountNumb;
        private int m_ChannelID = -1;
        #endregion
        #region Constructor
        public EnablingChunkingMessage(IAccountNumber acctNumber)
        {
            m_AccountNumb = acctNumber;
        }

        #endregion

        #region IMessageElement Members

        private String Command
        {
            get
            {
                return "0C";
            }
        }

        public int AccountNumb
        {
            get
            {
                return m_AccountNumb.AccountNumber;
            }
        }

        public QuipHeader.QuipPort Port
        {
            get
            {
                return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT;
            }
        }

        public byte HeaderCommand
        {
            get
            {
                // Converts the first character of "0C" to its character code, so the header byte
                // is 48 (the code for '0'), not zero.
                return System.Convert.ToByte(Command[0]);
            }
        }

        public bool SpecialFlag
        {
            get
            {
                return false;
            }
        }

        public byte[] Payload
        {
            get
            {
                // Example: after ChannelID is set to 5, the payload text is "0C 8 5".
                return System.Text.Encoding.UTF8.GetBytes(Command + " " + m_ChunkSize.ToString() + " " + m_ChannelID.ToString());
            }
        }

        public int ChannelID
        {
            set { m_ChannelID = value; }
        }

        #endregion
    }
}
