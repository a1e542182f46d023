using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    /// <summary>
    /// Answers the layout requests of LayoutManager and ToolWindowLayout from the layout list of
    /// the layout storage, which keeps it in the user's preferences. A layout is known by its
    /// name: saving replaces the layout of the same name or adds it, and every change writes the
    /// whole list back.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILayoutStorageService))]
    public class LayoutStorageService : ILayoutStorageService
    {
        private readonly ILayoutStorage _layoutStorage;

        [ImportingConstructor]
        public LayoutStorageService(ILayoutStorage layoutStorage)
        {
            _layoutStorage = layoutStorage;
        }

        public void Execute(Request<IList<string>, bool> request)
        {
            List<LayoutProperties> layouts;
            bool loaded = _layoutStorage.LoadLayouts(string.Empty, out layouts);
            foreach (var layout in layouts)
            {
                request.RequestParams.Add(layout.Name);
            }
            request.InvokeComplete(loaded);
        }

        public void Execute(Request<string, LayoutProperties> request)
        {
            List<LayoutProperties> layouts;
            _layoutStorage.LoadLayouts(string.Empty, out layouts);
            request.InvokeComplete(layouts.FirstOrDefault(layout => layout.Name == request.RequestParams));
        }

        public void Execute(Request<LayoutProperties, bool> request)
        {
            List<LayoutProperties> layouts;
            _layoutStorage.LoadLayouts(string.Empty, out layouts);
            var saved = request.RequestParams;
            int index = layouts.FindIndex(layout => layout.Name == saved.Name);
            if (index < 0)
            {
                layouts.Add(saved);
            }
            else
            {
                layouts[index] = saved;
            }
            request.InvokeComplete(_layoutStorage.SaveLayouts(string.Empty, layouts));
        }

        public void Execute(Request<string, bool> request)
        {
            List<LayoutProperties> layouts;
            _layoutStorage.LoadLayouts(string.Empty, out layouts);
            bool removed = layouts.RemoveAll(layout => layout.Name == request.RequestParams) > 0;
            request.InvokeComplete(removed && _layoutStorage.SaveLayouts(string.Empty, layouts));
        }
    }
}
