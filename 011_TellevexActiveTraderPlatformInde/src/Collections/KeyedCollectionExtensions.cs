/*
 * Runs an action on the item under a key, then returns the collection so calls chain; a missing
 * key throws.
 */
using System;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections
{
	public static class KeyedCollectionExtensions
	{
		public static KeyedCollection<TKey, TItem> ForItem<TKey, TItem>(this KeyedCollection<TKey, TItem> collection, TKey key, Action<TItem> itemAction)
		{
			var item = collection[key];
			itemAction(item);
			return collection;
		}
	}
}
