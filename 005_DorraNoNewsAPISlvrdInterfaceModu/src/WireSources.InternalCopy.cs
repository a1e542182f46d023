/*
 * WireInfo holds one parsed wire entry: its codes, description, provider text, entitlement, an
 * optional link to its base entry, and child entries. WireSources wraps a list of top-level
 * entries and finds one by its two-character base code. WireSourcesRetrieval builds these while
 * parsing.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using DorraNo.IxlaNex.NewsAPI.Extension;
using System.Diagnostics;

#endregion

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class WireInfo : IWireInfo
    {
        #region Properties

        public string Code
        {
            get;
            internal set;
        }

        public string DisplayCode
        {
            get;
            internal set;
        }

        public string ExtDisplayCode
        {
            get;
            internal set;
        }

        public string Description
        {
            get;
            internal set;
        }

        public string ProviderSvc
        {
            get;
            internal set;
        }

        public bool Entitled
        {
            get;
            internal set;
        }

        public IWireInfo BaseWireInfo
        {
            get;
            internal set;
        }

        /// <summary>
        /// True only when Code and DisplayCode both equal the first two characters of Code. For
        /// example, Code "XY" with DisplayCode "XZ" gives false.
        /// </summary>
        public bool IsBaseWire
        {
            get
            {
                return BaseCode.Equals(Code) && BaseCode.Equals(DisplayCode);
            }
        }

        public string BaseCode
        {
            get
            {
                // Throws if Code is null or shorter than two characters.
                return Code.Substring(0, 2);
            }
        }

        public bool HasChildren
        {
            get
            {
                return 0 < Children.Count;
            }
        }

        /// <summary>
        /// Created in the constructor and never replaced, so it is never null.
        /// </summary>
        public IList<IWireInfo> Children
        {
            get;
            private set;
        }

        #endregion

        #region Constructors and Destructor

        internal WireInfo()
        {
            Children = new List<IWireInfo>();
        }

        #endregion

    }

    internal class WireSources : IWireSources
    {
        private List<IWireInfo> m_WireInfos;

        public WireSources(List<IWireInfo> infos)
        {
            // Keeps the caller's list, not a copy. GetAll returns that same list, so changes show
            // on both sides.
            m_WireInfos = infos;
        }

        #region IWireSources Members

        // we don't have/expose master wire list in this interface
        public List<IWireInfo> Masters
        {
            get { return null; }
        }

        /// <summary>
        /// Searches only top-level entries, not children, and the first match wins. On a miss it
        /// asserts in debug builds, sets the out value to null and returns false.
        /// </summary>
        public bool FindBaseWireInfo(string basewirecode, out IWireInfo baseinfo)
        {
            foreach (var wireinfo in m_WireInfos)
            {
                if (wireinfo.BaseCode.Equals(basewirecode))
                {
                    baseinfo = wireinfo;
                    return true;
                }
            }

            Debug.Assert(false, "BUG?! base code not found...");
            baseinfo = null;

            return false;
        }


        public List<IWireInfo> GetAll()
        {
            return m_WireInfos;
        }

        #endregion
    }
}
