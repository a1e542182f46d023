/*
 * Drives a settings dialog whose menu is a fixed list of pages, each named by a view type that
 * ClassFactory builds on demand. Choosing a menu item builds and activates that page once, caches
 * the control on its DropdownObject, shows it, and resizes the container from a table keyed by
 * view name. Apply asks every page built so far whether it can apply. It then has each one save
 * its preferences and sets DialogResult, which the view watches. Cancel reverts only pages whose
 * data context is a GlobalSettingsViewModel, and pages never opened are touched by neither path.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using System.Collections.Generic;
using System;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class SettingsContainerViewModel : ObservableObject, IViewModel, IActivate
    {
        /// <summary>
        /// Control currently shown; null while switching pages or after cancel.
        /// </summary>
        private UserControl _selectedSettingsContent;
        private ICommand _applySettingsCommand;
        /// <summary>
        /// View name of the page now shown. It is null until the first page is chosen, so until
        /// then the size lookup returns 0 by 0.
        /// </summary>
        private string _currentSettingsViewName;
        private Size _settingsContainerSize;
        private List<DropdownObject> _settingsMenuItems;
        private DropdownObject _selectedSetting;
        private bool _dialogResult;


        public SettingsContainerViewModel()
        {
            // Entries with empty names and IsEnabled false are separators. Their empty ViewName is
            // never built as a page, so choosing one leaves the shown page unchanged.
            _settingsMenuItems = new List<DropdownObject>
            {
                new DropdownObject("General", "GlobalSettingsControl"),
                new DropdownObject("", "", false),
                new DropdownObject("Trade", "TradeSettingsControl"),
                new DropdownObject("Directed Trade", "DirectedTradeSettingsControl"),
                new DropdownObject("Orders", "OrdersSettingsView"),
                new DropdownObject("", "", false),
                new DropdownObject("Positions / Watch Lists", "WatchlistSettingsControl"),
                new DropdownObject("History", "HistorySettingsView"),
                new DropdownObject("", "", false),
                new DropdownObject("Option Chain", "OptionChainSettingsControl"),
                new DropdownObject("News", "NewsSettingsView"),
                new DropdownObject("Alerts", "AlertSettingsControl"),
            };
        }

        public Size SettingsContainerSize
        {
            get { return _settingsContainerSize; }
            set
            {
                _settingsContainerSize = value;
                RaisePropertyChanged("SettingsContainerSize");
            }
        }

        public UserControl SettingsContent
        {
            get { return _selectedSettingsContent; }
            set
            {
                _selectedSettingsContent = value;
                RaisePropertyChanged("SettingsContent");
                // The size follows _currentSettingsViewName, not the control. That field must
                // already hold the new page's name when content is set, which is why
                // SelectedSetting updates it between clearing and setting the content.
                SettingsContainerSize = GetSettingHeightWidth(_currentSettingsViewName);
            }
        }

        public DropdownObject SelectedSetting
        {
            get { return _selectedSetting; }
            set
            {
                if (_selectedSetting != value)
                {
                    _selectedSetting = value;
                    // A null item, a separator (empty ViewName) or a reselect of the page already
                    // shown skips the rebuild, but the selection still changes and notifies.
                    if (_selectedSetting != null && !string.IsNullOrEmpty(_selectedSetting.ViewName) && _selectedSetting.ViewName != _currentSettingsViewName)
                    {
                        // Clearing first takes the old page off screen before the new one is
                        // built. The resize this triggers still uses the old name; the assignment
                        // below corrects it.
                        SettingsContent = null;
                        _currentSettingsViewName = _selectedSetting.ViewName;
                        // Each item's page is built and activated at most once. Later visits reuse
                        // the cached control, so edits made on it survive switching between pages.
                        if (_selectedSetting.settingContent == null)
                        {
                            _selectedSetting.settingContent = ClassFactory.CreateInstance<UserControl>(_selectedSetting.ViewName);
                            var viewActivity = _selectedSetting.settingContent.DataContext as IActivate;
                            if (viewActivity != null)
                            {
                                // The page receives the same context list this container was
                                // given.
                                viewActivity.LocalContext = LocalContext;
                                viewActivity.ActivatePane();
                            }
                        }
                        SettingsContent = _selectedSetting.settingContent;
                    }
                    RaisePropertyChanged("SelectedSetting");
                }
            }
        }

        public ICommand ApplySettingsCommand
        {
            get
            {
                // Built on first read and cached until Deactivate clears it.
                return _applySettingsCommand
                       ?? (_applySettingsCommand = new RelayCommand<object>(
                               commandParameter =>
                               {
                                   // CanApply may switch the shown page to the first one that
                                   // refuses, and in that case nothing is saved.
                                   if (CanApply())
                                   {
                                       // Only pages that were opened have a control, so only those
                                       // save.
                                       foreach (DropdownObject item in _settingsMenuItems)
                                       {
                                           if (item.settingContent != null)
                                           {
                                               ISettingsViewModel toUpdate = item.settingContent.DataContext as ISettingsViewModel;
                                               if (toUpdate != null)
                                               {
                                                   toUpdate.UpdatePreference();
                                               }
                                           }
                                       }
                                       // The view listens for this property and copies it onto its
                                       // own dialog result.
                                       DialogResult = true;
                                   }
                               }
                                          )
                           );
            }
        }

        public List<DropdownObject> SettingsMenuItems
        {
            get { return _settingsMenuItems; }
            set
            {
                _settingsMenuItems = value;
                RaisePropertyChanged("SettingsMenuItems");
            }
        }

        public bool DialogResult
        {
            get { return _dialogResult; }
            set
            {
                // Notifies only on a change, so setting true twice raises one event.
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    RaisePropertyChanged("DialogResult");
                }
            }
        }

        public void CancelSettings(object param = null)
        {
            // Every general page that was built is reverted, whether or not it is on screen.
            foreach (DropdownObject item in _settingsMenuItems)
            {
                // Only pages whose data context is a GlobalSettingsViewModel get a cancel call;
                // other page types are left as they are.
                if (item.settingContent != null && item.settingContent.DataContext is GlobalSettingsViewModel)
                {
                    (item.settingContent.DataContext as GlobalSettingsViewModel).CancelPreference();
                }
            }
            // Clearing the content recomputes the size from the unchanged current view name.
            SettingsContent = null;
        }

        /// <summary>
        /// Returns width by height for each known page, and the names must match the menu's
        /// ViewName strings exactly. For example, "DirectedTradeSettingsControl" gives 535 wide by
        /// 517 tall. A null or unknown name falls to the default of 0 by 0.
        /// </summary>
        private Size GetSettingHeightWidth(string viewName)
        {
            Size size;
            switch (viewName)
            {
                case "TradeSettingsControl":
                    size = new Size(535, 350);
                    break;
                case "DirectedTradeSettingsControl":
                    size = new Size(535, 517);
                    break;
                case "GlobalSettingsControl":
                    size = new Size(538, 453);
                    break;
                case "OrdersSettingsView":
                    size = new Size(515, 494);
                    break;
                case "NewsSettingsView":
                    size = new Size(515, 494);
                    break;
                case "AlertSettingsControl":
                    size = new Size(515, 458);
                    break;
                case "WatchlistSettingsControl":
                    size = new Size(515, 494);
                    break;
                case "OptionChainSettingsControl":
                    size = new Size(515, 425);
                    break;
                case "HistorySettingsView":
                    size = new Size(515, 425);
                    break;
                default:
                    size = new Size(0, 0);
                    break;
            }
            return size;
        }

        /// <summary>
        /// Checks built pages in menu order and stops at the first whose view model refuses,
        /// selecting that item so it is shown. Unopened pages, and controls whose data context is
        /// not an ISettingsViewModel, count as passing. With no pages built the result is true.
        /// </summary>
        public bool CanApply()
        {
            foreach (DropdownObject item in _settingsMenuItems)
            {
                if (item.settingContent != null)
                {
                    ISettingsViewModel toUpdate = item.settingContent.DataContext as ISettingsViewModel;
                    if (toUpdate != null)
                    {
                        if (!toUpdate.CanApply())
                        {
                            SelectedSetting = item;
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        #region IViewModel members

        public ToolProperties ToolLayoutProperties { get; set; }
        public bool IsBusy { get; set; }
        public void ActivatePane()
        {
            // Without a context no page is chosen. The first context entry's "ViewName" must match
            // a menu ViewName exactly; with no match the selection becomes null and the shown page
            // stays as it was.
            if (LocalContext != null)
            {
                SelectedSetting = SettingsMenuItems.Where(item => item.ViewName.Equals(LocalContext[0]["ViewName"].ToString())).FirstOrDefault();  // we need to assign the view Name here.
            }

        }

        public void Deactivate()
        {
            // Dropping the cached command makes the next read of ApplySettingsCommand build a new
            // one.
            _applySettingsCommand = null;
        }

        #endregion

        #region IActivate Members

        public List<Context> LocalContext { get; set; }

        public string ToolsInUseName
        {
            get
            {
                return string.Empty;
            }
        }

        public bool CanDeactivate()
        {
            return true;
        }

        public ViewAction NeedViewAction { get; private set; }

        public bool IsReuseable { get; set; }

        public void SavingToolInLayout() { }
        #endregion
    }
    /// <summary>
    /// One menu entry: a label, the view type name handed to ClassFactory, the control built for it
    /// (null until first shown), and whether it can be chosen.
    /// </summary>
    public class DropdownObject
    {
        public string Content { get; set; }
        public string ViewName { get; set; }
        public UserControl settingContent { get; set; }
        public bool IsEnabled { get; set; }

        public DropdownObject(string content, string viewName, bool isEnabled = true)
        {
            Content = content;
            ViewName = viewName;
            IsEnabled = isEnabled;
        }
    }
}
