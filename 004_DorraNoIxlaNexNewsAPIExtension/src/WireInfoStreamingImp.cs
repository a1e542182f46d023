/*
 * Copies streaming-library wire entries into IWireInfo objects. A 16-character provider string is
 * split into provider and service halves, and each sub-wire records the top-level wire it belongs
 * to. Create walks a flat list in order and keeps the last top-level wire as the base for the
 * sub-wires that follow it, while the constructor copies nested children recursively. Clone
 * deep-copies the child list but shares the base wire and Tag.
 */
using System.Collections.Generic;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// For Streaming mode only
    /// </summary>
    internal class WireInfoStreamingImp : IWireInfo, System.ICloneable, Interface.ITaggable
    {
        private string m_ProviderSvc;
        private IWireInfo m_BaseWireInfo;
        private List<IWireInfo> m_Children = new List<IWireInfo>();

        /// <summary>
        /// Children built here get the same basewire argument as this wire, not this wire itself.
        /// </summary>
        internal WireInfoStreamingImp(DorraNo.IxlaNex.API.News.IWireInfo wi, IWireInfo basewire)
        {
            Code = wi.Code;
            DisplayCode = wi.DisplayCode;
            ExtDisplayCode = wi.ExtDisplayCode;
            Description = wi.Description;
            ProviderSvc = wi.ProviderSvc;
            Entitled = wi.Entitled;
            BaseWireInfo = basewire;

            foreach (var child in wi.Children)
            {
                Children.Add(new WireInfoStreamingImp(child, basewire));
            }
        }

        #region IWireInfo Members

        public string Code { get; private set; }
        public string DisplayCode { get; private set; }
        public string ExtDisplayCode { get; private set; }
        public string Description { get; private set; }
        
        public string ProviderSvc
        {
            get
            {
                return m_ProviderSvc;
            }

            internal set
            {
                m_ProviderSvc = value;
                // Only a 16-character value is split: characters 0 to 7 become ProviderName and 8
                // to 15 ServiceName. For any other length both names keep their earlier values,
                // which are null on a new object.
                if (16 == m_ProviderSvc.Length)
                {
                    ProviderName = m_ProviderSvc.Substring(0, 8);
                    ServiceName = m_ProviderSvc.Substring(8, 8);
                }
            }
        }

        public string ProviderName { get; private set; }
        public string ServiceName { get; private set; }

        public bool Entitled { get; private set; }
        public bool IsSubWire { get; private set; }
        public bool HasChildren
        {
            get
            {
                return (m_Children.Count > 0);
            }
        }

        public IWireInfo BaseWireInfo
        {
            get
            {
                return m_BaseWireInfo;
            }

            internal set
            {
                m_BaseWireInfo = value;
                // IsSubWire is derived from the base link rather than copied from the library, so
                // a sub-wire with no preceding top-level wire is reported as not a sub-wire.
                IsSubWire = (null != m_BaseWireInfo);
            }
        }

        public List<IWireInfo> Children
        {
            get
            {
                return m_Children;
            }
        }


        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone shares BaseWireInfo and Tag with the original; only the children
            // list is rebuilt, with each child cloned in turn.
            WireInfoStreamingImp clone = this.MemberwiseClone() as WireInfoStreamingImp;
            clone.m_Children = new List<IWireInfo>();
            foreach (var child in m_Children)
            {
                clone.Children.Add((IWireInfo)((System.ICloneable)child).Clone());
            }

            return clone;
        }

        #endregion

        #region ITaggable Members

        public object Tag { get; set; }

        #endregion

        public static List<IWireInfo> Create(List<DorraNo.IxlaNex.API.News.IWireInfo> wi)
        {
            List<IWireInfo> wilist = new List<IWireInfo>();
            IWireInfo parentwire = null;
            WireInfoStreamingImp wrapper;

            foreach (var w in wi)
            {
                // Sub-wires attach to the most recent top-level wire. For [A, a1, a2, B, b1], a1
                // and a2 get base A and b1 gets base B, while a sub-wire before any top-level wire
                // gets a null base.
                if (w.IsSubWire)
                {
                    wrapper = new WireInfoStreamingImp(w, parentwire);
                }
                else
                {
                    wrapper = new WireInfoStreamingImp(w, null);
                }

                // Only top-level wires become the new parent, so consecutive sub-wires share one
                // base.
                if (!w.IsSubWire)
                {
                    parentwire = wrapper;
                }

                wilist.Add(wrapper);
            }

            return wilist;
        }
    }
}
