/*
 * Code-behind for a XAML resource dictionary. Its empty constructor adds nothing, so any entries
 * come from the XAML side of this partial class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace Tellevex.ActiveTrader.WPF.ATP.Themes.Controls
{
    /// <summary>
    /// Interaction logic for XamDataChartResources.xaml
    /// </summary>
    public partial class XamDataChartResources : ResourceDictionary
    {
        public XamDataChartResources()
        {
        }
    }
}
