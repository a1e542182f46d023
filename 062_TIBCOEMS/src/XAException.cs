namespace TIBCO.EMS
{
    /// <summary>
    /// The X/Open XA error codes that XAResource puts in its exception texts and error numbers.
    /// </summary>
    internal class XAException
    {
        internal const int XA_RETRY = 4;        /* routine returned with no effect and may be reissued */
        internal const int XAER_RMERR = -3;     /* a resource manager error occurred in the transaction branch */
        internal const int XAER_NOTA = -4;      /* the XID is not valid */
        internal const int XAER_INVAL = -5;     /* invalid arguments were given */
        internal const int XAER_PROTO = -6;     /* routine invoked in an improper context */
        internal const int XAER_RMFAIL = -7;    /* resource manager unavailable */
        internal const int XAER_DUPID = -8;     /* the XID already exists */
    }
}
