/*
 * Applies an AccountSortOption to a collection view by replacing the view's sort descriptions. An
 * option with no case throws ArgumentOutOfRangeException.
 */
using System;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public static class AccountSortOptionExtension
    {
        public static void SetSortDescriptionInCollection(this AccountSortOption sortOption, ICollectionView view)
        {
            switch (sortOption)
            {
                case AccountSortOption.Number:
                    // Clearing first stops earlier sort keys from stacking ahead of or under the
                    // new ones.
                    view.SortDescriptions.Clear();
                    view.SortDescriptions.Add(new SortDescription("Number", ListSortDirection.Ascending));
                    break;

                case AccountSortOption.Name:
                    view.SortDescriptions.Clear();
                    // Sorts by NicknameSafe with Number as the tie-breaker, so accounts without
                    // nicknames sort as empty strings, grouped together and ordered by number.
                    view.SortDescriptions.Add(new SortDescription("NicknameSafe", ListSortDirection.Ascending));
                    view.SortDescriptions.Add(new SortDescription("Number", ListSortDirection.Ascending));
                    break;

                default:
                    throw new ArgumentOutOfRangeException(
                        "sortOption",
                        String.Format("No SortDescription is defined for {0}", sortOption));
            }
        }
    }
}
