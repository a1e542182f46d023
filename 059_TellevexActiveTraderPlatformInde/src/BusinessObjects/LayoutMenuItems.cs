/*
 * Keeps a flat menu list in step with the layout service's collection: layout entries first, with
 * custom ones sorted at the top, then a separator and a "New Layout" entry. Collection Add, Remove
 * and Reset notifications insert and remove LayoutMenuItem entries and place the separators. Each
 * added layout's own IsDefault, Name and DirtyFlag changes update its text, its position or the
 * Restore entry. A change of the current layout or of AutoSaveLayout unselects the previous item
 * and rebuilds the current item's submenu, passing this class's events as handlers, with null for
 * actions that do not apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Menu of all layouts, followed by a separator and the New Layout menu item
    /// </summary>
    public class LayoutMenuItems : MenuItemDataCollection
    {
        /// <summary>
        /// The old service and its collection are unhooked before the new one is hooked, so
        /// handlers are not attached to both. The new value and its LayoutProperties are
        /// dereferenced unconditionally, so neither may be null.
        /// </summary>
        [Import]
        public ILayoutService LayoutService
        {
            get { return _layoutService; }
            set
            {
                if (_layoutService != null)
                {
                    _layoutService.PropertyChanged -= OnLayoutServicePropertyChanged;
                    if (_layoutService.LayoutProperties != null)
                    {
                        _layoutService.LayoutProperties.CollectionChanged -= OnLayoutPropertiesCollectionChanged;
                    }
                }
                _layoutService = value;
                _layoutService.PropertyChanged += OnLayoutServicePropertyChanged;
                _layoutService.LayoutProperties.CollectionChanged += OnLayoutPropertiesCollectionChanged;
            }
        }

        [Import]
        public IGlobalPreferences GlobalPreferences { get; set; }

        public ICommand MenuItemClickCommand { get { return _menuItemClickCommand; } }

        /// <summary>
        /// Leaves out the separators and the New Layout entry, which are not LayoutMenuItem
        /// instances.
        /// </summary>
        private IEnumerable<LayoutMenuItem> LayoutOnlyMenuItems
        {
            get { return Items.Where(item => item is LayoutMenuItem).Cast<LayoutMenuItem>(); }
        }

        public LayoutMenuItems()
        {
            // The LayoutService setter runs during this call, so the service events are hooked
            // before the separator and New Layout entries exist. GlobalPreferences is used at the
            // end of the constructor, so it must be resolved here.
            AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
            _menuItemClickCommand = new MenuItemClickedCommand();
            // The top separator is not added yet; it is inserted only once both custom and
            // non-custom layouts exist.
            _topSeparator = new MenuItemData { IsSeparator = true };
            _bottomSeparator = new MenuItemData { IsSeparator = true };
            Items.Add(_bottomSeparator);
            _newLayoutMenuItem = new NewLayoutMenuItem(OnCreateNewLayout);
            _newLayoutMenuItem.Text = NewLayoutMenuItemText;
            Items.Add(_newLayoutMenuItem);
            GlobalPreferences.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// These delegates are handed to menu items when the items are created or selected, so the
        /// items keep the subscriber list as it was at that moment.
        /// </summary>
        public event EventHandler<LayoutEventArgs> SelectLayout;
        public event EventHandler<LayoutEventArgs> SaveLayout;
        public event EventHandler<LayoutEventArgs> SaveLayoutAs;
        public event EventHandler<LayoutEventArgs> RenameLayout;
        public event EventHandler<LayoutEventArgs> RestoreLastSession;
        public event EventHandler<LayoutEventArgs> DeleteLayout;
        public event EventHandler<LayoutEventArgs> MakeLayoutDefault;
        public event RoutedEventHandler CreateNewLayout;

        /// <summary>
        /// Called by the New Layout entry when it is clicked.
        /// </summary>
        public void OnCreateNewLayout()
        {
            if (CreateNewLayout != null)
            {
                CreateNewLayout(this, new RoutedEventArgs());
            }
        }

        private void OnLayoutServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("CurrentLayout".Equals(e.PropertyName))
            {
                SelectLayoutMenuItem();
            }
        }

        private void OnLayoutPropertiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset removes every layout entry and the top separator, then restores the bottom
            // separator and the New Layout entry if either of them has been removed.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var menuItem in LayoutOnlyMenuItems.ToList())
                {
                    Items.Remove(menuItem);
                }
                Items.Remove(_topSeparator);
                if (!Items.Contains(_newLayoutMenuItem) || !Items.Contains(_bottomSeparator))
                {
                    Items.Add(_bottomSeparator);
                    Items.Add(_newLayoutMenuItem);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var newLayouts = e.NewItems.Cast<LayoutProperties>();
                if (newLayouts != null && newLayouts.Count() > 0)
                {
                    foreach (var layout in newLayouts)
                    {
                        // The default layout's item is stored as the current default and gets the
                        // " (Default)" suffix before it is inserted.
                        if (layout.IsDefault)
                        {
                            _defaultLayoutMenuItem = new LayoutMenuItem(layout, SelectLayout, GlobalPreferences);
                            _defaultLayoutMenuItem.ToggleDefault(true);
                            InsertLayoutAlphabetically(_defaultLayoutMenuItem);
                        }
                        else
                        {
                            InsertLayoutAlphabetically(layout);
                        }

                        // separate custom layouts from the other layouts
                        if (_layoutService.LayoutProperties.Where(lp => lp.IsCustom).Any())
                        {
                            if (_layoutService.LayoutProperties.Where(lp => !lp.IsCustom).Any() && !Items.Contains(_topSeparator))
                            {
                                MenuItemData firstOtherLayout = LayoutOnlyMenuItems.Where(layoutMenuItem => !layoutMenuItem.Layout.IsCustom).FirstOrDefault();
                                int index = Items.IndexOf(firstOtherLayout);
                                Items.Insert(index, _topSeparator);
                            }
                        }

                        // no more layouts can be created
                        if (_layoutService.LayoutProperties.Count >= 20)
                        {
                            Items.Remove(_bottomSeparator);
                            Items.Remove(_newLayoutMenuItem);
                            if (_selectedLayoutMenuItem != null)
                            {
                                _selectedLayoutMenuItem.RemoveSaveAs();
                            }
                        }

                        // Going from one layout to two rebuilds the submenu, so Delete appears;
                        // SelectLayoutMenuItem withholds Delete while only one layout exists.
                        if (_layoutService.LayoutProperties.Count == 2 && _selectedLayoutMenuItem != null)
                        {
                            SelectLayoutMenuItem();
                        }

                        layout.PropertyChanged += OnLayoutPropertyChanged;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Entries are matched by their Layout. If the removed entry is the selected one,
                // the selection is cleared so that UnselectLayout is not later called on an item
                // that is no longer in the menu.
                var oldLayouts = e.OldItems.Cast<LayoutProperties>().ToList();
                if (oldLayouts != null && oldLayouts.Count > 0)
                {
                    foreach (var layout in oldLayouts)
                    {
                        var menuItem = LayoutOnlyMenuItems.Where(item => item.Layout.Equals(layout)).FirstOrDefault();
                        if (menuItem != null)
                        {
                            if (menuItem.Equals(_selectedLayoutMenuItem))
                            {
                                _selectedLayoutMenuItem = null;
                            }
                            Items.Remove(menuItem);

                            // The top separator is dropped as soon as either custom or non-custom
                            // layouts run out.
                            if (!_layoutService.LayoutProperties.Where(lp => lp.IsCustom).Any() || !_layoutService.LayoutProperties.Where(lp => !lp.IsCustom).Any())
                            {
                                if (Items.Contains(_topSeparator))
                                {
                                    Items.Remove(_topSeparator);
                                }
                            }

                            // The count is now below the limit, so New Layout is shown again if
                            // the 20-layout rule hid it.
                            if (!Items.Contains(_newLayoutMenuItem) || !Items.Contains(_bottomSeparator))
                            {
                                Items.Add(_bottomSeparator);
                                Items.Add(_newLayoutMenuItem);
                            }
                        }
                        layout.PropertyChanged -= OnLayoutPropertyChanged;
                    }
                }
            }
        }

        private void OnLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var layout = sender as LayoutProperties;
            if (layout != null)
            {
                // Any IsDefault change on a layout makes that layout's entry the marked default,
                // looked up by its name.
                if ("IsDefault".Equals(e.PropertyName))
                {
                    SetDefaultLayout(layout.Name);
                    return;
                }
                if ("Name".Equals(e.PropertyName))
                {
                    var menuItem = LayoutOnlyMenuItems.Where(lp => lp.Layout.Equals(layout)).FirstOrDefault();
                    if (menuItem != null)
                    {
                        // The suffix is rebuilt for the renamed default entry. The entry is then
                        // removed and reinserted so its position follows the new name.
                        menuItem.Text = menuItem.Layout.IsDefault ? layout.Name + DefaultLayoutText : layout.Name;
                        Items.Remove(menuItem);
                        InsertLayoutAlphabetically(menuItem);
                        return;
                    }
                }
                else if ("DirtyFlag".Equals(e.PropertyName) && Items != null)
                {
                    // The selected entry is the one with an open submenu. Its Restore entry is
                    // found by text, so the text here must match what LayoutMenuItem uses.
                    var selectedItem = Items.FirstOrDefault(x => x.Items != null && x.IsSelected);
                    if (selectedItem != null)
                    {
                        var restoreItem = selectedItem.Items.FirstOrDefault(x => x.Text == "Restore Last Saved");
                        if (restoreItem != null)
                        {
                            restoreItem.IsEnabled = layout.DirtyFlag;
                        }
                    }
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // AutoSaveLayout decides whether the Restore Last Saved entry and its separators are
            // built, so the submenu is rebuilt.
            if ("AutoSaveLayout".Equals(e.PropertyName))
            {
                SelectLayoutMenuItem();
            }
        }

        private void InsertLayoutAlphabetically(LayoutProperties layout)
        {
            InsertLayoutAlphabetically(new LayoutMenuItem(layout, SelectLayout, GlobalPreferences));
        }

        // custom layouts are sorted by name at the top, the other layouts are added before the next separator
        private void InsertLayoutAlphabetically(LayoutMenuItem menuItem)
        {
            // A custom entry is inserted before the first separator, the first non-custom entry,
            // or the first entry whose text sorts after its name. Example: with Alpha, Gamma,
            // separator, New Layout, inserting "Beta" stops at Gamma and is placed at index 1. The
            // last item is never examined.
            int index;
            if (menuItem.Layout.IsCustom)
            {
                for (index = 0; index < Items.Count - 1; index++)
                {
                    if (Items[index].IsSeparator
                        || (Items[index] is LayoutMenuItem && !(Items[index] as LayoutMenuItem).Layout.IsCustom
                        || string.Compare(Items[index].Text, menuItem.Layout.Name) == 1))
                    {
                        Items.Insert(index, menuItem);
                        return;
                    }
                }
                return;
            }

            // A non-custom entry is not sorted: the scan starts just after the top separator, or
            // at 0 if that separator is absent, and inserts before the next separator. Example:
            // Custom A, top separator, X, bottom separator, New Layout; inserting Y starts at
            // index 2, skips X and goes in at index 3.
            for (index = Items.Contains(_topSeparator) ? Items.IndexOf(_topSeparator) + 1 : 0; index < Items.Count - 1; index++)
            {
                if (Items[index].IsSeparator)
                {
                    Items.Insert(index, menuItem);
                    return;
                }
            }
        }

        /// <summary>
        /// The suffix is stripped from the previous default and added to the new one; ToggleDefault
        /// also removes the new default's Make Default entry. If no entry has that name, no default
        /// is held afterwards.
        /// </summary>
        private void SetDefaultLayout(string layoutName)
        {
            var menuItem = LayoutOnlyMenuItems.Where(item => item.Layout.Name.Equals(layoutName)).FirstOrDefault();
            if (_defaultLayoutMenuItem != null)
            {
                _defaultLayoutMenuItem.ToggleDefault(false);
            }
            if (menuItem != null)
            {
                menuItem.ToggleDefault(true);
            }
            _defaultLayoutMenuItem = menuItem;
        }

        /// <summary>
        /// The match is by name against the current layout's properties, so CurrentLayout must be
        /// set. Save As is withheld at exactly 20 layouts, Delete when only one layout exists, and
        /// Make Default for the default layout.
        /// </summary>
        private void SelectLayoutMenuItem()
        {
            if (_selectedLayoutMenuItem != null)
            {
                _selectedLayoutMenuItem.UnselectLayout();
            }
            _selectedLayoutMenuItem = LayoutOnlyMenuItems.FirstOrDefault(item => item.Layout.Name.Equals(LayoutService.CurrentLayout.Properties.Name));
            if (_selectedLayoutMenuItem != null)
            {
                var saveLayoutAs = LayoutService.LayoutProperties.Count == 20 ? null : SaveLayoutAs;
                var deleteLayout = LayoutService.LayoutProperties.Count == 1 ? null : DeleteLayout;
                var makeLayoutDefault = _selectedLayoutMenuItem.Layout.IsDefault ? null : MakeLayoutDefault;
                _selectedLayoutMenuItem.SelectLayout(SaveLayout, saveLayoutAs, RenameLayout, deleteLayout, makeLayoutDefault, RestoreLastSession);
            }
        }

        #region Data members

        private const string NewLayoutMenuItemText = "New Layout";
        /// <summary>
        /// Must equal the suffix LayoutMenuItem appends and later strips with LastIndexOf, because
        /// renamed defaults rebuild their text with it here.
        /// </summary>
        private const string DefaultLayoutText = " (Default)";
        private ILayoutService _layoutService;
        private ICommand _menuItemClickCommand;
        /// <summary>
        /// At most one entry has its submenu built at a time; this field is it, or null.
        /// </summary>
        private LayoutMenuItem _selectedLayoutMenuItem;
        private LayoutMenuItem _defaultLayoutMenuItem;
        private MenuItemData _topSeparator;
        private MenuItemData _bottomSeparator;
        private MenuItemData _newLayoutMenuItem;

        #endregion
    }
}
