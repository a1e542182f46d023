using System.ComponentModel;
using System.Runtime.Serialization;

namespace Tellevex.Kali.Common.PAL
{
    /// <summary>
    /// Base of the view models and bindable objects: raises PropertyChanged for the names it is
    /// given. Marked as a data contract with no members of its own, so that data-contract classes
    /// can derive from it.
    /// </summary>
    [DataContract]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises one event per argument, in the order given; cached event arguments can be passed
        /// one at a time or as an array.
        /// </summary>
        protected void RaisePropertyChanged(params PropertyChangedEventArgs[] args)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null || args == null)
            {
                return;
            }
            foreach (PropertyChangedEventArgs e in args)
            {
                handler(this, e);
            }
        }
    }
}
