/*
 * As the attached RadContextMenu opens, checks whether the click landed on a grid row, a column
 * header or elsewhere in a RadGridView, with rows checked first. It then sets IsRowSelected,
 * IsHeaderSelected, IsGridSelected and SelectedColumn to match. A row click can also change the
 * grid's selection, as governed by RowSelectionEnabled and AllowMultiSelect, both true by default.
 */
using System.Windows.Input;
using System.Windows.Interactivity;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
	public class RadGridContextMenuBehavior : Behavior<RadContextMenu>
	{
		#region Public dependency properties

		/// <summary>
		/// No metadata is given, so the flags default to false and SelectedColumn to null.
		/// </summary>
		public static readonly DependencyProperty IsRowSelectedProperty =
	  DependencyProperty.Register("IsRowSelected", typeof(bool), typeof(RadGridContextMenuBehavior), null);

		public static readonly DependencyProperty IsHeaderSelectedProperty =
DependencyProperty.Register("IsHeaderSelected", typeof(bool), typeof(RadGridContextMenuBehavior), null);

		public static readonly DependencyProperty IsGridSelectedProperty =
DependencyProperty.Register("IsGridSelected", typeof(bool), typeof(RadGridContextMenuBehavior), null);

		public static readonly DependencyProperty SelectedColumnProperty =
DependencyProperty.Register("SelectedColumn", typeof(string), typeof(RadGridContextMenuBehavior), null);

		public bool RowSelectionEnabled { get; set; }
		public bool AllowMultiSelect { get; set; }
		public bool IsRowSelected
		{
			get { return (bool)this.GetValue(IsRowSelectedProperty); }
			set { this.SetValue(IsRowSelectedProperty, value); }
		}
		public bool IsHeaderSelected
		{
			get { return (bool)this.GetValue(IsHeaderSelectedProperty); }
			set { this.SetValue(IsHeaderSelectedProperty, value); }
		}
		public bool IsGridSelected
		{
			get { return (bool)this.GetValue(IsGridSelectedProperty); }
			set { this.SetValue(IsGridSelectedProperty, value); }
		}
		public string SelectedColumn
		{
			get { return (string)this.GetValue(SelectedColumnProperty); }
			set { this.SetValue(SelectedColumnProperty, value); }
		}
		#endregion

		#region Construction

		public RadGridContextMenuBehavior()
		{
			this.AllowMultiSelect = true;
			RowSelectionEnabled = true;
		}
		#endregion


		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.Opening += this.OnRadContextMenuOpening;
		}

		void OnRadContextMenuOpening(object sender, RadRoutedEventArgs e)
		{
			var clickedRadGridViewRow = this.AssociatedObject.GetClickedElement<GridViewRow>();
			var clickedRadGridViewHeader = this.AssociatedObject.GetClickedElement<GridViewHeaderCell>();
			var clickedRadGridViewElement = this.AssociatedObject.GetClickedElement<RadGridView>();

			// Only IsHeaderSelected is reset on every open. If nothing matches, the other flags
			// keep their previous values.
			this.IsHeaderSelected = false;
			if (clickedRadGridViewRow != null)
			{
				if (this.RowSelectionEnabled)
				{
					// Clears the whole selection when multi-select is off and the row is not the
					// only selected one. It also clears it when the row is unselected and the
					// modifiers are not exactly Ctrl or exactly Shift. Example: rows 1-2 selected,
					// right-click row 5 with no keys: the selection becomes row 5 alone.
					if (!this.AllowMultiSelect && (clickedRadGridViewRow.GridViewDataControl.SelectedItems.Count != 1 || !clickedRadGridViewRow.IsSelected) ||
						(!clickedRadGridViewRow.IsSelected && Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != ModifierKeys.Shift))
					{
						clickedRadGridViewRow.GridViewDataControl.UnselectAll();
					}
					else
					{
						// Otherwise the row is toggled off first, so setting it true below is a
						// change of value.
						clickedRadGridViewRow.IsSelected = false;
					}

					clickedRadGridViewRow.IsSelected = true;
				}
				this.IsRowSelected = true;
				this.IsGridSelected = false;
				// Only a row click makes the menu visible here.
				this.AssociatedObject.Visibility = Visibility.Visible;
			}
			else if (clickedRadGridViewHeader != null)
			{
				// Records the UniqueName of the clicked header's column.
				this.SelectedColumn = clickedRadGridViewHeader.Column.UniqueName;
				this.IsHeaderSelected = true;
				this.IsRowSelected = false;
				this.IsGridSelected = false;
			}
			else if (clickedRadGridViewElement != null)
			{
				this.IsGridSelected = true;
				this.IsRowSelected = false;
			}
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.Opening -= this.OnRadContextMenuOpening;
		}
	}
}
