using System;
using System.Collections.Generic;

using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// This class holds a wire list and is able to find wire information
    /// by giving a wire code.
    /// </summary>
    public class WireSources : IWireSources
    {
        List<IWireInfo> m_Wires = null;

        public WireSources(List<IWireInfo> wires)
        {
            m_Wires = wires;
        }

        /// <summary>
        /// Find out the IWireInfo by giving a wire code (which is the code of end sub wire).
        /// If the wirecode is entitled by user, this will return true, otherwise return false.
        /// If the returned wireInfo is null, that means this wirecode is not in the wire list
        /// or not entitled, otherwise, that means it's entitled and the wireInfo could be used
        /// to call content request.
        /// </summary>
        /// <param name="wirecode">wire code (usually sub wire code)</param>
        /// <param name="wireInfo">IWireInfo return</param>
        public bool IsEntitledCode(string wirecode, out IWireInfo wireInfo)
        {
            wireInfo = null;

            // Matching is exact and case-sensitive and searches only the top level of the list. A
            // wire whose code matches but is not entitled is skipped, so the search goes on to
            // later entries.
            foreach (IWireInfo winfo in m_Wires)
            {
                if (winfo.Code.Equals(wirecode) && winfo.Entitled)
                {
                    // Find it.
                    wireInfo = winfo;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find out the IWireInfo by giving a wire code (which is usually the code of end base wire,
        /// but could also be level 1 sub wire).
        /// </summary>
        /// <param name="basecode">wire code (usually base wire code, could also be level 1 sub wire code)</param>
        /// <param name="baseWireInfo">IWireInfo return</param>
        public bool FindBaseWireInfo(string basecode, out IWireInfo baseWireInfo)
        {
            baseWireInfo = null;

            // The first top-level wire whose code matches is returned, whether or not it is
            // entitled. Children are not searched.
            foreach (IWireInfo wireinfo in m_Wires)
            {
                if (wireinfo.Code.Equals(basecode))
                {
                    // Find it.
                    baseWireInfo = wireinfo;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find out the IWireInfo by giving a wire code which could be either base wire code or sub wire code.
        /// </summary>
        /// <param name="wirecode">wire code (could either base wire code or sub wire code)</param>
        /// <param name="baseWireInfo">IWireInfo return</param>
        public bool FindWireInfo(string wirecode, out IWireInfo baseWireInfo)
        {
            baseWireInfo = null;

            // This is the same exact, top-level search as FindBaseWireInfo. The out parameter is
            // named baseWireInfo, but it may hold any wire that matches.
            foreach (IWireInfo wireinfo in m_Wires)
            {
                if (wireinfo.Code.Equals(wirecode))
                {
                    // Find it.
                    baseWireInfo = wireinfo;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The search is case-insensitive and goes one level deep: each top-level wire is tested
        /// before its own children, and the first match wins. Grandchildren are never visited.
        /// </summary>
        public static bool FindWireInfoByWireCode(List<IWireInfo> wires, string wirecode, out IWireInfo wireInfo)
        {
            wireInfo = null;

            foreach (IWireInfo winfo in wires)
            {
                if (winfo.Code.Equals(wirecode, StringComparison.OrdinalIgnoreCase))
                {
                    wireInfo = winfo;
                    return true;
                }

                if (winfo.HasChildren)
                {
                    foreach (IWireInfo child in winfo.Children)
                    {
                        if (child.Code.Equals(wirecode, StringComparison.OrdinalIgnoreCase))
                        {
                            wireInfo = child;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool FindWireInfoByProviderSrv(List<IWireInfo> wires, string providersvc, out IWireInfo wireInfo)
        {
            wireInfo = null;

            foreach (IWireInfo winfo in wires)
            {
                // Wires whose ProviderSvc is null throw here, because Equals is called on the
                // wire's value and not on the argument.
                if (winfo.ProviderSvc.Equals(providersvc, StringComparison.OrdinalIgnoreCase))
                {
                    wireInfo = winfo;
                    return true;
                }

                if (winfo.HasChildren)
                {
                    foreach (IWireInfo child in winfo.Children)
                    {
                        if (child.ProviderSvc.Equals(providersvc, StringComparison.OrdinalIgnoreCase))
                        {
                            wireInfo = child;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool FindWireInfoByProvider(List<IWireInfo> wires, string providersvc, out IWireInfo wireInfo)
        {
            wireInfo = null;
            // Only the first 8 characters, the provider part, are compared. Example:
            // "ABCDEFGH12345678" matches any wire with ProviderName "ABCDEFGH". An argument
            // shorter than 8 characters throws ArgumentOutOfRangeException.
            string provider = providersvc.Substring(0, 8);
            foreach (IWireInfo winfo in wires)
            {
                // ProviderName stays null for wires whose ProviderSvc was not 16 characters long,
                // and such a wire does not match.
                if (string.Equals(winfo.ProviderName, provider, StringComparison.OrdinalIgnoreCase))
                {
                    wireInfo = winfo;
                    return true;
                }

                if (winfo.HasChildren)
                {
                    foreach (IWireInfo child in winfo.Children)
                    {
                        if (string.Equals(child.ProviderName, provider, StringComparison.OrdinalIgnoreCase))
                        {
                            wireInfo = child;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        // we don't have/expose master wire list in this interface
        public List<IWireInfo> Masters
        {
            get { return null; }
        }

        public List<IWireInfo> GetAll()
        {
            return m_Wires;
        }

        /// <summary>
        /// The result is a new list of deep clones, so changes to it do not touch the wires held by
        /// the caller.
        /// </summary>
        public static List<IWireInfo> Clone(List<IWireInfo> wires)
        {
            List<IWireInfo> wirelist = new List<IWireInfo>();
            foreach (IWireInfo winfo in wires)
                wirelist.Add((IWireInfo)((ICloneable)winfo).Clone());

            return wirelist;
        }
    }
}
