namespace TIBCO.EMS
{
    /// <summary>
    ///  EOF has been encountered on the base stream used for reading bytes.
    /// </summary>
    public class MessageEOFException : EMSException
    {
        #region Constructors

        /// <summary>
        /// This is message eo f exception constructor.
        /// </summary>
        /// <param name='reason'>
        /// Reason for the exception.
        /// </param>
        /// <param name='errorCode'>
        /// Error code.
        /// </param>
        public MessageEOFException(string reason, string errorCode)
            : base(reason, errorCode)
        { }

        /// <summary>
        /// This is message EOF exception constructor.
        /// </summary>
        /// <param name='reason'>
        /// Reason for the exception.
        /// </param>
        public MessageEOFException(string reason)
            : base(reason)
        { }
	    #endregion Constructors
    }
}
