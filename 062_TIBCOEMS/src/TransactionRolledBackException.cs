/*
 * Defines an EMSException subtype whose two constructors pass a reason, and optionally an error
 * code, unchanged to the base constructors.
 */
using System;

namespace TIBCO.EMS
{
    public class TransactionRolledBackException : EMSException
    {
        public TransactionRolledBackException(string reason, string errorCode) : base(reason, errorCode) { }
        public TransactionRolledBackException(String reason) : base(reason) { }
    }
}
