/*
 * Request for the events of one symbol, adding the symbol to the base connection fields.
 */
namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaEventRequest : RecogniaRequest
    {
        public string Symbol { get; set; }
    }
}
