/*
 * Container that GetUserInfo fills by adding each deserialized account and copying entitlement
 * values into the EntitlementInfo created here.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    [Export(typeof(IUserInfo))]
    public class UserInfo : IUserInfo
    {
        private IEntitlementInfo _entitlementInfo;
        private List<IAccount> _accounts;

        /// <summary>
        /// Both fields are created here and never replaced, so the getters never return null.
        /// </summary>
        public UserInfo()
        {
            _entitlementInfo = new EntitlementInfo();
            _accounts = new List<IAccount>();
        }

        public IEntitlementInfo EntitlementInfo
        {
            get { return _entitlementInfo; }
        }

        public IList<IAccount> Accounts
        {
            get { return _accounts; }
        }

        /// <summary>
        /// The new Account is not added to Accounts.
        /// </summary>
        public IAccount CreateNewAccount()
        {
            return new Account();
        }
    }
}
