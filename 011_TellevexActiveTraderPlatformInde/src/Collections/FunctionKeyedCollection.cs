/*
 * Lets items be looked up by a key that a caller-supplied delegate computes, instead of a subclass
 * overriding GetKeyForItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections
{
	public class FunctionKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
	{
		private readonly Func<TItem, TKey> _getKeyForItem;

		public FunctionKeyedCollection(Func<TItem, TKey> getKeyForItem)
		{
			_getKeyForItem = getKeyForItem;
		}

		public FunctionKeyedCollection(Func<TItem, TKey> getKeyForItem, IEnumerable<TItem> items) : this(getKeyForItem)
		{
			AddRange(items);
		}

		public void AddRange(IEnumerable<TItem> items)
		{
			// Null adds nothing; a duplicate key makes Add throw midway, keeping earlier items.
			if (items != null)
			{
				foreach (var item in items)
				{
					Add(item);
				}
			}
		}


		#region Overrides of KeyedCollection<TKey,TItem>

		/// <summary>
		/// The base class calls this whenever it indexes an item.
		/// </summary>
		protected override TKey GetKeyForItem(TItem item)
		{
			return _getKeyForItem(item);
		}

		#endregion
	}
}
