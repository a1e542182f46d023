using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Layout menu item that allows for layout functions: Save, Save As, Rename, Delete, and Make Layout Default, RestoreLastSession
    /// </summary>
    public class LayoutMenuItem : MenuItemData
    {
        /// <summary>
        /// Layout whose name this row shows and whose functions its submenu offers.
        /// </summary>
        public LayoutProperties Layout { get { return _layout; } }
        
        public LayoutMenuItem(LayoutProperties layout, EventHandler<LayoutEventArgs> selectLayout, IGlobalPreferences GlobalPreferences)
        {
            _globalPreferences = GlobalPreferences;
            _layout = layout;
            // set text to layout name
            if (_layout != null)
            {
                Text = _layout.Name;
            }
            _selectLayoutEventHandler = selectLayout;
        }
        
        // select the layout menu and display layout function submenus
        public void SelectLayout(
            EventHandler<LayoutEventArgs> saveLayout, 
            EventHandler<LayoutEventArgs> saveLayoutAs, 
            EventHandler<LayoutEventArgs> renameLayout,
            EventHandler<LayoutEventArgs> deleteLayout, 
            EventHandler<LayoutEventArgs> makeLayoutDefault,
            EventHandler<LayoutEventArgs> restoreLastSession)
        {
            // Entries are appended, so the caller must UnselectLayout first or the submenu
            // accumulates duplicates.
            IsSelected = true;
            if (saveLayout != null)
            {
                Items.Add(new LayoutSubmenuItem(_layout, saveLayout) { Text = "Save" });
            }
            if (saveLayoutAs != null)
            {
                _saveLayoutAs = new LayoutSubmenuItem(_layout, saveLayoutAs) { Text = "Save As" };
                Items.Add(_saveLayoutAs);
            }
            if (renameLayout != null)
            {
                Items.Add(new LayoutSubmenuItem(_layout, renameLayout) { Text = "Rename" });
            }
            //ADD THE HORIZONTAL SEPERATOR TO THE CUSTOM LAYOUTS PREFERENCES AND ADD A RESTORE LAST SAVED OPTION AS WELL SO THAT THE USER CAN UNDO HIS CHANGES
            //ONLY WHEN THE GLOBAL AUTOSAVE PREFERENCES IS SET TO FALSE
            if (restoreLastSession != null && _globalPreferences != null && _globalPreferences.AutoSaveLayout == false)
            {
                Items.Add(new LayoutSubmenuItem(_layout, null) { IsSeparator = true});
                //BIND THE ENABLED ATTRIBUTE OF THE MENU ITEM TO THE DIRTY FLAG OF OF THE CUSTOM LAYOUT
                Items.Add(new LayoutSubmenuItem(_layout, restoreLastSession) { Text = "Restore Last Saved", IsEnabled = Layout.DirtyFlag});
                Items.Add(new LayoutSubmenuItem(_layout, null) {IsSeparator = true});
            }
            //ADD THE DELETE MENU ITEM TO THIS LAYOUT
            if (deleteLayout != null)
            {
                Items.Add(new LayoutSubmenuItem(_layout, deleteLayout) { Text = "Delete" });
            }
            //CHECK IF THIS LAYOUT IS NOT DEFAULT ALREADY AND THEN ADD THE MAKE THIS DEFAULT OPTION AS WELL TO THE COLLECTION
            if (makeLayoutDefault != null && !_layout.IsDefault)
            {
                _makeDefault = new LayoutSubmenuItem(_layout, makeLayoutDefault) { Text = "Make Default" };
                Items.Add(_makeDefault);
            }
        }

        public void UnselectLayout()
        {
            IsSelected = false;
            // Emptying the submenu also re-enables OnClick, which only fires while there are no
            // sub items.
            Items.Clear();
        }

        // check or uncheck the layout menu item depending on default change
        public void ToggleDefault(bool isDefault)
        {
            if (isDefault)
            {
                // Appends the suffix without checking, so calling this twice with true doubles it.
                Text += DefaultLayoutText;
                if (_makeDefault != null && Items.Contains(_makeDefault))
                {
                    Items.Remove(_makeDefault);
                }
            }
            else
            {
                // Assumes the suffix is present; without it LastIndexOf returns -1 and Substring
                // throws.
                var index = Text.LastIndexOf(DefaultLayoutText);
                Text = Text.Substring(0, index);
            }
        }

        // remove the Save as submenu from layout function list 
        public void RemoveSaveAs()
        {
            if (Items.Contains(_saveLayoutAs))
            {
                Items.Remove(_saveLayoutAs);
            }
        }

        public override void OnClick()
        {
            // A selected row opens its submenu instead, so selecting the layout again is
            // suppressed.
            if (_selectLayoutEventHandler != null && Items.Count == 0)
            {
                // Posted through UISync so the handler runs after the click handling finishes
                // rather than inside it.
                UISync.Post(() => _selectLayoutEventHandler.Invoke(this, new LayoutEventArgs(Layout)));
            }
        }

        #region Data members

        private LayoutProperties _layout;
        private readonly EventHandler<LayoutEventArgs> _selectLayoutEventHandler;
        private LayoutSubmenuItem _makeDefault;
        private LayoutSubmenuItem _saveLayoutAs;
        private IGlobalPreferences _globalPreferences;
        private const string DefaultLayoutText = " (Default)";
        #endregion

    }
}
