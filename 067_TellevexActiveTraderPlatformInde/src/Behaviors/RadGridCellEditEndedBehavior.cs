/*
 * Reacts to a RadGridView's finished cell edits: a cancel is passed on to the grid's own
 * CancelEdit, and a commit that leaves the "SymbolBox" text box blank while the grid holds fewer
 * than two items is cancelled with a warning dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class RadGridCellEditEndedBehavior : Behavior<RadGridView>
    {
        /// <summary>
        /// Set while this behavior is cancelling an edit itself, so a Cancel-action CellEditEnded
        /// raised during that cancel does not call CancelEdit again.
        /// </summary>
        private bool _cancellingUpdate;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.CellEditEnded += RadGridView_CellEditEnded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.CellEditEnded -= RadGridView_CellEditEnded;
        }

        private void RadGridView_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            switch (e.EditAction)
            {
                case GridViewEditAction.Cancel:
                {
                    if (!_cancellingUpdate)
                    {
                        _cancellingUpdate = true;
                        ExecuteCancel();
                        _cancellingUpdate = false;
                    }
                }
                    break;
                case GridViewEditAction.Commit:
                {
                    // Only commits from a cell whose editor contains a TextBox named "SymbolBox"
                    // are checked; any other commit passes untouched.
                    var txtBox = e.Cell.FindChildByType<TextBox>();
                    if (txtBox == null || txtBox.Name != "SymbolBox")
                    {
                        return;
                    }

                    // With zero or one item, a blank or whitespace symbol would leave the list
                    // empty, so the edit is rolled back: one row edited to " " is cancelled, while
                    // the same edit with two rows commits.
                    if (AssociatedObject.Items.Count < 2 && string.IsNullOrWhiteSpace(txtBox.Text))
                    {
                        _cancellingUpdate = true;
                        ExecuteCancel();
                        new ATMessageWindow(string.Empty, "You need at least one symbol in a watch list.", MessageButtonType.Ok, MessageIconType.Warning).ShowDialog();

                        _cancellingUpdate = false;
                    }
                }
                    break;
            }
        }

        private void ExecuteCancel()
        {
            AssociatedObject.CancelEdit();
        }
    }
}
