/*
 * Base for every request, carrying the endpoint and credentials that each service call uses.
 */
namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaRequest
    {
        public string EndPoint { get; set; }
        public string ClientId { get; set; }
        public string ClientUserId { get; set; }
        public string Password { get; set; }
    }
}
