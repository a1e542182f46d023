/*
 * Carries the input for an account service call (a product id and an endpoint string) and an error
 * whose message is fixed when it is constructed.
 */
using System;

namespace Tellevex.Ralrivik.Commons.Services.Account
{
    public class AccountRequest
    {
        public string ProductId
        {
            get; set;
        }

        public string EndPoint
        {
            get; set;
        }
    }

    public class AccountError
    {
        public AccountError(String message)
        {
            Message = message;
        }

        public string Message {get; private set;}
    }
}
