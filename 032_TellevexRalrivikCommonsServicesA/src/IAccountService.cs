/*
 * Defines an account service where each call takes an AccountRequest and reports through
 * callbacks: a success callback with the result, or an error callback with an AccountError.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    public interface IUserInfo
    {
        IEntitlementInfo EntitlementInfo { get; }
        IList<IAccount> Accounts { get; }
        /// <summary>
        /// Returns a new IAccount, and the implementation decides whether it is also added to
        /// Accounts.
        /// </summary>
        IAccount CreateNewAccount();
    }

    public interface IAccountService
    {
        void GetAccountList(AccountRequest request, Action<IList<IAccount>> onCompleted, Action<AccountError> onError);

        void GetEntitlementInfo(AccountRequest request, Action<IEntitlementInfo> onCompleted, Action<AccountError> onError);

        void GetUserInfo(AccountRequest request, Action<IUserInfo> onCompleted, Action<AccountError> onError);
    }
}
