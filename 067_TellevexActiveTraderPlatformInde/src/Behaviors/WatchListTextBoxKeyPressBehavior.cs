/*
 * Gives a TextBox hosted in a RadGridView cell spreadsheet-style keys while the cell is being
 * edited. PreviewKeyDown lets the key be inspected before the text box handles it: Enter commits
 * and reselects the row, Up and Down move to the neighbouring row, and Left or Right at the ends
 * of the text move to the neighbouring cell, each move reopening the editor through MoveAndEdit.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class WatchListTextBoxKeyPressBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += TextBox_KeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewKeyDown -= TextBox_KeyDown;
        }

        void SelectAndBeginEdit(ICommand navCommand)
        {
            navCommand.Execute(null);
            RadGridViewCommands.BeginEdit.Execute(null);
        }

        bool IsLastCell(RadGridView dataGrid, GridViewCell cell)
        {
            var row = cell.ParentRow;
            var rowDataItem = row.DataContext;
            var lastCell = row.Cells.LastOrDefault(x => x.IsEnabled && x.Visibility == Visibility.Visible);
            return cell.Equals(lastCell) && dataGrid.Items.Count > 0 && rowDataItem.Equals(dataGrid.Items[dataGrid.Items.Count - 1]);
        }

        void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored unless the text box sits in a GridViewCell that is in edit mode, so
            // the behavior does nothing outside grid editing.
            var cell = AssociatedObject.FindParent<GridViewCell>();

            if (cell == null || !cell.IsInEditMode)
            {
                return;
            }

            // Captured before any move, so MoveAndEdit calls BeginEdit on this same grid after the
            // current cell has changed.
            var gridViewDataControl = cell.ParentRow.GridViewDataControl;
            switch (e.Key)
            {
                case Key.Enter:
                    // After committing, the row's item is made the grid's current item and
                    // selected; the null check covers a row no longer attached to a grid. The
                    // Enter key itself is left unhandled.
                    cell.CommitEdit();
                    if (cell.ParentRow.GridViewDataControl != null)
                    {
                        cell.ParentRow.GridViewDataControl.CurrentItem = cell.ParentRow.DataContext;
                        RadGridViewCommands.SelectCurrentUnit.Execute(null);
                    }
                    break;
                case Key.Up:
                    {
                        var row = cell.ParentRow;

                        // Position of the edited row's item; on the first row (index 0) the key
                        // falls through unhandled.
                        var index = row.GridViewDataControl.Items.IndexOf(row.DataContext);
                        if (index > 0)
                        {
                            MoveAndEdit(RadGridViewCommands.MoveUp, gridViewDataControl);
                            e.Handled = true;
                            return;
                        }
                    }
                    break;
                case Key.Down:
                    {
                        var row = cell.ParentRow;

                        var index = row.GridViewDataControl.Items.IndexOf(row.DataContext);
                        // Moves only when a row exists below: index 4 of 5 items stays put.
                        if (index < row.GridViewDataControl.Items.Count - 1)
                        {
                            MoveAndEdit(RadGridViewCommands.MoveDown, gridViewDataControl);
                            e.Handled = true;
                            return;
                        }
                    }
                    break;
                case Key.Left:
                    // Allow default handling for Left arrow key if there is selected text in the edit text of the cell.
                    if (AssociatedObject.SelectedText == null || AssociatedObject.SelectedText.Length == 0)
                    {
                        // With no selection, only a caret at position 0 leaves the cell for the
                        // previous one.
                        if (AssociatedObject.CaretIndex == 0)
                        {
                            MoveAndEdit(RadGridViewCommands.MovePrevious, gridViewDataControl);
                        }
                    }

                    break;
                case Key.Right:
                    // True only when the caret sits after the last character: for "ABC", caret 3
                    // moves (3 > 2) while caret 2 does not, and empty text moves at once.
                    if (AssociatedObject.CaretIndex > AssociatedObject.Text.Length - 1)
                    {
                        MoveAndEdit(RadGridViewCommands.MoveNext, gridViewDataControl);
                    }

                    break;
            }
            // Only Up and Down moves are marked handled; other keys still get the text box and
            // grid default handling after any move.
            e.Handled = false;
        }

        private void MoveAndEdit(ICommand firstCommand, GridViewDataControl grid)
        {
            // The navigation command changes the grid's current cell first, so BeginEdit opens the
            // editor in the new cell.
            firstCommand.Execute(null);
            grid.BeginEdit();
        }

        private void MoveToHomeAndEdit()
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                RadGridViewCommands.MoveHome.Execute(null);
                RadGridViewCommands.MoveTop.Execute(null);
                RadGridViewCommands.SelectCurrentUnit.Execute(null);
                RadGridViewCommands.BeginEdit.Execute(null);
            }));
        }
    }
}
