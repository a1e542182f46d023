/*
 * Builds the request to read a full story. It is sent as UTF-8 text to the news UDP port, with
 * header command byte 0 and no special flag. The payload joins the command "R", the rid, the
 * stylesheet and a chain flag. A channel ID can be set, but nothing in the class reads it.
 */
using System;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    //Given wire headlines, retrieve the entire story for the user to read.    
    internal class StoryReadMessage : IMessageElement
    {
        #region
        private String m_Rid;
        private String m_StyleSheet;
        private bool m_ShowChain;
        private IAccountNumber m_AccountNumb;
        private int m_ChannelID = -1;
        #endregion
        #region Constructor
        public StoryReadMessage(IAccountNumber acctNumber, String rid, String stylesheet, bool showchain)
        {
            m_AccountNumb = acctNumber;
            m_Rid = rid;
            m_StyleSheet = stylesheet;
            m_ShowChain = showchain;
        }

        #endregion

        #region IMessageElement Members

        private String Command
        {
            get
            {
                return "R";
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
                return (byte)0; 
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
                // Example: rid "abc", stylesheet "s.xsl" and showchain true give "R abc s.xsl
                // (C1". A null rid or stylesheet concatenates as empty, leaving two spaces next to
                // each other.
                return System.Text.Encoding.UTF8.GetBytes(Command + " " + m_Rid + " " + m_StyleSheet + " (C" + (m_ShowChain ? "1" : "0"));
            }
        }

        public int ChannelID
        {
            // The value is stored only; there is no getter and the payload does not include it.
            set { m_ChannelID = value; }
        }

        #endregion

    }
}
