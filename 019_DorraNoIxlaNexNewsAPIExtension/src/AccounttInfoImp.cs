/*
 * Holds an account's access level, days to expiry and its own list of entitled wires. The wires
 * are copied as clones once, in the constructor, with repeated codes dropped.
 */
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class AccounttInfoImp : IAccountInfo
    {
        private int m_AccessLevel;
        private int m_Days2Expire;
        private List<IWireInfo> m_EntitledWiresExternal = new List<IWireInfo>();

        public AccounttInfoImp(int accesslevel, int days2expire, List<IWireInfo> entitledwires)
        {
            m_AccessLevel = accesslevel;
            m_Days2Expire = days2expire;

            IWireInfo existing;
            foreach (IWireInfo wi in entitledwires)
            {
                // FindWireInfo also checks the children of wires already added. For input A, B, A
                // the list ends as clones of A and B.
                if (!WireSources.FindWireInfo(m_EntitledWiresExternal, wi.Code, out existing))
                {
                    m_EntitledWiresExternal.Add((IWireInfo)wi.Clone());
                }
            }
        }

        public int AccessLevel
        {
            get
            {
                return m_AccessLevel;
            }
        }

        public int DaysToExpire
        {
            get
            {
                return m_Days2Expire;
            }
        }

        public List<IWireInfo> EntitledWiresExternal
        {
            get
            {
                // Returns the internal list itself, not a copy.
                return m_EntitledWiresExternal;
            }
        }
    }
}
