/*
 * Two exception types that add no members of their own; each constructor passes a reason, and
 * optionally an error code, unchanged to the matching EMSException constructor, so callers can
 * catch either type separately.
 */
namespace TIBCO.EMS
{
    public class MessageNotReadableException : EMSException
    {
        public MessageNotReadableException(string reason, string errorCode) : base(reason, errorCode)
        {
        }

        public MessageNotReadableException(string reason) : base(reason)
        {
        }
    }


    public class InvalidClientIDException : EMSException
    {
        public InvalidClientIDException(string reason, string errorCode) : base(reason, errorCode)
        {
        }

        public InvalidClientIDException(string reason) : base(reason)
        {
        }
    }
}
