namespace TIBCO.EMS
{
    /// <summary>
    /// Thrown to indicate that the Tibco JMS Provider is unable to handle an amount of resources.
    /// </summary>
    public class ResourceAllocationException : EMSException
    {
        #region Constructors
        /// <summary>
        /// There is no constructor taking an error number, so the inherited error number is always
        /// 0.
        /// </summary>
        public ResourceAllocationException(string reason, string errorCode) :
            base(reason, errorCode)
        {
        }

        public ResourceAllocationException(string reason) :
            base(reason)
        {
        }
        #endregion
    }
}
