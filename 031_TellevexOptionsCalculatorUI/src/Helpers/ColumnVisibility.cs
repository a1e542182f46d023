namespace Tellevex.OptionsCalculator.UI.Helpers
{
    using System.Windows;
    using Of=Tellevex.OptionsCalculator.Common;
    using Telerik.Windows.Controls;
    using System.ComponentModel.Composition;
    using Tellevex.OptionsCalculator.Common.Services;

    /// <summary>
    /// Show/hide columns control in telerik tree grid view
    /// </summary>
    public class ColumnVisibility
    {
        /// <summary>
        /// Gets or sets make instance of logger via MEF
        /// </summary>
        [Import(typeof(IApplicationLogger))]
        public static IApplicationLogger IsolatedStorageLogger { get; set; }
                                                  
        /// <summary>
        /// Show greeks property
        /// </summary>
        public static readonly DependencyProperty ShowGreeksProperty =
            DependencyProperty.RegisterAttached(
                "ShowGreeks",
                typeof(bool),
                typeof(ColumnVisibility),
                new PropertyMetadata(false, ShowGreeksPropertyChangedCallback));

        /// <summary>
        /// Gets show greeks property
        /// </summary>
        /// <param name="obj">dependency object</param>
        /// <returns>true if show greeks columns</returns>
        public static bool GetShowGreeks(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowGreeksProperty);
        }

        /// <summary>
        /// Sets show greeks property
        /// </summary>
        /// <param name="obj">dependency object</param>
        /// <param name="value">value</param>
        public static void SetShowGreeks(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowGreeksProperty, value);
        }

        /// <summary>
        /// Method when show greeks property changed
        /// </summary>
        /// <param name="d">dependency object</param>
        /// <param name="e">dependency changed args</param>
        private static void ShowGreeksPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as RadTreeListView;
            if (grid == null)
            {
                return;
            }

            // Touches the columns named Col1 to Col10 only; the loop bound 11 is exclusive.
            for (int i = 1; i < 11; i++)
            {
                var columnName = "Col" + i.ToString();
                // Columns missing from the grid are skipped, so a grid may define only some of
                // these names.
                var column = grid.Columns[columnName];
                if (column != null)
                {
                    // Every listed column takes the same visibility as the new attached value; the
                    // change is ignored on anything that is not a RadTreeListView.
                    column.IsVisible = (bool)e.NewValue;
                }
            }
        }
    }
}
