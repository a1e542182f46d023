using System;

namespace TIBCO.EMS
{
    /// <summary>
    /// Hashtable key for a long id, as IntKey is for int ids. The connection keeps one instance per
    /// table and Sets it before each lookup, so lookups allocate nothing.
    /// </summary>
    internal sealed class LongKey
    {
        private long key = 0;

        public long Key
        {
            get
            {
                return key;
            }
        }

        public LongKey()
        {
        }

        public LongKey(long key)
        {
            this.key = key;
        }

        public void Set(long key)
        {
            this.key = key;
        }

        /// <summary>
        /// Both halves take part, so ids that differ only above bit 31 still spread.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return (Int32)key ^ (Int32)(key >> 32);
        }

        public override Boolean Equals(Object o)
        {
            LongKey other = o as LongKey;
            return other != null && other.key == key;
        }
    }
}
