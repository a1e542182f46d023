/*
 * Closes the attached RadContextMenu whenever one of its items raises ItemClick.
 */
using System.Windows.Interactivity;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
	/// <summary>
	/// Closes RadContextMenu when any of its items has been clicked:
	/// <i:Interaction.Behaviors>
	///     <behaviors:RadContextMenuCloseOnItemClickBehavior />
	/// </i:Interaction.Behaviors>    
	/// </summary>
	public class RadContextMenuCloseOnItemClickBehavior : Behavior<RadContextMenu>
	{
		/// <summary>
		/// Created once in the constructor, so OnDetaching removes the same delegate instance that
		/// OnAttached added.
		/// </summary>
		private readonly RadRoutedEventHandler OnMenuItemClickEventhandler;

		public RadContextMenuCloseOnItemClickBehavior()
		{
			this.OnMenuItemClickEventhandler = this.OnMenuItemClick;
		}
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.ItemClick += this.OnMenuItemClickEventhandler;
		}

		private void OnMenuItemClick(object sender, RadRoutedEventArgs e)
		{
			// Sender is expected to be the menu the handler was attached to.
			var menu = sender as RadContextMenu;
			menu.IsOpen = false;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.ItemClick -= this.OnMenuItemClickEventhandler;
		}
	}

}
