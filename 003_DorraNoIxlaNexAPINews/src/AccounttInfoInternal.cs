/*
 * Holds an account's number, access level, days to expire and two wire lists, and every accessor
 * takes the same private lock. The full constructor keeps the list it is given as the internal
 * view. It builds the external view from WireSources.Clone of that list and then drops the admin
 * entry from it. An instance made by the parameterless constructor starts with account number -1,
 * which both validity checks treat as invalid, until ShallowCopy supplies a number.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    internal class AccounttInfoInternal : IAccountInfoInternal
    {
        /// <summary>
        /// Leaves both lists empty and the account number at InvalidAccountNumb.
        /// </summary>
        public AccounttInfoInternal()
        {}

        public AccounttInfoInternal(int acctnumb, int accesslevel, 
                           int days2expire, List<IWireInfo> entitledwires)
        {
            m_AcctNumb = acctnumb;
            m_AccessLevel = accesslevel;
            m_Days2Expire = days2expire;
            // EntitledWiresInternal later returns this same list object, as passed in.
            m_EntitledWiresInternal = entitledwires;
            // The external view is whatever WireSources.Clone returns for the internal list, and
            // the admin entry is removed from that result.
            m_EntitledWiresExternal = WireSources.Clone(m_EntitledWiresInternal);

            //Filter out the special admin entitlement network
            foreach (IWireInfo info in m_EntitledWiresExternal)
            {
                if (info.Description.Equals("AMC Admin"))
                {
                    // Only the first entry whose Description equals the admin text is removed, and
                    // the break ends the loop before the enumerator would see the changed list.
                    m_EntitledWiresExternal.Remove(info);
                    break;
                }
            }
        }

        #region IAccountInfoInternal Members

        public int AccountNumber
        {
            get 
            {
                lock (m_SyncLock)
                    return m_AcctNumb;
            }
        }

        public int AccessLevel
        {
            get
            {
                lock (m_SyncLock)
                    return m_AccessLevel;
            }
        }

        public int DaysToExpire
        {
            get 
            {
                lock (m_SyncLock)
                    return m_Days2Expire;
            }
        }

        /// <summary>
        /// The lock covers only reading the reference, so the caller then works on the stored list
        /// itself.
        /// </summary>
        public System.Collections.Generic.List<IWireInfo> EntitledWires
        {
            get 
            {
                lock (m_SyncLock)
                    return m_EntitledWiresExternal; 
            }
        }

        public System.Collections.Generic.List<IWireInfo> EntitledWiresInternal
        {
            get 
            {
                lock (m_SyncLock)
                    return m_EntitledWiresInternal; 
            }
        }
        
        public void ResetAccountNumber()
        {
            lock (m_SyncLock)
                m_AcctNumb = InvalidAccountNumb;
        }

        /// <summary>
        /// The stored number is handed back through acct even when it is invalid, so after a reset
        /// this returns false with acct = -1.
        /// </summary>
        public bool IsAccountNumberValid(out int acct)
        {
            lock (m_SyncLock)
            {
                acct = m_AcctNumb;
                return !(InvalidAccountNumb == m_AcctNumb);
            }
        }

        public bool IsAccountNumberValid()
        {
            lock (m_SyncLock)
                return !(InvalidAccountNumb == m_AcctNumb);
        }

        /// <summary>
        /// Takes o's five values through its properties; the lists are the references o returns, so
        /// no new lists are built here.
        /// </summary>
        public void ShallowCopy(IAccountInfoInternal o)
        {
            lock (m_SyncLock)
            {
                m_AcctNumb = o.AccountNumber;
                m_AccessLevel = o.AccessLevel;
                m_Days2Expire = o.DaysToExpire;
                m_EntitledWiresInternal = o.EntitledWiresInternal;
                m_EntitledWiresExternal = o.EntitledWires;
            }
        }

        #endregion

        #region Private data members

        /// <summary>
        /// Sentinel for no account; ResetAccountNumber writes it, and both IsAccountNumberValid
        /// overloads compare against it.
        /// </summary>
        static private readonly int InvalidAccountNumb = -1;
        private int m_AcctNumb = AccounttInfoInternal.InvalidAccountNumb;
        private int m_AccessLevel;
        private int m_Days2Expire;
        private List<IWireInfo> m_EntitledWiresInternal = new List<IWireInfo>();
        private List<IWireInfo> m_EntitledWiresExternal = new List<IWireInfo>();
        private object m_SyncLock = new object();

        #endregion
    }
}
