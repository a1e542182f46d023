/*
 * Holds a failure message that can only be set when the error is constructed.
 */
namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public class RecogniaError
    {
        public RecogniaError(string message)
        {
            Message = message;
        }

        public string Message { get; private set; } 
    }
}
