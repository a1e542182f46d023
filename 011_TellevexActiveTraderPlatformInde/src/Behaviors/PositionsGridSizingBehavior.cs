/*
 * Each time a mouse button is pressed on the attached control, lifts the MaxHeight limit on
 * ControlToAdjust and sets its Height as a local value equal to its current height. From then on
 * the control keeps that fixed height.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Interactivity;

	public class PositionsGridSizingBehavior : Behavior<Control>
	{
			#region Properties
		#region ControlToAdjust
	    public Control ControlToAdjust
		{
			get { return (Control) this.GetValue(ControlToAdjustProperty); }
		    set { this.SetValue(ControlToAdjustProperty, value); }
		}
	
		/// <summary>
		/// Defaults to null; the mouse handler dereferences it, so it must be set before any press.
		/// </summary>
		public static readonly DependencyProperty ControlToAdjustProperty =
			DependencyProperty.Register("ControlToAdjust", typeof(Control), typeof(PositionsGridSizingBehavior), new PropertyMetadata(null));
		#endregion
			#endregion
	
		protected override void OnAttached()
		{
			base.OnAttached();
			// PreviewMouseDown tunnels, so this runs before child elements handle the press.
			AssociatedObject.PreviewMouseDown += AssociatedObject_PreviewMouseDown;
		}
	
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.PreviewMouseDown -= AssociatedObject_PreviewMouseDown;
		}
	
		private void AssociatedObject_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ControlToAdjust.MaxHeight = double.PositiveInfinity;
			// Assigning Height its own value (or its rendered height when automatic) sets it as a
			// local value, fixing the control at that height.
			ControlToAdjust.Height = double.IsNaN(ControlToAdjust.Height) ? ControlToAdjust.ActualHeight : ControlToAdjust.Height;
		}
	}
}
