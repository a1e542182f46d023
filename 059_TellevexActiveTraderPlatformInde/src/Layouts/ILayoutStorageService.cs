using System.Collections.Generic;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    /// <summary>
    /// The saved layouts, one request at a time: the names of all saved layouts (filled into the
    /// given list), one layout by name, saving a layout, and deleting a layout by name.
    /// </summary>
    public interface ILayoutStorageService : IService<IList<string>, bool>,
                                             IService<string, LayoutProperties>,
                                             IService<LayoutProperties, bool>,
                                             IService<string, bool>
    {
    }
}
