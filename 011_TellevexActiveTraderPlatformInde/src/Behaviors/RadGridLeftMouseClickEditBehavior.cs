/*
 * On a mouse press on the attached control, focuses the GridViewCell that is its direct logical
 * parent. A control whose Parent is not a GridViewCell is left alone.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
	using System.Windows.Controls;
	using System.Windows.Interactivity;
	using System.Windows.Threading;
	using System.Windows.Input;
	using Telerik.Windows.Controls.GridView;



	public class RadGridLeftMouseClickEditBehavior : Behavior<Control>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			// MouseDown bubbles, so it is not seen if a child marks the press handled.
			this.AssociatedObject.MouseDown += this.AssociatedObject_MouseDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.MouseDown -= this.AssociatedObject_MouseDown;
		}

		void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var cell = this.AssociatedObject.Parent as GridViewCell;
			if (cell != null)
			{
				cell.Focus();
			}
		}
	}
}
