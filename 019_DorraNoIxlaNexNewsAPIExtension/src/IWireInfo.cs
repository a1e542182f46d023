/*
 * Describes one news wire: codes for lookup and display, a description, provider and service
 * names, entitlement, and its place in a tree through BaseWireInfo and Children. WireSources
 * searches these by Code, ProviderSvc or ProviderName, looking at top-level wires and their direct
 * children.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IWireInfo : System.ICloneable
    {
        string Code
        {
            get;
        }

        string DisplayCode
        {
            get;
        }

        string ExtDisplayCode
        {
            get;
        }


        string Description
        {
            get;
        }

        string ProviderSvc
        {
            get;
        }

        string ProviderName
        {
            get;
        }

        string ServiceName
        {
            get;
        }

        bool Entitled
        {
            get;
        }

        bool IsSubWire
        {
            get;
        }

        bool HasChildren
        {
            get;
        }

        IWireInfo BaseWireInfo
        {
            get;
        }

        List<IWireInfo> Children
        {
            get;
        }

        object Tag
        {
            get;
            set;
        }
    }
}
