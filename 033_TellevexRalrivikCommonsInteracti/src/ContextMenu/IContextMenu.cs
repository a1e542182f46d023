using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;

namespace Tellevex.Ralrivik.Commons.Interactivity.ContextMenu
{
    /// <summary>
    /// A context menu described as a tree of items to be rendered by a view.
    /// </summary>
    public interface IContextMenu
    {
	    IList<IMenuItem> MenuItems { get; }
    }

    /// <summary>
    /// One entry in a context menu; a separator item uses no command or text, and MenuItems holds a
    /// submenu.
    /// </summary>
    public interface IMenuItem
    {
	    /// <summary>
	    /// Gets the command that will be executed when the command menu item is selected
	    /// </summary>
	    ICommand Command {get;}
	    /// <summary>
	    /// Gets the parameter that is passed to the command when the menu item is selected
	    /// </summary>
	    object CommandParameter {get;}
	    /// <summary>
	    /// Gets the flag which indicated whether menu item is checked
	    /// </summary>
	    bool IsChecked { get; }
	    /// <summary>
	    /// Gets the flag which indicated whether menu item is visible
	    /// </summary>
	    bool IsVisible { get; }
	    /// <summary>
	    /// Gets the flag which indicated whether this menu item is a separator bar
	    /// </summary>
	    bool IsSeparator { get; }
	    /// <summary>
	    /// Gets the display name of the menu item
	    /// </summary>
	    string DisplayName { get; }
	    /// <summary>
	    /// Gets the string that is inserted in a tool tip that is associated with the menu item element
	    /// </summary>
	    string TooltipDescription { get; }
	    /// <summary>
	    /// Gets the menu items that can be navigated via this menu element.
	    /// </summary>
	    IList<IMenuItem> MenuItems { get; }
	}
}
