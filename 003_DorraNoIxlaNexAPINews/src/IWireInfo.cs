using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Information on the wires
    /// </summary>
    public interface IWireInfo
    {
        /// <summary>
        /// identifier of the wire (i.e. NE_WIRE)
        /// </summary>
        string Code { get; }

        /// <summary>
        /// identifier of the wire to display on the UI. IsSubWire is always false
        /// for the display code.
        /// </summary>
        string DisplayCode { get; }

        /// <summary>
        /// identifier of the wire to display on the UI. In case of subwires,
        /// this string is created to easily UI identification
        /// (i.e. "AFMA_AFMS Other" for AFMA Agribusiness Field Music/Sound Music)
        /// </summary>
        string ExtDisplayCode { get; }

        /// <summary>
        /// a user friendly description of the wire (i.e. IxlaNex Headline Wire for MULTIN_Lisbon).
        /// </summary>
        string Description { get; }

        /// <summary>
        /// the name of the service if the wire is owned by a thired-party provider. Empty for wires
        /// owned by IxlaNex.
        /// </summary>
        string ProviderSvc { get; }

        /// <summary>
        /// the name of the provider if the wire is owned by a thired-party provider. Empty for wires
        /// owned by IxlaNex.
        /// </summary>
        string ProviderName { get; }

        /// <summary>
        /// wire name without the provider name
        /// </summary>
        string ServiceName { get; }

        /// <summary>
        /// indicate whether the wite is entitled to the current user
        /// </summary>
        bool Entitled { get; }
            
        /// <summary>
        /// return true if the wire is a subwire
        /// </summary>
        bool IsSubWire { get; }

        /// <summary>
        /// return true if the wire service has subwires
        /// </summary>
        bool HasChildren { get; }

        /// <summary>
        /// if the the subwire is a subswire, retrieve the base wire service.
        /// </summary>
        IWireInfo BaseWireInfo { get; }

        /// <summary>
        /// retrieval of all subwires
        /// </summary>
        List<IWireInfo> Children { get; }

        /// <summary>
        /// create a deep copy
        /// </summary>
        IWireInfo Clone();

        // user-define data (not used by the lib)
        object Tag { get; set;}

        /// <summary>
        /// debug only
        /// </summary>
        string ToString(bool debugInfo);

        /// <summary>
        /// alternative to ToString
        /// </summary>
        string ToStringExt();
    }
}
