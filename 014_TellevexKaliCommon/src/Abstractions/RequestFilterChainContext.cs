namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// What the chain filters of a service call work on. They run once before the service is
    /// called (BeforeService true), where a filter that supplies Data and returns false answers
    /// the request without calling the service, and once after it with the result in Data.
    /// </summary>
    public class RequestFilterChainContext
    {
        public object Params { get; set; }

        public object Data { get; set; }

        public bool BeforeService { get; set; }
    }
}
