/*
 * Changes arrow-key handling on the attached RadGridView. While a cell is being edited, Left and
 * Right first move the caret or collapse the selection inside its TextBox, and leave the cell only
 * at the edge of the text. Up and Down always run the grid's move commands. After any move, cells
 * in read-only columns are skipped, the reached cell is selected, and a one-shot timer starts
 * editing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Microsoft.Expression.Interactivity.Core;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
	/// <summary>
	/// This behavior allows the user to navigate cells in edit mode using the Key.Left and Key.Right keys.
	/// </summary>
	public class RadGridCellKeyboardNavigationBehavior : Behavior<RadGridView>
	{
		private KeyEventHandler _previewKeyDownEventHandler;
		/// <summary>
		/// One-shot timer: Tick stops it and then runs BeginEdit, so editing starts on the
		/// dispatcher about 50 ms after the key handling returns.
		/// </summary>
		private DispatcherTimer _keyDownTimer;


		public RadGridCellKeyboardNavigationBehavior()
		{
			this._previewKeyDownEventHandler = new KeyEventHandler(this.watchListGrid_PreviewKeyDown);
			// Send is the highest dispatcher priority. base.Dispatcher belongs to the thread that
			// creates the behavior.
			this._keyDownTimer = new DispatcherTimer(DispatcherPriority.Send, base.Dispatcher);
			this._keyDownTimer.Tick += (s, par) =>
												{
													_keyDownTimer.Stop();
													RadGridViewCommands.BeginEdit.Execute(null);
												};
			this._keyDownTimer.Interval = TimeSpan.FromMilliseconds(50);
		}


		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.PreviewKeyDown += this._previewKeyDownEventHandler;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.PreviewKeyDown -= this._previewKeyDownEventHandler;
		}

		private void watchListGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			ICommand commandToExecute = null;

			switch (e.Key)
			{
				case Key.Left:
					GridViewCell currentCell = this.AssociatedObject.CurrentCell;
					// The editor is found only while the current cell is in edit mode. Otherwise
					// no command is chosen, and the key is left to the grid.
					GridViewEditorPresenter editor = currentCell != null ? currentCell.Content as GridViewEditorPresenter : null;
					if (editor != null)
					{
						var textbox = editor.Content as TextBox;
						if (textbox != null && textbox.SelectionLength > 0)
						{
							// With text selected, Left collapses the caret to the selection start
							// instead of moving.
							textbox.CaretIndex = textbox.SelectionStart;
							e.Handled = true;
						}
						else if (textbox != null && textbox.SelectionLength == 0 && textbox.CaretIndex > 0)
						{
							// Example: caret 3 moves to 2.
							textbox.CaretIndex = textbox.CaretIndex - 1;
							e.Handled = true;
						}
						else
							commandToExecute = RadGridViewCommands.MoveLeft;
					}

					break;
				case Key.Right:
					GridViewCell currCell = this.AssociatedObject.CurrentCell;
					GridViewEditorPresenter cellEditor = currCell != null ? currCell.Content as GridViewEditorPresenter : null;
					if (cellEditor != null)
					{
						var textbox = cellEditor.Content as TextBox;
						// Selection end is start plus selected length: start 2 with "abc" selected
						// gives 5.
						int selectionEnd = textbox != null ? textbox.SelectionStart + textbox.SelectedText.Length : 0;
						if (textbox != null && textbox.SelectionLength > 0 && selectionEnd <= textbox.Text.Length)
						{
							textbox.CaretIndex = selectionEnd;
							e.Handled = true;
						}
						else if (textbox != null && textbox.SelectionLength == 0 && textbox.CaretIndex < textbox.Text.Length)
						{
							textbox.CaretIndex = textbox.CaretIndex + 1;
							e.Handled = true;
						}
						else
							commandToExecute = RadGridViewCommands.MoveRight;
					}
					break;
				case Key.Up:
					commandToExecute = RadGridViewCommands.MoveUp;
					break;
				case Key.Down:
					commandToExecute = RadGridViewCommands.MoveDown;
					break;
				default:
					commandToExecute = null;
					break;
			}

			if (commandToExecute == null)
				return;
			bool continueNavigation = true;
			GridViewCell prevCell = null;
			// Repeats the move while the reached column is read-only and the move still changes
			// CurrentCell, stopping at an editable cell or the grid edge. Example: with column B
			// read-only, Right from A passes B and stops at C.
			while (continueNavigation && prevCell != this.AssociatedObject.CurrentCell)
			{
				prevCell = this.AssociatedObject.CurrentCell;
				commandToExecute.Execute(null);
				continueNavigation = this.AssociatedObject.CurrentCell.DataColumn.IsReadOnly;
			}
			RadGridViewCommands.SelectCurrentUnit.Execute(null);
			this._keyDownTimer.Start();
			// Marked handled so the grid does not process the arrow key again.
			e.Handled = true;
		}
	}
}
