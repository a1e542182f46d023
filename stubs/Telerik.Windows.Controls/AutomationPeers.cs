// Stand-in for the outside library Telerik RadControls for WPF: the automation peers the project uses to
// open and close menus from code.
namespace Telerik.Windows.Controls
{
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;

    public class RadMenuItemAutomationPeer : MenuItemAutomationPeer
    {
        public RadMenuItemAutomationPeer(RadMenuItem owner)
            : base(owner)
        {
        }

        /// <summary>Acts as a click: a leaf item runs its command and closes the menu, a header opens its submenu.</summary>
        public void Invoke()
        {
            ((IInvokeProvider)this).Invoke();
        }

        /// <summary>Closes the submenu of a header item.</summary>
        public void Collapse()
        {
            ((IExpandCollapseProvider)this).Collapse();
        }
    }

    public class RadContextMenuAutomationPeer : FrameworkElementAutomationPeer
    {
        public RadContextMenuAutomationPeer(RadContextMenu owner)
            : base(owner)
        {
        }

        /// <summary>Opens the menu on the element it is set on, raising Opening as a click would.</summary>
        public void Expand()
        {
            ((RadContextMenu)Owner).Open(null);
        }

        public void Collapse()
        {
            ((RadContextMenu)Owner).IsOpen = false;
        }
    }
}
