using System.Windows.Controls;

namespace Tellevex.Components
{
    /// <summary>
    /// Combo box of the chart settings; its look comes from the TellevexChartComboBoxStyle that callers set.
    /// </summary>
    public class ChartComboBox : ComboBox
    {
    }
}
