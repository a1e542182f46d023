namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// The program's date picker: the WPF DatePicker under the name the tools' XAML and behaviours
    /// use (the filter control's from/to dates, the P&amp;L calculator's highlighted picker, the menu
    /// behaviour that closes open drop-downs through IsDropDownOpen).
    /// </summary>
    public class ATDatePicker : DatePicker
    {
    }
}
