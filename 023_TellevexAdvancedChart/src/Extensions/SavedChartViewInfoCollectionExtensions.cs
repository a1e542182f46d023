/*
 * Keeps an observable list of saved chart views fit for a menu, matching entries by ViewName. Add,
 * Select and SetDefaultView clear an existing default flag or check mark before setting a new one,
 * and Add re-sorts the list by name after each insert. When a delete empties the list, a disabled,
 * uncheckable "No Charts Saved" placeholder with no SavedChartView is put back, and
 * IsNoChartViewSaved treats that lone placeholder as an empty list. Add does not take the
 * placeholder out.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Tellevex.AdvancedChart.ViewModels;
using Tellevex.AdvancedChart.Common.Models;


namespace Tellevex.AdvancedChart.Extensions
{
    public static class SavedChartViewInfoCollectionExtensions
    {
        /// <summary>
        /// Builds the entry, drops any entry with the same resulting ViewName, clears the old
        /// default and check mark as the flags ask, then inserts and re-sorts. With includeViewName
        /// false the name is empty, so an existing empty-named entry is the one replaced. If
        /// isDefaultView is true but includeIsDefault is false, the old default is cleared while
        /// the new entry gets IsDefault false, so no default is left.
        /// </summary>
        public static SavedChartViewInfo Add(this ObservableCollection<SavedChartViewInfo> savedViewInfos, ChartPreference savedView,
                                           bool isSelected=false, bool isDefaultView=false,
                                            bool isEnabled=true, bool isCheckable=true,
                                            bool includeViewName=true, bool includeIsDefault=true)
        {
            var savedViewInfo = new SavedChartViewInfo
                {
                    IsDefault = includeIsDefault && isDefaultView,
                    IsMenuEnabled = isEnabled,
                    IsMenuChecked = isSelected,
                    IsMenuCheckable = isCheckable,
                    ViewName = includeViewName ? savedView.ViewName : string.Empty,
                    SavedChartView = savedView
                };

            // If we are adding an item that has an existing view name, find it and remove it
            SavedChartViewInfo existingView =
                savedViewInfos.Where(item => item.ViewName == savedViewInfo.ViewName).FirstOrDefault();

            if (existingView != null)
            {
                savedViewInfos.Remove(existingView);     
            }

            // only one can be the default view
            if (isDefaultView)
            {
                // This runs after the same-named entry was removed, so only some other view can
                // lose its default flag here, and only the first one found.
                SavedChartViewInfo existingDefault = savedViewInfos.Where(a => a.IsDefault == true).FirstOrDefault();

                if (existingDefault != null)
                    existingDefault.IsDefault = false;
            }

            // only one can be selected at a time
            if (isSelected)
            {
                SavedChartViewInfo existingSelected = savedViewInfos.Where(a => a.IsMenuChecked == true).FirstOrDefault();

                if (existingSelected != null)
                    existingSelected.IsMenuChecked = false;
            }

            savedViewInfos.Insert(0, savedViewInfo);

            // ObservableCollection has no in-place sort, so the items are copied to a List, sorted
            // by ViewName, then cleared and refilled; e.g. adding Beta to Alpha, Gamma gives
            // Alpha, Beta, Gamma, and an empty name sorts first.
            var sortedViews = savedViewInfos.ToList();
            sortedViews.Sort((view1, view2) => view1.ViewName.CompareTo(view2.ViewName));

            savedViewInfos.Clear();
            sortedViews.ForEach(a => savedViewInfos.Add(a));

            return savedViewInfo;
        }
        
        public static bool IsNoChartViewSaved(this ObservableCollection<SavedChartViewInfo> savedViewInfos)
        {
            if (savedViewInfos.Count == 0)
            {
                return true;
            }

            // A single entry without a SavedChartView is the placeholder from AddNoViewsSaved, so
            // it counts as nothing saved.
            if (savedViewInfos.Count == 1 && savedViewInfos[0].SavedChartView == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the first entry whose ViewName matches after unchecking every checked one; with
        /// no match, unselectAllIfNotFound decides whether all check marks are cleared or left as
        /// they are.
        /// </summary>
        public static void Select(this ObservableCollection<SavedChartViewInfo> savedViewInfos, string viewName,
                                            bool unselectAllIfNotFound=true)
        {
            SavedChartViewInfo selected = savedViewInfos.Where(a => a.ViewName == viewName).FirstOrDefault();

            if (selected != null)
            {
                // deselect any that are currently selected
                savedViewInfos.Where(a => a.IsMenuChecked == true)
                    .ToList().ForEach(a => a.IsMenuChecked = false);

                // select the view
                selected.IsMenuChecked = true;
            }
            else
            {
                // deselect all
                if (unselectAllIfNotFound)
                {
                    savedViewInfos.Where(a => a.IsMenuChecked == true)
                        .ToList().ForEach(a => a.IsMenuChecked = false);
                }
            }
        }

        /// <summary>
        /// Removing the last entry puts back the placeholder, so this delete never leaves the menu
        /// empty.
        /// </summary>
        public static void Delete(this ObservableCollection<SavedChartViewInfo> savedViewInfos, SavedChartViewInfo savedViewInfo)
        {
            if (savedViewInfos.Contains(savedViewInfo))
            {
                savedViewInfos.Remove(savedViewInfo);

                if (savedViewInfos.Count == 0)
                {
                    AddNoViewsSaved(savedViewInfos);
                }
            }
        }

        /// <summary>
        /// Deletes only the first entry with that name; an unknown name does nothing.
        /// </summary>
        public static void Delete(this ObservableCollection<SavedChartViewInfo> savedViewInfos, string viewName)
        {
            SavedChartViewInfo inf = savedViewInfos.FirstOrDefault(view => view.ViewName == viewName);

            if (inf != null)
            {
                Delete(savedViewInfos, inf);
            }
        }

        public static void AddNoViewsSaved(this ObservableCollection<SavedChartViewInfo> savedViewInfos)
        {
            savedViewInfos.Insert(0, new SavedChartViewInfo
            {
                ViewName = "No Charts Saved",
                IsMenuCheckable = false,
                IsMenuEnabled = false
            });
        }

        public static bool IsDefaultView(this ObservableCollection<SavedChartViewInfo> savedViewInfos, ChartPreference savedView)
        {
            SavedChartViewInfo existing = savedViewInfos.Where(a => a.ViewName == savedView.ViewName).FirstOrDefault();

            if (existing != null)
            {
                return existing.IsDefault;
            }

            return false;
        }

        /// <summary>
        /// Clears every default flag, then flags the first match; an unknown name just leaves no
        /// default.
        /// </summary>
        public static void SetDefaultView(this ObservableCollection<SavedChartViewInfo> savedViewInfos, string viewName)
        {
            SavedChartViewInfo existing = savedViewInfos.Where(a => a.ViewName == viewName).FirstOrDefault();

            if (existing != null)
            {
                savedViewInfos.Where(a => a.IsDefault == true).ToList().ForEach(a => a.IsDefault = false);
                existing.IsDefault = true;
            }
            else
            {
                savedViewInfos.Where(a => a.IsDefault == true).ToList().ForEach(a => a.IsDefault = false);
            }
        }
    }
}
