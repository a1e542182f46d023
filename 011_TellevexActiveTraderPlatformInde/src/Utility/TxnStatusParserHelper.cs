/*
 * Holds the XML namespace and element names used when reading transaction status replies with
 * their error, information and warning messages.
 */
using System.Xml.Linq;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public static class TxnStatusParserHelper
    {   

        #region TxnStatus string and error constants delivered from OESV
        /// <summary>
        /// A string converts implicitly to XNamespace, which joins a local name with + to form a
        /// qualified element name.
        /// </summary>
        static XNamespace StatusNamespace = "http://xmlns.tellevex.com/ralrivik/at/status/2009/12";
        static string _strTxnStatusTag = "txnStatus";
        static string _strErrorMessageTag = "errorMsgs";
        static string _strInformationMessageTag = "informationMsgs";
        static string _strWarningMessageTag = "warningMsgs";
        static private string _strMessageTag = "message";
        #endregion
    }
}
