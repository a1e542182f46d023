// Stand-in for the outside library Telerik RadControls for WPF: the grid controls the project places.
namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.GridView;

    /// <summary>The data grid (see GridViewDataControl).</summary>
    public class RadGridView : GridViewDataControl
    {
    }

    /// <summary>The tree list: a grid whose columns the project shows and hides by name.</summary>
    public class RadTreeListView : GridViewDataControl
    {
    }
}
