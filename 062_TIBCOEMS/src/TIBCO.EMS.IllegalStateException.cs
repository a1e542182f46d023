using System;

namespace TIBCO.EMS
{
    /// <summary>
    /// <p> The Illegal State Exception is thrown when a method was invalidly called, or
    /// when the state is invalid for the called method.  This is an unrecoverable
    /// exception.
    /// </p>
    /// </summary>
    public class IllegalStateException : EMSException
    {

        /// <summary>
        /// <p> Create an IllegalStateException exception object.
        /// </p>
        /// </summary>
        /// <param name="reason">an explicit message describing the exception.
        /// </param>
        /// <param name="errorCode">the associated error code
        /// </param>
        public IllegalStateException(string reason, string errorCode) : base(reason, errorCode)
        {
        }

        /// <summary>
        /// <p> Create an IllegalStateException exception object.
        /// </p>
        /// </summary>
        /// <param name="reason">an explicit message describing the exception.
        /// </param>
        public IllegalStateException(string reason) : base(reason)
        {
        }

    }
}
