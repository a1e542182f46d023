// Stand-in for the outside library Telerik RadControls for WPF: the grid's current item and a cell's commit
// of its edit, as the watch list's text box behaviour (Enter commits and selects the row) uses them.
namespace Telerik.Windows.Controls.GridView
{
    public partial class GridViewDataControl
    {
        /// <summary>The item of the current row; SelectCurrentUnit selects it and the move commands start from it.</summary>
        public object CurrentItem
        {
            get { return _currentItem; }
            set { _currentItem = value; }
        }
    }

    public partial class GridViewCell
    {
        /// <summary>Leaves edit mode, writing the editor's text back to the item; false when the cell was not editing.</summary>
        public bool CommitEdit()
        {
            return EndEdit(GridViewEditAction.Commit);
        }
    }
}
