namespace TIBCO.EMS
{
    using System;

    /// <summary>
    /// Thrown by methods on the message bodies when these methods are used in
    /// a activation mode to write into the message body  
    /// </summary>
    public class MessageNotWriteableException : EMSException
    {
        /// <summary>
        /// Construct a <see cref="MessageNotWriteableException"/> with the
        /// specified reason and error code.
        /// </summary>
        /// <param name="reason">String that provides a description of the
        /// error.</param>
        /// <param name="errorCode">String that identifies the exception.</param>
        public MessageNotWriteableException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        /// <summary>
        /// Constructs a <see cref="MessageNotWriteableException"/> with the specified
        /// reason.
        /// </summary>
        /// <param name="reason">String that provides a description of the error.</param>
        public MessageNotWriteableException(string reason)
            : base(reason)
        {
        }
    }
}
