/*
 * Holds the descriptive data of one wire and its place in a tree: a wire can point to a base wire,
 * which marks it as a sub wire, and can own a list of child wires. Setting ProviderSvc also
 * derives ProviderName and ServiceName. Clone copies the wire and recursively clones each child,
 * so the copy gets its own child list. BaseCode and IsBaseWire are derived from the first two
 * characters of Code.
 */
using System;
using System.Collections.Generic;

using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    class WireInfo : IWireInfo, ICloneable
    {
        #region Implement IWireInfo
        string m_Code;
        public string Code
        {
            get
            {
                return m_Code;
            }
            internal set
            {
                m_Code = value;
            }
        }

        string m_DisplayCode;
        public string DisplayCode
        {
            get
            {
                return m_DisplayCode;
            }
            internal set
            {
                m_DisplayCode = value;
            }
        }

        string m_ExtDisplayCode;
        public string ExtDisplayCode
        {
            get { return m_ExtDisplayCode; }
            internal set { m_ExtDisplayCode = value; }
        }

        string m_Description;
        public string Description
        {
            get
            {
                return m_Description;
            }
            internal set
            {
                m_Description = value;
            }
        }

        string m_ProviderSvc;
        public string ProviderSvc
        {
            get { return m_ProviderSvc; }
            internal set 
            {
                m_ProviderSvc = value;
                // Only a 16-character value is split, into an 8-character provider part and an
                // 8-character service part. Any other length leaves ProviderName and ServiceName
                // as they were, and so does a null value.
                if (null != m_ProviderSvc && 16 == m_ProviderSvc.Length)
                {
                    m_ProviderName = m_ProviderSvc.Substring(0, 8);
                    m_ServiceName = m_ProviderSvc.Substring(8, 8);
                }
            }
        }

        string m_ProviderName;
        public string ProviderName { get { return m_ProviderName; } }

        string m_ServiceName;
        public string ServiceName { get { return m_ServiceName; } }

        bool m_Entitled;
        public bool Entitled
        {
            get
            {
                return m_Entitled;
            }
            internal set
            {
                m_Entitled = value;
            }
        }

        /// <summary>
        /// Changes only through the BaseWireInfo setter: true whenever a base wire is set, and
        /// false again when it is set to null.
        /// </summary>
        bool m_IsSubWire = false;
        public bool IsSubWire
        {
            get
            {
                return m_IsSubWire;
            }
        }

        public bool HasChildren
        {
            get
            {
                return 0 == m_Children.Count ? false : true;
            }
        }

        IWireInfo m_BaseWireInfo;
        public IWireInfo BaseWireInfo
        {
            get
            {
                return m_BaseWireInfo;
            }
            internal set
            {
                m_BaseWireInfo = value;
                m_IsSubWire = (null == m_BaseWireInfo) ? false : true;
            }
        }

        List<IWireInfo> m_Children = new List<IWireInfo>();
        /// <summary>
        /// Returns the live list rather than a copy, so adding to it changes this wire; Clone
        /// relies on that to fill the copy's children.
        /// </summary>
        public List<IWireInfo> Children
        {
            get
            {
                return m_Children;
            }
        }
        #endregion

        #region Implement ICloneable
        public object Clone()
        {
            WireInfo wireInfo = new WireInfo();
            wireInfo.Code = this.Code;
            wireInfo.DisplayCode = this.DisplayCode;
            wireInfo.ExtDisplayCode = this.ExtDisplayCode;
            wireInfo.Description = this.Description;
            // Setting ProviderSvc through its setter also fills ProviderName and ServiceName on
            // the clone. A null ProviderSvc is copied as null.
            wireInfo.ProviderSvc = this.ProviderSvc;
            wireInfo.Entitled = this.Entitled;
            // The base wire is copied as a reference, not cloned, so the copy points at the same
            // base object and gets the same IsSubWire value.
            wireInfo.BaseWireInfo = this.BaseWireInfo;

            foreach (IWireInfo child in m_Children)
            {
                // Each child must implement ICloneable, or this cast throws InvalidCastException;
                // WireInfo children go through this same method, so the whole subtree is copied.
                wireInfo.Children.Add((IWireInfo)((ICloneable)child).Clone());
            }

            return wireInfo;
        }
        #endregion

        #region Implement IWireInfo.Tag
        public object Tag { get; set; }
        #endregion

        public bool IsBaseWire
        {
            get
            {
                // True only when Code and DisplayCode both equal the two-character prefix: Code
                // "XY" with DisplayCode "XY" qualifies, while Code "XY01" does not, because
                // BaseCode "XY" differs from it.
                return BaseCode.Equals(Code) && BaseCode.Equals(DisplayCode);
            }
        }

        public string BaseCode
        {
            get
            {
                // Throws when Code is null or shorter than two characters, and so does IsBaseWire,
                // which calls this.
                return Code.Substring(0, 2);
            }
        }
    }
}
