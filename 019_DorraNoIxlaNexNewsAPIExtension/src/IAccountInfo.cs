/*
 * Exposes the list of wires an account is entitled to, as AccounttInfoImp builds it.
 */
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IAccountInfo
    {
        List<IWireInfo> EntitledWiresExternal
        {
            get;
        }

    }
}
