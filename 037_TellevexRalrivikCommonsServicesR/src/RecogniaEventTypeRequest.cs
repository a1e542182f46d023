/*
 * Requests for a single type's description by ID, or for the list of event types.
 */
namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaEventTypeDescriptionRequest : RecogniaRequest
    {
        public int EventTypeId { get; set; }
    }

    public class RecogniaEventTypeRequest : RecogniaRequest
    {
    }
}
