using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The "edit custom list" dialog (EditCustomMBView): one slot per symbol of the market bar's
    /// custom list plus empty slots up to MaxSymbols; Save writes the valid symbols back to the
    /// preference and closes the dialog (DialogResult true).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class EditCustomMBViewModel : ObservableObject
    {
        public const int MaxSymbols = 10;
        private readonly IMarketBarPreference _preference;
        private bool? _dialogResult;

        [ImportingConstructor]
        public EditCustomMBViewModel(IMarketBarPreference preference)
        {
            _preference = preference;
            Items = new ObservableCollection<MarketBarItem>();
            foreach (var symbol in (_preference.MarketBarCustomLists ?? new ObservableCollection<string>()).Take(MaxSymbols))
            {
                Items.Add(new MarketBarItem { RequestedSymbol = symbol });
            }
            while (Items.Count < MaxSymbols)
            {
                Items.Add(new MarketBarItem());
            }
            SaveCommand = new RelayCommand<object>(o => Save());
        }

        public ObservableCollection<MarketBarItem> Items { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        /// <summary>
        /// Nothing is saved while a slot holds an invalid symbol.
        /// </summary>
        public void Save()
        {
            if (Items.Any(i => i.HasErrors))
            {
                return;
            }
            _preference.MarketBarCustomLists = new ObservableCollection<string>(
                Items.Select(i => i.RequestedSymbol).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());
            DialogResult = true;
        }

        public void Deactivate()
        {
            foreach (var item in Items)
            {
                item.CleanUp();
            }
        }
    }
}
