// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the status codes that every call of the API returns (namespace ActivFinancial.Middleware).
namespace ActivFinancial.Middleware
{
    public enum StatusCode
    {
        Success,

        /// <summary>
        /// The call could not be carried out; here also the answer of a gateway that cannot be
        /// reached.
        /// </summary>
        Failure,

        LogonInvalidUser,

        LogonInvalidPassword,

        ServerMaxClientsReached
    }
}
