/*
 * When fired, moves its target element to the configured Grid row, column, or both. GridRow and
 * GridColumn are nullable, and a null value leaves that Grid attached property on the target
 * untouched, so the action can change only the row or only the column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class SetGridSettingsAction : TargetedTriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty GridRowProperty = DependencyProperty.Register("GridRow", typeof(int?), typeof(SetGridSettingsAction), null);
        public static readonly DependencyProperty GridColumnProperty = DependencyProperty.Register("GridColumn", typeof(int?), typeof(SetGridSettingsAction), null);


        [Category("Grid")]
        [Description("Row Property")]
        public int? GridRow
        {
            get
            {
                return (int?)GetValue(GridRowProperty);
            }
            set
            {
                SetValue(GridRowProperty,value);
            }
        }

        [Description("Column Property")]
        [Category("Grid")]
        public int? GridColumn
        {
            get
            {
                return (int?)GetValue(GridColumnProperty);
            }
            set
            {
                SetValue(GridColumnProperty, value);
            }
        }

        protected override void Invoke(object o)
        {
            if (Target != null)
            {
                // Example: GridRow 2 with GridColumn null moves the target to row 2 and keeps its
                // current column.
                if (GridRow.HasValue)
                {
                    Grid.SetRow(Target, (int)GridRow);
                }
                if (GridColumn.HasValue)
                {
                    Grid.SetColumn(Target, (int)GridColumn);
                }
            }
        }
    }
}
