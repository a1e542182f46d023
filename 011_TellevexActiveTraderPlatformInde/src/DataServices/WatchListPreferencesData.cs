/*
 * Keeps the serializable list of watch-list layout preferences (column order and widths, locked
 * columns, sorting) and resolves, edits and resets the layout for a selected watch list. Lookups
 * go through GetWatchListPreference, which walks a fallback chain from the specific layout to its
 * family default and then to the global Default. When nothing is stored, it builds a built-in
 * layout, and it always hands back a new item. The two UpdateWatchListPreference overloads compare
 * the caller's change with that resolved layout, store an item flagged IsUpdated and prune layouts
 * the new one supersedes, while RestoreToDefault swaps stored layouts for built-in or inherited
 * ones flagged IsRestoredToDefault. UpdateWatchListPreferenceCache publishes the instance to the
 * shared preferences service and clears both flags, so the flags mark changes made since the last
 * publish.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Only PreferenceItems carries DataMember, so the two service fields are not written by the
    /// data contract serializer; _config is re-created lazily when needed, while
    /// _watchListPreferences is assigned only by the copy constructor.
    /// </summary>
    [DataContract]
    public class WatchListPreferencesData
    {
        public const string SymbolColumnID = "Symbol";

        /// <summary>
        /// Shared preferences service that receives this whole instance in
        /// UpdateWatchListPreferenceCache.
        /// </summary>
        private IWatchListPreferences _watchListPreferences;
        /// <summary>
        /// Configuration source for predefined watch-list columns; GetPredefinedWatchListPreference
        /// creates it on first use when it is still null.
        /// </summary>
        private IConfiguration _config;

        /// <summary>
        /// Starts with an empty list so lookups and additions work before any item exists; the
        /// service fields stay null on this path.
        /// </summary>
        public WatchListPreferencesData()
        {
            PreferenceItems = new List<WatchListPreferenceItem>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so PreferenceItems exists before AddRange.
        /// Each source item is passed to the WatchListPreferenceItem constructor, so the new
        /// instance holds its own list of new item objects, and adding or removing items on one
        /// side leaves the other's list unchanged.
        /// </summary>
        public WatchListPreferencesData(WatchListPreferencesData copyFrom) : this()
        {
            this._watchListPreferences = ClassFactory.CreateInstance<IWatchListPreferences>();
            this._config = ClassFactory.CreateInstance<IConfiguration>();
            this.PreferenceItems.AddRange(copyFrom.PreferenceItems.Select(i => new WatchListPreferenceItem(i)));
        }

        [DataMember]
        public List<WatchListPreferenceItem> PreferenceItems { get; set; }

        /// <summary>
        /// Hands this instance to the shared preferences service, then clears IsRestoredToDefault
        /// and IsUpdated on every stored item, so flags set afterwards only reflect edits made
        /// after this call. Items stay in the list; nothing is removed.
        /// </summary>
        public void UpdateWatchListPreferenceCache()
        {
            this._watchListPreferences.WatchListPreferencesData = this;

            foreach (var item in this.PreferenceItems)
            {
                item.IsRestoredToDefault = false;
                item.IsUpdated = false;
            }
        }

        /// <summary>
        /// Resolves the layout to show for the selected watch list. Each case passes FindPreference
        /// an ordered set of predicates, most specific first, and the first predicate that matches
        /// any stored item wins; Predefined layouts come from configuration instead. The found item
        /// is never returned directly: a new item is built from it and given the selected type and
        /// key, so setting those on the result leaves the stored item's type and key as they were.
        /// </summary>
        public WatchListPreferenceItem GetWatchListPreference(ISelectedWatchListInfo selectedItem)
        {
            WatchListPreferenceItem prefItem;

            switch (selectedItem.PreferenceType)
            {
                case WatchListPreferenceTypes.Predefined:
                    prefItem = this.GetPredefinedWatchListPreference(selectedItem.PreferenceKey);
                    break;
                case WatchListPreferenceTypes.DefaultPosition:
                    prefItem = this.FindPreference(
                        w => w.PreferenceType == WatchListPreferenceTypes.DefaultPosition,
                        w => w.PreferenceType == WatchListPreferenceTypes.Default);
                    break;
                case WatchListPreferenceTypes.AllPositions:
                    prefItem = this.FindPreference(
                        w => w.PreferenceType == WatchListPreferenceTypes.AllPositions,
                        w => w.PreferenceType == WatchListPreferenceTypes.DefaultPosition,
                        w => w.PreferenceType == WatchListPreferenceTypes.Default);
                    break;
                case WatchListPreferenceTypes.Position:
                    // Example: a Position selection with key "ABC" returns the stored Position
                    // item keyed "ABC" if present, else the first DefaultPosition item, else the
                    // first Default item; a Position item keyed "XYZ" never matches it.
                    prefItem = this.FindPreference(
                        w => w.PreferenceType == WatchListPreferenceTypes.Position && w.PreferenceKey == this.GetWatchListPreferenceKey(selectedItem),
                        w => w.PreferenceType == WatchListPreferenceTypes.DefaultPosition,
                        w => w.PreferenceType == WatchListPreferenceTypes.Default);
                    break;
                case WatchListPreferenceTypes.DefaultCustom:
                    prefItem = this.FindPreference(
                        w => w.PreferenceType == WatchListPreferenceTypes.DefaultCustom,
                        w => w.PreferenceType == WatchListPreferenceTypes.Default);
                    break;
                case WatchListPreferenceTypes.Custom:
                    prefItem = this.FindPreference(
                        w => w.PreferenceType == WatchListPreferenceTypes.Custom && w.PreferenceKey == this.GetWatchListPreferenceKey(selectedItem),
                        w => w.PreferenceType == WatchListPreferenceTypes.DefaultCustom,
                        w => w.PreferenceType == WatchListPreferenceTypes.Default);
                    break;
                // AccountGroups has no fallback to a shared default; without an exact key match,
                // it falls through to the built-in Default layout below.
                case WatchListPreferenceTypes.AccountGroups:
                    prefItem = this.FindPreference(
                        w => w.PreferenceType == WatchListPreferenceTypes.AccountGroups && w.PreferenceKey == this.GetWatchListPreferenceKey(selectedItem));
                    break;
                // Any type without its own case, including Default itself, resolves to the stored
                // Default layout.
                default:
                case WatchListPreferenceTypes.Default:
                    prefItem = this.FindPreference(w => w.PreferenceType == WatchListPreferenceTypes.Default);
                    break;
            }

            // Nothing stored matched, so a built-in layout is created. Predefined never needs
            // this, because GetPredefinedWatchListPreference always returns an item.
            if (prefItem == null)
            {
                switch (selectedItem.PreferenceType)
                {
                    case WatchListPreferenceTypes.DefaultPosition:
                    case WatchListPreferenceTypes.Position:
                    case WatchListPreferenceTypes.AllPositions:
                        // Passing the selected type picks the column set: Position gets the
                        // single-position columns, while DefaultPosition and AllPositions get the
                        // all-positions columns.
                        prefItem = this.CreateDefaultPositionPreferenceItem(selectedItem.PreferenceType);
                        break;
                    case WatchListPreferenceTypes.DefaultCustom:
                    case WatchListPreferenceTypes.Custom:
                        prefItem = this.CreateDefaultCustomPreferenceItem();
                        break;
                    default:
                        prefItem = this.CreateDefaultPreferenceItem();
                        break;
                }
            }

            // Example: with only a Default item stored and a Custom selection keyed "Tech", the
            // Default item is found, and the new item returned here has type Custom and key
            // "Tech", while the stored Default item keeps its own type and empty key.
            prefItem = new WatchListPreferenceItem(prefItem);
            prefItem.PreferenceType = selectedItem.PreferenceType;
            prefItem.PreferenceKey = this.GetWatchListPreferenceKey(selectedItem);
            return prefItem;
        }

        /// <summary>
        /// Saves a new column selection for the selected watch list. Nothing happens when the
        /// column IDs match the resolved layout in the same order, unless that layout carries the
        /// restored flag. The edited layout is based on the stored exact match when there is one,
        /// otherwise on the resolved fallback, so an unsaved Custom list starts from the
        /// DefaultCustom or Default widths and sorting.
        /// </summary>
        public void UpdateWatchListPreference(ISelectedWatchListInfo selectedItem, IEnumerable<string> selectedColumns)
        {
            WatchListPreferenceItem newPrefItem;

            if (this.HasWatchListPreferenceChanged(selectedItem, selectedColumns))
            {
                var originalPrefItem = this.PreferenceItems.Where(i => this.IsWatchListItemMatch(selectedItem, i)).FirstOrDefault();

                if (originalPrefItem == null)
                {
                    originalPrefItem = this.GetWatchListPreference(selectedItem);
                }

                // ToArray materializes the matches before any removal, because removing from
                // PreferenceItems while the Where query is still enumerating it would make List<T>
                // throw. Which items go depends on ShouldRemoveItem; for example, saving
                // DefaultCustom drops every Custom and DefaultCustom item before the new one is
                // added.
                this.RemovePreferenceItems(this.PreferenceItems.Where(i => this.ShouldRemoveItem(selectedItem, i)).ToArray());

                //the item that's being updated could be the same as the original item
                //update based on a new object to ensure all changes are detected
                newPrefItem = new WatchListPreferenceItem(originalPrefItem);
                newPrefItem.IsUpdated = true;
                // Columns follow the caller's order. A column present in the original layout keeps
                // its width, while a newly added column gets the default value of the width type
                // because FirstOrDefault finds nothing. Example: original Symbol=80, Last=60 with
                // selection Last, Bid gives Last=60 and Bid with the default width value.
                newPrefItem.Columns = selectedColumns
                    .Select(c => new WatchListColumnPreference() { ColumnID = c, ColumnWidth = originalPrefItem.Columns.Where(o => o.ColumnID == c).Select(o => o.ColumnWidth).FirstOrDefault() })
                    .ToList();
                newPrefItem.SortedBy = originalPrefItem.SortedBy;

                this.PreferenceItems.Add(newPrefItem);

                //remove entries that are not relevant to the saved item
                //if a regular layout is updated, remove all other layouts
                //if the default position or all positions layout is updated, remove the position layouts
                //if the default custom layout is updated, remove the custom layouts
                if (newPrefItem.PreferenceType == WatchListPreferenceTypes.Default)
                {
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => i.PreferenceType != WatchListPreferenceTypes.Default).ToArray());
                }
                else if (newPrefItem.PreferenceType == WatchListPreferenceTypes.DefaultCustom)
                {
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => i.PreferenceType == WatchListPreferenceTypes.Custom).ToArray());
                }
                else if (newPrefItem.PreferenceType == WatchListPreferenceTypes.DefaultPosition || newPrefItem.PreferenceType == WatchListPreferenceTypes.AllPositions)
                {
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => i.PreferenceType == WatchListPreferenceTypes.Position).ToArray());
                }
            }
        }
        /// <summary>
        /// Applies an arbitrary edit through updateTarget and keeps it only if
        /// HasWatchListPreferenceChanged sees a difference from the layout resolved before the
        /// edit. When a stored exact match exists, it is edited in place, so the edit stays on that
        /// item even if no difference is detected. Otherwise a newly resolved item is edited and
        /// added to the list only when it changed.
        /// </summary>
        public void UpdateWatchListPreference(ISelectedWatchListInfo selectedItem, Action<WatchListPreferenceItem> updateTarget)
        {
            bool newPrefItemCreated = false;
            WatchListPreferenceItem newPrefItem;
            // Resolved before updateTarget runs, so it reflects the layout prior to the edit;
            // GetWatchListPreference returns a separate item object, which the edited item is
            // compared against.
            var originalPrefItem = this.GetWatchListPreference(selectedItem);

            newPrefItem = this.PreferenceItems.Where(i => this.IsWatchListItemMatch(selectedItem, i)).FirstOrDefault();

            if (newPrefItem == null)
            {
                newPrefItemCreated = true;
                newPrefItem = this.GetWatchListPreference(selectedItem);
            }

            updateTarget(newPrefItem);

            //alternate to HasWatchListPreferenceChanged for non column updates
            if (this.HasWatchListPreferenceChanged(selectedItem, originalPrefItem, newPrefItem))
            {
                newPrefItem.IsUpdated = true;

                if (newPrefItemCreated)
                {
                    this.PreferenceItems.Add(newPrefItem);
                }
            }

        }

        /// <summary>
        /// Replaces the stored layout for the selected type with a built-in or inherited one and
        /// returns the item now in the list, flagged IsUpdated and IsRestoredToDefault. Resetting a
        /// shared default also clears the layouts that inherit from it: Default clears everything,
        /// DefaultCustom drops all Custom items and DefaultPosition drops all Position items, while
        /// AllPositions items are kept.
        /// </summary>
        public WatchListPreferenceItem RestoreToDefault(ISelectedWatchListInfo selectedItem)
        {
            WatchListPreferenceItem prefItem = null;

            switch (selectedItem.PreferenceType)
            {
                case WatchListPreferenceTypes.Default:

                    this.PreferenceItems.Clear();

                    this.PreferenceItems.Add(prefItem = this.CreateDefaultPreferenceItem());
                    prefItem.IsUpdated = true;
                    break;
                case WatchListPreferenceTypes.DefaultCustom:
                    //set the prefItem to be removed
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => i.PreferenceType == WatchListPreferenceTypes.DefaultCustom || i.PreferenceType == WatchListPreferenceTypes.Custom).ToArray());

                    //add the updated preferences
                    this.PreferenceItems.Add(prefItem = this.CreateDefaultCustomPreferenceItem());
                    prefItem.IsUpdated = true;

                    break;
                case WatchListPreferenceTypes.DefaultPosition:
                    //set the prefItem to be removed
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => i.PreferenceType == WatchListPreferenceTypes.DefaultPosition || i.PreferenceType == WatchListPreferenceTypes.Position).ToArray());

                    //add the updated prefences
                    this.PreferenceItems.Add(prefItem = this.CreateDefaultPositionPreferenceItem(WatchListPreferenceTypes.DefaultPosition));
                    prefItem.IsUpdated = true;
                    break;
                case WatchListPreferenceTypes.Custom:
                    //remove prefItem
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => this.IsWatchListItemMatch(selectedItem, i)).ToArray());

                    //add new default
                    prefItem = this.CreateDefaultCustomPreferenceItem();
                    prefItem.PreferenceType = selectedItem.PreferenceType;
                    prefItem.PreferenceKey = this.GetWatchListPreferenceKey(selectedItem);
                    this.PreferenceItems.Add(prefItem = new WatchListPreferenceItem(prefItem));
                    prefItem.IsUpdated = true;
                    break;
                // AllPositions is reset to a copy of the stored DefaultPosition layout, else the
                // stored Default layout, else the built-in all-positions columns, retyped and
                // keyed to the selection.
                case WatchListPreferenceTypes.AllPositions:
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => this.IsWatchListItemMatch(selectedItem, i)).ToArray());

                    //use the DefaultPosition layout
                    prefItem = this.PreferenceItems.Where(i => i.PreferenceType == WatchListPreferenceTypes.DefaultPosition).FirstOrDefault();

                    if (prefItem == null)
                    {
                        //if there isn't a global default, use default layout
                        prefItem = this.PreferenceItems.Where(i => i.PreferenceType == WatchListPreferenceTypes.Default).FirstOrDefault();

                        if (prefItem == null)
                        {
                            //if there isn't a global default, create a new default layout
                            prefItem = this.CreateDefaultPositionPreferenceItem(selectedItem.PreferenceType);
                        }
                    }

                    this.PreferenceItems.Add(prefItem = new WatchListPreferenceItem(prefItem));
                    prefItem.PreferenceType = selectedItem.PreferenceType;
                    prefItem.PreferenceKey = this.GetWatchListPreferenceKey(selectedItem);
                    prefItem.IsUpdated = true;
                    break;
                // Position ignores any stored DefaultPosition layout and always rebuilds from the
                // built-in single-position columns.
                case WatchListPreferenceTypes.Position:
                    this.RemovePreferenceItems(this.PreferenceItems.Where(i => this.IsWatchListItemMatch(selectedItem, i)).ToArray());

                    //re-create a new default layout
                    prefItem = this.CreateDefaultPositionPreferenceItem(selectedItem.PreferenceType);
                    prefItem.PreferenceType = selectedItem.PreferenceType;
                    prefItem.PreferenceKey = this.GetWatchListPreferenceKey(selectedItem);
                    this.PreferenceItems.Add(prefItem = new WatchListPreferenceItem(prefItem));
                    prefItem.IsUpdated = true;
                    break;
            }

            prefItem.IsRestoredToDefault = true;

            return prefItem;
        }

        /// <summary>
        /// Tries each predicate in turn over the whole list and returns the first item matching the
        /// earliest predicate that matches anything, so argument order sets priority and list order
        /// only breaks ties within one predicate. Returns null when no predicate matches, when the
        /// list is empty or when no predicates are given.
        /// </summary>
        private WatchListPreferenceItem FindPreference(params Func<WatchListPreferenceItem, bool>[] searchMethods)
        {
            WatchListPreferenceItem prefItem = null;

            foreach (var method in searchMethods)
            {
                prefItem = this.PreferenceItems.Where(method).FirstOrDefault();

                if (prefItem != null)
                {
                    break;
                }
            }

            return prefItem;
        }

        //this is used instead of WatchListIdentifierExtensions's WatchListIdentifiers.Equals because it doesn't check for the correct client num
        //which results in setting the wrong wl preference
        private bool IsWatchListItemMatch(ISelectedWatchListInfo selectedItem, WatchListPreferenceItem prefItem)
        {
            // Shared-default types match on type alone; keyed types also need the selection's
            // normalized key to equal the stored key exactly. Predefined and unknown types never
            // match, so they are never found as stored items here.
            switch (selectedItem.PreferenceType)
            {
                case WatchListPreferenceTypes.Default:
                case WatchListPreferenceTypes.DefaultCustom:
                case WatchListPreferenceTypes.DefaultPosition:
                case WatchListPreferenceTypes.AllPositions:
                    return selectedItem.PreferenceType == prefItem.PreferenceType;
                case WatchListPreferenceTypes.Custom:
                case WatchListPreferenceTypes.Position:
                case WatchListPreferenceTypes.AccountGroups:
                    return selectedItem.PreferenceType == prefItem.PreferenceType && this.GetWatchListPreferenceKey(selectedItem) == prefItem.PreferenceKey;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Normalizes a missing key to an empty string, so it compares equal to the empty keys that
        /// the built-in defaults carry.
        /// </summary>
        private string GetWatchListPreferenceKey(ISelectedWatchListInfo selectedItem)
        {
            return selectedItem.PreferenceKey ?? string.Empty;
        }

        //checks if the incoming preference is different from the current layout
        private bool HasWatchListPreferenceChanged(ISelectedWatchListInfo selectedItem, IEnumerable<string> selectedColumns)
        {
            // Compares only column IDs and their order, never widths, walking both sequences in
            // step. Example: current Symbol, Last against incoming Symbol, Last, Bid returns true
            // once the current list runs out while the incoming one still has Bid. Identical
            // sequences, including two empty ones, end together and return false.
            var prefItem = this.GetWatchListPreference(selectedItem);

            // A resolved layout that carries the restored flag counts as changed, so the next
            // column save is stored even when its columns match.
            if (prefItem.IsRestoredToDefault)
            {
                return true;
            }

            var source = prefItem.Columns.Select(c => c.ColumnID).ToList();
            using (var sourceEnumerator = source.GetEnumerator())
            using (var targetEnumerator = selectedColumns.GetEnumerator())
            {
                while (true)
                {
                    bool sourceEnumHasData = sourceEnumerator.MoveNext();
                    bool targetEnumHasData = targetEnumerator.MoveNext();

                    if (sourceEnumHasData != targetEnumHasData)
                    {
                        return true;
                    }

                    if (sourceEnumHasData)
                    {
                        if (sourceEnumerator.Current != targetEnumerator.Current)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Used by the action-based update. It checks the locked column count, then the counts of
        /// columns and sorted columns, then each column's ID and width position by position; widths
        /// use AlmostEquals, so near-equal values count as unchanged.
        /// </summary>
        private bool HasWatchListPreferenceChanged(ISelectedWatchListInfo selectedItem, WatchListPreferenceItem originalItem, WatchListPreferenceItem prefItem)
        {
            if (prefItem.LockedColumnCount != originalItem.LockedColumnCount)
            {
                return true;
            }

            // Checking the counts first keeps the indexed loop below from reading past the end of
            // originalItem.Columns.
            if (prefItem.Columns.Count != originalItem.Columns.Count)
            {
                return true;
            }

            if (prefItem.SortedBy.Count != originalItem.SortedBy.Count)
            {
                return true;
            }

            for (int i = 0; i < prefItem.Columns.Count; i++)
            {
                if (prefItem.Columns[i].ColumnID != originalItem.Columns[i].ColumnID)
                {
                    return true;
                }

                if (!prefItem.Columns[i].ColumnWidth.AlmostEquals(originalItem.Columns[i].ColumnWidth))
                {
                    return true;
                }
            }

            return false;
        }

        //checks if the entry that should be re-built when updating
        private bool ShouldRemoveItem(ISelectedWatchListInfo selectedItem, WatchListPreferenceItem prefItem)
        {
            bool shouldRemove = false;

            // Used before a column save adds its new item. Keyed and AllPositions selections
            // remove only their own entry; DefaultCustom removes every custom-family item and
            // DefaultPosition every position-family item, including AllPositions; Default removes
            // everything. Predefined and unknown types remove nothing.
            switch (selectedItem.PreferenceType)
            {
                case WatchListPreferenceTypes.Custom:
                case WatchListPreferenceTypes.Position:
                case WatchListPreferenceTypes.AllPositions:
                case WatchListPreferenceTypes.AccountGroups:
                    shouldRemove = this.IsWatchListItemMatch(selectedItem, prefItem);
                    break;
                case WatchListPreferenceTypes.DefaultCustom:
                    shouldRemove = prefItem.PreferenceType == WatchListPreferenceTypes.Custom || prefItem.PreferenceType == WatchListPreferenceTypes.DefaultCustom;
                    break;
                case WatchListPreferenceTypes.DefaultPosition:
                    shouldRemove = prefItem.PreferenceType == WatchListPreferenceTypes.Position || prefItem.PreferenceType == WatchListPreferenceTypes.AllPositions || prefItem.PreferenceType == WatchListPreferenceTypes.DefaultPosition;
                    break;
                case WatchListPreferenceTypes.Default:
                    shouldRemove = true;
                    break;
            }

            return shouldRemove;
        }

        /// <summary>
        /// The global Default layout reuses the all-positions column set, since
        /// CreateDefaultPositionPreferenceItem given DefaultPosition picks
        /// DefaultAllPositionWLColumnDefinition; ToList gives the Default item its own list.
        /// </summary>
        private WatchListPreferenceItem CreateDefaultPreferenceItem()
        {
            var wlColumns = this.CreateDefaultPositionPreferenceItem(WatchListPreferenceTypes.DefaultPosition);

            return new WatchListPreferenceItem()
            {
                PreferenceType = WatchListPreferenceTypes.Default,
                PreferenceKey = string.Empty,
                LockedColumnCount = 1,
                Columns = wlColumns.Columns.ToList()
            };
        }

        /// <summary>
        /// The returned item is always typed DefaultPosition with an empty key; prefType only
        /// chooses the columns, with Position getting DefaultPositionWLColumnDefinition and any
        /// other value the all-positions definition. Callers that need another type set it
        /// afterwards. Each call builds new column preference objects from the definitions, so
        /// edits to the result leave the definitions alone.
        /// </summary>
        private WatchListPreferenceItem CreateDefaultPositionPreferenceItem(WatchListPreferenceTypes prefType = WatchListPreferenceTypes.DefaultPosition)
        {
            ColumnDefinitions wlColumns;

            if (prefType == WatchListPreferenceTypes.Position)
            {
                wlColumns = DefaultWatchlistColumns.DefaultPositionWLColumnDefinition;
            }
            else
            {
                wlColumns = DefaultWatchlistColumns.DefaultAllPositionWLColumnDefinition;
            }

            return new WatchListPreferenceItem()
            {
                PreferenceType = WatchListPreferenceTypes.DefaultPosition,
                PreferenceKey = string.Empty,
                LockedColumnCount = 1,
                Columns = wlColumns.Columns.Select(c => new WatchListColumnPreference() { ColumnID = c.ID, ColumnWidth = c.Width }).ToList()
            };
        }

        /// <summary>
        /// Built-in layout for custom lists from DefaultCustomWLColumnDefinition, with the first
        /// column locked and an empty key.
        /// </summary>
        private WatchListPreferenceItem CreateDefaultCustomPreferenceItem()
        {
            return new WatchListPreferenceItem()
            {
                PreferenceType = WatchListPreferenceTypes.DefaultCustom,
                PreferenceKey = string.Empty,
                LockedColumnCount = 1,
                Columns = DefaultWatchlistColumns.DefaultCustomWLColumnDefinition.Columns.Select(c => new WatchListColumnPreference() { ColumnID = c.ID, ColumnWidth = c.Width }).ToList()
            };
        }

        /// <summary>
        /// Removes each given item with List.Remove, which drops only the first element equal to it
        /// and ignores items not in the list. Callers pass arrays built with ToArray, so the list
        /// is not changed while a query over it is running.
        /// </summary>
        private void RemovePreferenceItems(params WatchListPreferenceItem[] prefItemList)
        {
            foreach (var prefItem in prefItemList)
            {
                this.PreferenceItems.Remove(prefItem);
            }
        }

        /// <summary>
        /// Builds a layout for a predefined watch list from configured column IDs. Type and key are
        /// left unset here and are filled in by GetWatchListPreference on the item it builds from
        /// this one.
        /// </summary>
        private WatchListPreferenceItem GetPredefinedWatchListPreference(string watchListName)
        {
            if (this._config == null)
            {
                this._config = ClassFactory.CreateInstance<IConfiguration>();
            }

            var predefinedColumns = this._config.GetPredefinedWLColumns(watchListName);
            List<string> predefinedColumnsWidth = null;

            var wlPreference = new WatchListPreferenceItem();
            bool columnWidthExists = false;

            // Only the "Futures" list gets configured widths and a fixed ascending sort, by
            // FuturesGroup and then Description.
            if (watchListName == "Futures")
            {
                predefinedColumnsWidth = this._config.GetPredefinedWLColumnsWidth(watchListName);

                wlPreference.SortedBy = new List<WatchListSortedColumnPreference>()
                {
                    new WatchListSortedColumnPreference(){ColumnID = "FuturesGroup", SortOrder = ListSortDirection.Ascending},
                    new WatchListSortedColumnPreference(){ColumnID = "Description", SortOrder = ListSortDirection.Ascending}
                };

                // Widths are applied only when both lists exist and have the same length, so they
                // pair by index; for example, five columns with four widths leaves every width
                // unset.
                columnWidthExists = predefinedColumns != null && predefinedColumnsWidth != null && predefinedColumns.Count == predefinedColumnsWidth.Count;
            }

            for (int i = 0; i < predefinedColumns.Count; i++)
            {
                var columnPref = new WatchListColumnPreference() { ColumnID = predefinedColumns[i] };

                if (columnWidthExists)
                {
                    columnPref.ColumnWidth = Convert.ToDouble(predefinedColumnsWidth[i]);
                }

                wlPreference.Columns.Add(columnPref);
            }

            // The first column is locked only when there is at least one column; an empty layout
            // keeps the item's default locked count.
            if (wlPreference.Columns.Count > 0)
            {
                wlPreference.LockedColumnCount = 1;
            }

            return wlPreference;
        }
    }
}
