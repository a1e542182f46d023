/*
 * Wraps a value with display text and a selection flag for use in bindable lists, falling back to
 * the value's own ToString when no description is given.
 */
using System.ComponentModel;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	public class SelectableItem<T> : ObservableObject
	{
		private bool _isSelected;
		private static readonly PropertyChangedEventArgs IsSelectedPropertyArgs = new PropertyChangedEventArgs("IsSelected");
		
		public SelectableItem(T item, string description)
		{
			Item = item;
            // For example, item "AAPL" with an empty description gives "AAPL", and a null item
            // with no description gives null.
            Description = !string.IsNullOrEmpty(description) ? description : (item != null ? item.ToString() : null);
		}

		public T Item { get; private set; }
		public string Description { get; private set; }

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// This setter raises PropertyChanged on every assignment, even when the value is
				// unchanged.
				_isSelected = value;
				RaisePropertyChanged(IsSelectedPropertyArgs);
			}
		}
		public override string ToString()
		{
			// Boxing to object lets the null check work for any T, and a value-type T is never
			// null here.
			var anItem = Item as object;
            if (!string.IsNullOrEmpty(Description))
				return Description;

			if (anItem == null)
				return base.ToString();

			return Item.ToString();
		}
	}
}
