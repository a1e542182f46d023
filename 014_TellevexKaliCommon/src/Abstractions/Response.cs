namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// What a request's callback receives: the parameters the request was made with and the result
    /// the service completed it with.
    /// </summary>
    public class Response<P, R>
    {
        public Response(P requestParams, R result)
        {
            Params = requestParams;
            Result = result;
        }

        public P Params { get; private set; }

        public R Result { get; private set; }
    }
}
