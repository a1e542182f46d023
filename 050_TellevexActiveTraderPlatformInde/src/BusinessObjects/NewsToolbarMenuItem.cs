/*
 * Holds a toolbar menu entry's id and name. Each setter raises a change notification on every
 * assignment, even when the new value equals the old one.
 */
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class NewsToolbarMenuItem : ObservableObject
    {
        private string _id;
        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                this.RaisePropertyChanged("Name");
            }
        }
    }
}
