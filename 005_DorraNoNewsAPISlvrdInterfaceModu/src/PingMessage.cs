/*
 * Holds the raw text of a successful ping completion and exposes it unchanged through Message,
 * where PingService reads the reply id.
 */
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class PingMessage : IPingResponse 
    {

        #region Constructor

        internal PingMessage(string pingmsg)
        {
            m_Message = pingmsg;
        }
        #endregion

        #region Members

        private string m_Message;

        #endregion

        #region Properties

        public string Message
        {
            get
            {
                return m_Message;
            }
        }
        #endregion
    }
}
