/*
 * Extension methods that create a tool view through an IViewLocator and prepare it for use. The
 * locator adds a view for the tool name, the view is seeded with the contexts, and then it is
 * activated; when no view comes back, nothing else happens. CreateAndAddView also hands the view
 * to the layout service, with any matching control properties, before activating it.
 */
using System.Linq;
using System.Windows.Controls;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class ViewLocatorExtension
    {
        public static UserControl CreateView(this IViewLocator viewLocator, string toolName, Context context)
        {
            // The context is cloned and wrapped in a one-element list, and a null context becomes
            // a null list rather than an empty one.
            var contextList = context != null ? new System.Collections.Generic.List<Context> { context.Clone() } : null;
            return CreateView(viewLocator, toolName, contextList);
        }

        public static UserControl CreateView(this IViewLocator viewLocator, string toolName, System.Collections.Generic.List<Context> contextList)
        {
            var view = viewLocator.AddView(toolName, contextList, true);
            // A null view skips seeding and activation, and null is returned to the caller.
            if (view != null)
            {
                viewLocator.SeedView(toolName, view, contextList);
                viewLocator.ActivateView(view);
            }
            return view;
        }

        public static UserControl CreateAndAddView(this IViewLocator viewLocator, string toolName, Context context, System.Collections.Generic.IEnumerable<System.Lazy<IControlProperties>> controlProperties, ILayoutService layoutService)
        {
            var contextList = context != null ? new System.Collections.Generic.List<Context> { context.Clone() } : null;
            var view = viewLocator.AddView(toolName, contextList, true);
            if (view != null)
            {
                viewLocator.SeedView(toolName, view, contextList);
                // The match forces each Lazy's Value in turn until one has a ContractName equal to
                // toolName. With no match, null control properties go to the layout service.
                var viewProperties = controlProperties.FirstOrDefault(a => a.Value.ContractName == toolName);
                var controlProperty = viewProperties == null ? null : viewProperties.Value;
                layoutService.AddUIComponent(view, controlProperty, (ToolProperties) null);
                viewLocator.ActivateView(view);
            }
            return view;
        }
    }
}
