/*
 * Bindable symbol model whose name and description raise property-change notifications. The symbol
 * type is a plain auto-property and raises none.
 */
using Tellevex.Ralrivik.Commons;
using Tellevex.WealthLab.Enums;


namespace Tellevex.AdvancedChart.Models
{
    public class Symbol : ViewModelBase
    {
        string _description;
        string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Strings compare by value, so assigning an equal string raises no notification.
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        public SymbolType Type { get; set; }
    }
}
