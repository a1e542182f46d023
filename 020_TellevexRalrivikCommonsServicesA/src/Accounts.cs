using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    /// <summary>
    /// Represents a list of account serialized from server
    /// </summary>
    [XmlType(TypeName = "assets")]
    public class Accounts : List<Account>
    {
        /// <summary>
        /// Find account with specific account number
        /// </summary>
        /// <param name="accountNumber">Account Number</param>
        public Account Find(string accountNumber)
        {
            // Returns null for a blank number or an empty list; otherwise the match is exact and
            // case-sensitive, and the first of any duplicate numbers wins.
            return !string.IsNullOrWhiteSpace(accountNumber) && Count != 0 ?
                (from account in this where account.Number == accountNumber select account).FirstOrDefault() : null;
        }
    }
}
