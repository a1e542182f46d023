/*
 * Holds the outcome of one login, built either as a success from session, server, wire, topic and
 * profile data, or as an error with a message and a retry flag. Both forms carry the caller's user
 * token. On success the constructor derives two filtered wire lists from the full list. The
 * internal list keeps only entitled wires and their entitled children. The external list is taken
 * from the internal list and drops repeated wire codes. All values are exposed read-only through
 * the properties.
 */
using System;
using System.Collections.Generic;
using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class LoginCompletedEventArgs : EventArgs, ILoggedinInfo
    {
        private ISessionInfo m_SessionInfo;
        private IServerInfo m_ServerInfo;
        private List<IWireInfo> m_AllWireSources;
        private List<IWireInfo> m_EntitledWireSourcesInternal;
        private List<IWireInfo> m_EntitledWireSourcesExternal;
        private List<ITopicCode> m_TopicCodes;
        private uint m_ProfilesAllowed;
        /// <summary>
        /// These defaults are what the success constructor leaves in place, so a successful result
        /// reports IsError false, ShouldRetry false and an empty ErrorMessage.
        /// </summary>
        private bool m_IsError = false;
        private bool m_ShouldRetry = false;
        private String m_ErrMessage = String.Empty;
        private Object m_UserToken = null;

        #region "Ctor."

    	public LoginCompletedEventArgs(
			ISessionInfo sessionInfo, 
			IServerInfo serverinfo, 
			List<IWireInfo> wires, 
			List<ITopicCode> topics, 
			uint profilesallowed, 
			Object userToken
		)
    	{
    		m_SessionInfo = sessionInfo;
    	    m_ServerInfo = serverinfo;
    	    m_AllWireSources = wires;
            // The external list is built from the internal list, so the internal list must be
            // assigned first.
            m_EntitledWireSourcesInternal = ParseEntitledWires(m_AllWireSources);
            m_EntitledWireSourcesExternal = ParseEntitledWiresExternal(m_EntitledWireSourcesInternal);
    	    m_TopicCodes = topics;
    	    m_ProfilesAllowed = profilesallowed;
    	    m_UserToken = userToken;
    	}

        /// <summary>
        /// Used for failures. IsError is forced to true, and the server, session, wire and topic
        /// fields stay null, so readers should check IsError first. Login passes shouldRetry false
        /// only for completion codes 401 and 404, and true for every other failure, including
        /// time-outs.
        /// </summary>
        public LoginCompletedEventArgs(bool shouldRetry, String errmsg, Object userToken)
    	{
    	    m_ShouldRetry = shouldRetry;
    	    m_IsError = true;
    		m_ErrMessage = errmsg ;
    	    m_UserToken = userToken;
    	}

    	#endregion

		#region "ILoggedinInfo Members"

		public bool IsError
		{
			get { return m_IsError; }
		}

		public string ErrorMessage
		{
			get { return m_ErrMessage; }
		}

		public object UserToken
		{
			get { return m_UserToken; }
		}

		public bool ShouldRetry
		{
			get { return m_ShouldRetry; }
		}

		public IServerInfo ServerInfo
		{
			get { return m_ServerInfo; }
		}

		public List<IWireInfo> AllWireSources
		{
			get { return m_AllWireSources; }
		}

		public List<IWireInfo> EntitledWireSourcesInternal
		{
			get { return m_EntitledWireSourcesInternal; }
		}

        public List<IWireInfo> EntitledWireSourcesExternal
        {
            get { return m_EntitledWireSourcesExternal; }
        }

		public List<ITopicCode> TopicCodes
		{
			get { return m_TopicCodes; }
		}

		public uint ProfilesAllowed
		{
			get { return m_ProfilesAllowed; }
		}

		public ISessionInfo SessionInfo
		{
			get { return m_SessionInfo; }
		}

		#endregion

        #region "Helper Methods."

        /// <summary>
        /// Works on the list returned by WireSources.Clone and walks it from the end, so RemoveAt
        /// never shifts an index still to be visited. A wire that is not entitled is kept only if
        /// at least one entitled child survives; one with no children is always removed. For
        /// example, an unentitled wire with children [entitled, unentitled] is kept with one child.
        /// An entitled wire is always kept, and loses its unentitled children only when HasChildren
        /// is true.
        /// </summary>
        private static List<IWireInfo> ParseEntitledWires(List<IWireInfo> allwires)
        {
            // Clone the wire sources.
            List<IWireInfo> entitledWires = WireSources.Clone(allwires);
            if (entitledWires.Count > 0)
            {
                // Traverse through the clone.
                for (int iWire = entitledWires.Count - 1; iWire >= 0; iWire--)
                {
                    // Not entitled to the wire.
                    if (entitledWires[iWire].Entitled == false)
                    {
                        // The wire has children.
                        if (entitledWires[iWire].Children.Count > 0)
                        {
                            // Walk through the children.
                            for (int iChild = entitledWires[iWire].Children.Count - 1; iChild >= 0; iChild--)
                            {
                                // Not entitled to the child.
                                if (entitledWires[iWire].Children[iChild].Entitled == false)
                                {
                                    // Remove the child.
                                    entitledWires[iWire].Children.RemoveAt(iChild);
                                }
                            }
                        }
                        // All children are removed.
                        if (entitledWires[iWire].Children.Count == 0)
                        {
                            // Remove the wire.
                            entitledWires.RemoveAt(iWire);
                        }
                    }
                    else
                    {
                        if (entitledWires[iWire].HasChildren == true)
                        {
                            for (int iChild = entitledWires[iWire].Children.Count - 1; iChild >= 0; iChild--)
                            {
                                // Not entitled to the child.
                                if (entitledWires[iWire].Children[iChild].Entitled == false)
                                {
                                    // Remove the child.
                                    entitledWires[iWire].Children.RemoveAt(iChild);
                                }
                            }

                        }
                    }
                }
            }

            // Removes only the first wire whose Description matches. The break is required,
            // because continuing a foreach after changing the list throws
            // InvalidOperationException.
            foreach (IWireInfo wire in entitledWires)
            {
                if (wire.Description.Equals("AMC Admin"))
                {
                    entitledWires.Remove(wire);
                    break;
                }
            }

            return entitledWires;
        }

        /// <summary>
        /// Keeps the first wire seen for each wire code, so codes [A, B, A] give [A, B]. Each kept
        /// wire is added as its own ICloneable clone, so any wire that does not implement
        /// ICloneable makes the cast throw InvalidCastException.
        /// </summary>
        private static List<IWireInfo> ParseEntitledWiresExternal(List<IWireInfo> internalWires)
        {
            List<IWireInfo> externalEntitledWires = new List<IWireInfo>();

            foreach (IWireInfo wire in internalWires)
            {
                IWireInfo info;
                // Only add a wire if it is not already in the list.
                if (WireSources.FindWireInfoByWireCode(externalEntitledWires, wire.Code, out info) == false)
                {
                    externalEntitledWires.Add((IWireInfo)((ICloneable)wire).Clone());
                }
            }

            return externalEntitledWires;
        }

        #endregion
    }
}
