/*
 * Defines an exception for a transaction already in progress, and an int wrapper whose equality
 * and hash both come from its one value, so it can key hashed collections.
 */
using System;
namespace TIBCO.EMS
{
    public class TransactionInProgressException : EMSException
    {
        public TransactionInProgressException(String reason, String errorCode)
            :base(reason, errorCode)
        {
        }

        public TransactionInProgressException(String reason)
            :base(reason)
        {
        }
    }
    
    internal sealed class IntKey
    {
        private int key = 0;

        public Int32 Key
        {
            set
            {
                key = value;
            }

            get
            {
                return key;
            }
        }

        public IntKey()
        {
        }

        public IntKey(IntKey key)
        {
            this.key = key.Key;
        }

        public IntKey(int key)
        {
            this.key = key;
        }

        /// <summary>
        /// The hash is the value itself, so IntKey(7) hashes to 7 and equal keys always hash alike.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return key;
        }

        public override Boolean Equals(Object o)
        {
            try
            {
                // A non-IntKey argument makes the cast throw; the catch turns that into false, as
                // with null.
                if (o != null) return (key == ((IntKey)o).Key);
            }
            catch (Exception e)
            {
            }

            return false;
        }
    }
}
