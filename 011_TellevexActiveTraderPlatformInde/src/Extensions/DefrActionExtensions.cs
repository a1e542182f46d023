/*
 * Builds an ordered list of dispatcher actions that add a named tool view to the layout. The
 * single-context overload wraps the context in a one-element list and hands off to the list
 * overload. That overload appends steps that add, seed, place and activate the view, then, when a
 * subject is given, notify observers with it. The steps share one captured control variable that
 * only the first step assigns, so they rely on being run in the order they were added, after this
 * method returns.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Controls;
    using Tellevex.ActiveTrader.ATP.Commons.Utilities;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.CommonUI.Services;

    /// <summary>
    /// Represents the DefrAction extension
    /// </summary>
    public static class DefrActionExtensions
    {
        /// <summary>
        /// Auto reset event
        /// </summary>
        private static AutoResetEvent resetEvent = new AutoResetEvent(true);
        
        /// <summary>
        /// Create's Add view steps
        /// </summary>
        /// <param name="steps">List of steps</param>
        /// <param name="toolName">Tool Name</param>
        /// <param name="context">Context</param>
        /// <param name="controlProperties">Control Properties</param>
        /// <param name="layoutService">Layout Service</param>
        /// <param name="viewLocator">View Locator</param>
        /// <param name="priority">Defr priority</param>
        /// <param name="toolProperties">Tool properties</param>
        /// <param name="subject">Subject</param>
        public static void CreateAddViewSteps(this List<DefrAction> steps, string toolName, Context context, IEnumerable<Lazy<IControlProperties>> controlProperties, ILayoutService layoutService, IViewLocator viewLocator, DefrDispatcherPriority priority = DefrDispatcherPriority.Normal, ToolProperties toolProperties = null, OmnitureSubject subject = null)
        {
            // A null context is passed on as a null list, not as a list holding null; a non-null
            // context is cloned before it is queued.
            List<Context> contextList = context != null ? new List<Context> { context.Clone() } : null;
            steps.CreateAddViewSteps(toolName, contextList, controlProperties, layoutService, viewLocator, priority, toolProperties, subject);
        }

        /// <summary>
        /// Create's Add view steps
        /// </summary>
        /// <param name="steps">List of steps</param>
        /// <param name="toolName">Tool Name</param>
        /// <param name="contextList">Context list</param>
        /// <param name="controlProperties">Control Properties</param>
        /// <param name="layoutService">Layout Service</param>
        /// <param name="viewLocator">View Locator</param>
        /// <param name="priority">Defr priority</param>
        /// <param name="toolProperties">Tool properties</param>
        /// <param name="subject">Subject</param>
        public static void CreateAddViewSteps(this List<DefrAction> steps, string toolName, List<Context> contextList, IEnumerable<Lazy<IControlProperties>> controlProperties, ILayoutService layoutService, IViewLocator viewLocator, DefrDispatcherPriority priority = DefrDispatcherPriority.Normal, ToolProperties toolProperties = null, OmnitureSubject subject = null)
        {
            // A blank or whitespace-only tool name adds no steps at all, leaving the list
            // unchanged.
            if (string.IsNullOrWhiteSpace(toolName))
            {
                return;
            }

            UserControl control = null;
            // Reading a.Value creates each lazy properties object in turn until one whose
            // ContractName equals the tool name is found.
            var toolPropertyValue = controlProperties.FirstOrDefault(a => a.Value.ContractName == toolName);
            var props = toolPropertyValue == null ? null : toolPropertyValue.Value;
            // The tool counts as multi-instance unless properties were found with MaxInstanceCount
            // exactly 1; for example, no match or a count of 2 both give true.
            bool multipleInstanceTool = props == null || !(props.MaxInstanceCount == 1);

            // Assigns the shared control that the following steps read; until this step has run,
            // control is still null.
            steps.Add(DefrAction.OnDispatcher(() => control = viewLocator.AddView(toolName, contextList, multipleInstanceTool), priority));
            steps.Add(DefrAction.OnDispatcher(() => viewLocator.SeedView(toolName, control, contextList), priority));
            steps.Add(DefrAction.OnDispatcher(() =>
            {
                // Placement is skipped when AddView returned no control.
                if (control != null)
                {
                    layoutService.AddUIComponent(control, props, toolProperties);
                }
            }, priority));

            steps.Add(DefrAction.OnDispatcher(() => viewLocator.ActivateView(control), priority));
            if (subject != null)
            {
                // The notification always uses Normal priority, whatever priority was passed in,
                // and is queued after the activation step.
                steps.Add(DefrAction.OnDispatcher(() => MessagingService<OmnitureSubject>.Instance.NotifyObservers(subject), DefrDispatcherPriority.Normal));
            }
        }
    }
}
