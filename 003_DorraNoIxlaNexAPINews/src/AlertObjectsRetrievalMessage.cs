/*
 * Builds the request that asks the news server for an account's alert objects. It is a fixed
 * command text sent as UTF-8 to the news port, with header command 0 and no special flag;
 * AlertMgrImp sends it on a fresh context and parses the reply.
 */
using System.Text;


namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// The message that retrieves the alert objects of an account.
    /// </summary>
    internal  class AlertObjectsRetrievalMessage : IMessageElement
    {
        #region private fields
        private IAccountNumber m_AccountNumb;
        #endregion


        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="acctNumber">The account the alert objects belong to.</param>
        public AlertObjectsRetrievalMessage(IAccountNumber acctNumber)
        {
            m_AccountNumb = acctNumber;
        }
        
        #region IMessageElement interface
        /// <summary>
        /// This text is the whole request body; no parameters are added to it.
        /// </summary>
        private static string Command
        {
            get
            {
                return "!1024";
            }
        }

        public int AccountNumb
        {
            // Read from the account object on every access, not copied at construction.
            get { return m_AccountNumb.AccountNumber; }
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
                return 0;
            }
        }

        public bool SpecialFlag
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// convert the text to byte []
        /// </summary>
        /// <returns></returns>
        public byte[] Payload
        {
            get
            {

                // Encoded anew on each read of Payload.
                return Encoding.UTF8.GetBytes(Command);
            }
        }

        public int ChannelID
        {
            // Any channel assigned by the sender is discarded; this message keeps none.
            set {}
        }
        #endregion IMessageElement interface
    }
}
