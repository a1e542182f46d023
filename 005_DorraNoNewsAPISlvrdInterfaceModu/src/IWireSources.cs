using System;
using System.Collections.Generic;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// A wire list with lookup by base wire code.
    /// </summary>
    internal interface IWireSources
    {
        List<IWireInfo> Masters { get; }

        bool FindBaseWireInfo(string basewirecode, out IWireInfo baseinfo);

        List<IWireInfo> GetAll();
    }
}
