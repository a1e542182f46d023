namespace TIBCO.EMS
{
    /// <summary>
    /// Thrown when a destination is not understood or not valid: null, foreign, deleted or
    /// rejected by the server.
    /// </summary>
    public class InvalidDestinationException : EMSException
    {
        public InvalidDestinationException(string reason, string errorCode) :
            base(reason, errorCode)
        {
        }

        public InvalidDestinationException(string reason) :
            base(reason)
        {
        }
    }
}
