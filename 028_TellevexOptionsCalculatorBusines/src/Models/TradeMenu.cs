/*
 * Pairs a strategy name with an observable list of menu item strings.
 */
using System.Collections.ObjectModel;

namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    public class TradeMenu
    {
        public string Strategy { get; set; }
        public ObservableCollection<string> MenuItems { get; set; }

    }
}
