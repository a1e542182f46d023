using System;

namespace TIBCO.EMS
{
    /// <summary>
    /// An exception is thrown by the Tibco JMS classes or Provider to indicate that a JMS problem is preventing method call completion and when default exception handling is not appropriate.
    /// </summary>
    public partial class EMSException : Exception
    {
        private string errorCode;
        private int    errorNumber;
        private Exception linkedException;

        /// <summary>
        /// Stays 0 unless the reason-and-number constructor was used, so 0 also means no number was
        /// given.
        /// </summary>
        internal int getErrorNumber()
        {
            return errorNumber;
        }

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public EMSException(string reason, string errorCode) :
            base(reason)
        {
            // The error code may be null. The error number stays 0 and there is no linked error
            // until one is set.
            this.errorCode = errorCode;
            linkedException = null;
        }

        /// <summary>
        /// Construct a EMSException with a defailed reason.
        /// </summary>
        /// <param name="reason">Detailed reason.</param>
        public EMSException(string reason) :
            base(reason)
        {
            this.errorCode = null;
            this.linkedException = null;
        }

        /// <summary>
        /// Construct a EMSException with a defailed reason and error number.
        /// </summary>
        /// <param name="reason">Detailed reason.</param>
        /// <param name="errorNumber">Error number.</param>
        public EMSException(string reason, int errorNumber) :
            base(reason)
        {
            // The error number is the only detail kept here. ErrorCode returns null for these
            // exceptions.
            this.errorCode = null;
            this.linkedException = null;
            this.errorNumber = errorNumber;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Retrieve the Tibco JMS Provider supplied error code if it exists. Returns null if not.
        /// </summary>
        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        /// <summary>
        /// The underlying error is attached after construction, because no constructor takes it. It
        /// is null until set.
        /// </summary>
        public Exception LinkedException
        {
            get
            {
                return linkedException;
            }
            set
            {
                // Only the setter locks. The getter reads the field without the lock.
                lock (this) linkedException = value;
            }
        }
        #endregion
    }
}
