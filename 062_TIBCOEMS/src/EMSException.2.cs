using System;
using System.Security.Cryptography.X509Certificates;

namespace TIBCO.EMS
{
    public class EMSException : Exception
    {
        public EMSException(string reason, string errorCode) : base(reason)
        {
            ErrorCode = errorCode;
        }

        public EMSException(string reason) : base(reason)
        {
        }

        /// <summary>
        /// ErrorCode stays null when this overload is used; only the two-argument constructor sets
        /// it.
        /// </summary>
        public string ErrorCode { get; }
    }
}
