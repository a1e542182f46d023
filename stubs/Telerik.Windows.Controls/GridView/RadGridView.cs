// Stand-in for the outside library Telerik RadControls for WPF: the grid controls the project places.
namespace Telerik.Windows.Controls
{
    using System.Windows;
    using Telerik.Windows.Controls.GridView;

    /// <summary>The data grid (see GridViewDataControl).</summary>
    public class RadGridView : GridViewDataControl
    {
        /// <summary>The template of the child grid a hierarchical row expands into.</summary>
        public static readonly DependencyProperty HierarchyChildTemplateProperty =
            DependencyProperty.Register("HierarchyChildTemplate", typeof(DataTemplate), typeof(RadGridView));

        public DataTemplate HierarchyChildTemplate
        {
            get { return (DataTemplate)GetValue(HierarchyChildTemplateProperty); }
            set { SetValue(HierarchyChildTemplateProperty, value); }
        }
    }

    /// <summary>The tree list: a grid whose columns the project shows and hides by name.</summary>
    public class RadTreeListView : GridViewDataControl
    {
    }
}
