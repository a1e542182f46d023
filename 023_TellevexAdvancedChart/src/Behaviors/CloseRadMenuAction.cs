/*
 * Trigger action that takes its target element and, if it is a Telerik RadMenuItem, invokes that
 * item through a RadMenuItemAutomationPeer. Targets of any other type are ignored.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows;
    using System.Windows.Interactivity;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Close Rad Menu Action.
    /// </summary>
    public class CloseRadMenuAction : TargetedTriggerAction<UIElement>
    {
        /// <summary>
        /// Invokes CloseRadMenuAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var radMenuItem = this.TargetObject as RadMenuItem;
            if (radMenuItem != null)
            {
                // A new peer is created on every invocation and nothing holds on to it afterwards.
                RadMenuItemAutomationPeer radMenuItemPeer = new RadMenuItemAutomationPeer(radMenuItem);
                radMenuItemPeer.Invoke();
            }
        }
    }
}
