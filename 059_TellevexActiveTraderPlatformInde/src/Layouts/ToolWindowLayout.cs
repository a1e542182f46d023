using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
  /// <summary>
  /// genric tool window layout that uses a collection of draggable windows with push panels for windows 
  /// docked left or right
  /// </summary>
  [Export("Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts.ToolWindowLayout", typeof (ILayout))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class ToolWindowLayout : ILayout
  {
    #region Props, Vars, and Ctor

    private const double DefaultMinimumSize = 100;

    private bool _deactivateInProgress;
    
    // master list of open window panes - this is the definitive list of open windows not the _reusedWindowList which is
    // a copy of this list with all the windows that are available for re-use.
    private List<ATWindow> _windowList;
    // keeps track of the list of windows that are available for re-use, ie if we close an instance of a window 
    // it is "closed" with the animations -> short term memory -> long term memory - and goes into this window list
    // when a new window of same type is going to be opened a search is done on this list to find if there is a window
    // to revive that is available for re-use.
    private List<ATWindow> _recycledWindowList;
    // tracks the list of windows that are in the process of being "re-used" ie once a revive animation is completed 
    // for a window coming out of the recycle list we need to move the window from this list to the live list.
    private List<ATWindow> _reusedWindowList;
    
    private ToolWindowHost _toolHost;

    public ToolWindowLayout()
    {
      ClassFactory.Container.SatisfyImportsOnce(this);

      _deactivateInProgress = false;
      _windowList = new List<ATWindow>();
      _reusedWindowList = new List<ATWindow>();
      _recycledWindowList = new List<ATWindow>();
      _toolHost = new ToolWindowHost();

      Properties = new LayoutProperties {
                                          Type = GetType().FullName
                                        };
    }

    [Import]
    public IViewLocator ViewLocator { get; set; }

    [Import]
    public Lazy<ILog> Logger { get; set; }

    [Import]
    public Context GlobalContext { get; set; }

    [Import]
    public ILayoutStorageService StorageService { get; set; }

    [Import]
    public IGlobalPreferences GlobalPreferences { get; set; }

    #endregion

    #region ILayout Implementation

    #region ILayout:Internal Methods

    private void CreateContentWindow(UserControl control, IControlProperties controlProperties, ToolProperties toolLayoutProperties)
    {
      ATWindow atWindow = FindContentPane(control);
      // A null tool layout means a fresh open from the UI. Non-null means restoring from a saved
      // layout, whose sizes and states override the control defaults.
      bool newWindow = (toolLayoutProperties == null);
      // The first branch builds a new window. The else branch reuses one found in the live or
      // revived lists, reapplies the properties and re-adds it to the host.
      if (control != null && atWindow == null)
      {
        // create the window object that houses the control
        if (controlProperties != null)
        {
          // set controlsize, window mode, etc here
          atWindow = new ATWindow
          {
            Content = control,
            DataContext = control.DataContext,

              CanClose = controlProperties.CanClose,
              CanDock = controlProperties.CanDock,
              CanFloat = controlProperties.CanFloat,
              CanLink = controlProperties.CanLink,
              ExpanderVisibility = controlProperties.CanCollapse ? Visibility.Visible : Visibility.Collapsed,
              CanMaximize = controlProperties.CanMaximize,
              CanMinimize = controlProperties.CanMinimize,
              CanResizeHorizontally = controlProperties.CanResizeHorizontally,
              CanResizeVertically = controlProperties.CanResizeVertically,

              Title = controlProperties.DisplayName,
              MinimumSize = GetMinimumSize(controlProperties.MinimumSize),

              MaxInstanceCount = controlProperties.MaxInstanceCount,
              CollapsedHeight = controlProperties.CollapsedHeight
          };

          // Browser hosts are always floating and opaque, whatever the saved location.
          if (controlProperties.ContractName == "BrowserHost" ||
              controlProperties.ContractName == "SimpleBrowserHost")
          {
            // only main window should allow docking
            atWindow.Location = ToolPlacement.Floating;
            atWindow.RemoveTransparency = true;
          }
          else if (Keyboard.Modifiers == ModifierKeys.Control)
          {
            // new windows open in undocked region if control is pressed
            atWindow.Location = ToolPlacement.Floating;
          }
          
          if (!string.IsNullOrEmpty(controlProperties.HeaderContractName))
          {
            atWindow.HeaderContent = ClassFactory.Container.GetExport<UserControl>(controlProperties.HeaderContractName).Value;
            object dataContext = control.DataContext;
            if (dataContext != null)
            {
              atWindow.HeaderContent.DataContext = dataContext;
            }
            atWindow.HeaderContentAvailable = true;
          }
          else
          {
            atWindow.HeaderContent = null;
            atWindow.HeaderContentAvailable = false;
          }
        }
        else
        {
          atWindow = new ATWindow
          {
            Content = control,
            DataContext = control.DataContext,

            // Set opening window as unlinked.
            CanClose = true,
            CanDock = true,
            CanFloat = true,
            CanLink = false,
            ExpanderVisibility = Visibility.Collapsed,
            CanMaximize = false,
            CanMinimize = true,
            CanResizeHorizontally = false,
            CanResizeVertically = false,

            Title = string.Empty,
            MinimumSize = new Size(DefaultMinimumSize, DefaultMinimumSize),

            MaxInstanceCount = 0,
            CollapsedHeight = 0
          };
        }

        if (!newWindow)
        {
          // set atWindow as per toolLayoutProperties.
          if (atWindow.DataContext is IViewModel)
          {
            IViewModel viewModel = atWindow.DataContext as IViewModel;

            // Layouts saved with a 0,0 minimum size inherit the control's minimum here, so the
            // restored window is never sized below it.
            if (toolLayoutProperties.MinimumSize.Height == 0 && toolLayoutProperties.MinimumSize.Width == 0)
            {
              toolLayoutProperties.MinimumSize = atWindow.MinimumSize;
            }

            viewModel.ToolLayoutProperties.CanCollapse = toolLayoutProperties.CanCollapse;
            viewModel.ToolLayoutProperties.CollapsedHeight = toolLayoutProperties.CollapsedHeight;
            viewModel.ToolLayoutProperties.ContractName = toolLayoutProperties.ContractName;
            viewModel.ToolLayoutProperties.DockingIndex = toolLayoutProperties.DockingIndex;
            viewModel.ToolLayoutProperties.IsCollapsed = toolLayoutProperties.IsCollapsed;
            viewModel.ToolLayoutProperties.IsFloating = toolLayoutProperties.IsFloating;
            viewModel.ToolLayoutProperties.IsLinked = toolLayoutProperties.IsLinked;
            viewModel.ToolLayoutProperties.IsMaximized = toolLayoutProperties.IsMaximized;
            viewModel.ToolLayoutProperties.IsMinimized = toolLayoutProperties.IsMinimized;
            viewModel.ToolLayoutProperties.Location = toolLayoutProperties.Location;
            // The context is cloned so edits in the view model never alter the layout object being
            // loaded.
            viewModel.ToolLayoutProperties.ToolContext = toolLayoutProperties.ToolContext.Clone();
            viewModel.ToolLayoutProperties.ToolPosition = toolLayoutProperties.ToolPosition;
            viewModel.ToolLayoutProperties.ToolSize = toolLayoutProperties.ToolSize;
            
            viewModel.ToolLayoutProperties.MinimumSize = toolLayoutProperties.MinimumSize;
            
            viewModel.ToolLayoutProperties.ZIndex = toolLayoutProperties.ZIndex;
            viewModel.ToolLayoutProperties.FocusState = ToolFocusState.Focused;
          }

          atWindow.ToolSize = toolLayoutProperties.ToolSize;
          atWindow.MinimumSize = toolLayoutProperties.MinimumSize;
          atWindow.Position = toolLayoutProperties.ToolPosition;
          atWindow.IsMaximized = toolLayoutProperties.IsMaximized;
          atWindow.IsMinimized = toolLayoutProperties.IsMinimized;
          atWindow.IsCollapsed = toolLayoutProperties.IsCollapsed;
          atWindow.CollapsedHeight = toolLayoutProperties.CollapsedHeight;
          atWindow.ZIndex = toolLayoutProperties.ZIndex;
          atWindow.Location = toolLayoutProperties.Location;
          atWindow.DockingIndex = toolLayoutProperties.DockingIndex;

          // For a maximized window the saved size and position are the restore values. A
          // chart-placed one is then pinned at the origin.
          if (atWindow.IsMaximized)
          {
            atWindow.RestoreSize = toolLayoutProperties.ToolSize;
            atWindow.RestorePosition = toolLayoutProperties.ToolPosition;
            if (atWindow.Location == ToolPlacement.Chart)
            {
              atWindow.Position = new Point(0, 0);
            }
          }
          if (atWindow.IsCollapsed)
          {
            atWindow.RestoreSize = toolLayoutProperties.ToolSize;
          }
        }
        else
        {
          if (controlProperties != null)
          {
            // set atWindow size to specific toolSize
            atWindow.ToolSize = controlProperties.InitialSize;
          }
        }

        // The view model's link and collapse state wins over what was just set from the layout
        // properties.
        if (atWindow.DataContext is IViewModel)
        {
          IViewModel viewModel = atWindow.DataContext as IViewModel;
          atWindow.IsLinked = viewModel.ToolLayoutProperties.IsLinked;
          atWindow.CollapsedHeight = viewModel.ToolLayoutProperties.CollapsedHeight;
          atWindow.IsCollapsed = viewModel.ToolLayoutProperties.IsCollapsed;
        }

        // A NaN height means size to content.
        if (double.IsNaN(atWindow.ToolSize.Height))
        {
          atWindow.HasDynamicHeight = true;
        }

        if (newWindow && atWindow.DataContext is IViewModel)
        {
          IViewModel viewModelProperties = atWindow.DataContext as IViewModel;

          if (controlProperties != null &&
              (controlProperties.ContractName == "BrowserHost" || controlProperties.ContractName == "SimpleBrowserHost"))
          {
            // only main window should allow docking
            viewModelProperties.ToolLayoutProperties.Location = ToolPlacement.Floating;
          }
          else if (Keyboard.Modifiers == ModifierKeys.Control)
          {
            // new windows open in undocked region if control is pressed
            viewModelProperties.ToolLayoutProperties.Location = ToolPlacement.Floating;
          }
          else
          {
            viewModelProperties.ToolLayoutProperties.Location = ToolPlacement.Chart;
          }

          if (controlProperties != null)
          {
            viewModelProperties.ToolLayoutProperties.CanCollapse = controlProperties.CanCollapse;
            viewModelProperties.ToolLayoutProperties.ContractName = controlProperties.ContractName;
            viewModelProperties.ToolLayoutProperties.CollapsedHeight = controlProperties.CollapsedHeight;
            viewModelProperties.ToolLayoutProperties.MinimumSize = controlProperties.MinimumSize;
          }
        }

        if (atWindow.ToolLayoutProperties != null)
        {
          // Windows opened fresh are dirty until saved. Windows restored from a layout start
          // clean.
          atWindow.ToolLayoutProperties.DirtyFlag = newWindow;
          atWindow.ToolLayoutProperties.ToolContext = atWindow.ToolLayoutProperties.ToolContext ?? new Context();
        }

        // Subscribed before adding to the host so that changes made during AddWindow are tracked.
        atWindow.PropertyChanged += OnPropertyChanged;
        atWindow.Closing += OnWindowClosing;
        atWindow.Closed += OnWindowClosed;

        try
        {
          _windowList.Add(atWindow);
          _toolHost.AddWindow(atWindow, newWindow, false);
        }
        catch (Exception applicationException)
        {
          Logger.Value.Error("Error showing window for: " + control.ToString(), applicationException);
          ViewLocator.RemoveView(control);
        }
      }
      else
      {
        // window exists already
        if (controlProperties != null)
        {
          atWindow.CanClose = controlProperties.CanClose;
          atWindow.CanDock = controlProperties.CanDock;
          atWindow.CanFloat = controlProperties.CanFloat;
          atWindow.CanLink = controlProperties.CanLink;
          atWindow.ExpanderVisibility = controlProperties.CanCollapse ? Visibility.Visible : Visibility.Collapsed;
          atWindow.CanMaximize = controlProperties.CanMaximize;
          atWindow.CanMinimize = controlProperties.CanMinimize;
          atWindow.CanResizeHorizontally = controlProperties.CanResizeHorizontally;
          atWindow.CanResizeVertically = controlProperties.CanResizeVertically;

          atWindow.Title = controlProperties.DisplayName;
          atWindow.MinimumSize = GetMinimumSize(controlProperties.MinimumSize);

          atWindow.MaxInstanceCount = controlProperties.MaxInstanceCount;
          atWindow.CollapsedHeight = controlProperties.CollapsedHeight;

          if (controlProperties.ContractName == "BrowserHost" || controlProperties.ContractName == "SimpleBrowserHost")
          {
            // only main window should allow docking
            atWindow.Location = ToolPlacement.Floating;
            atWindow.RemoveTransparency = true;
          }
          else if (Keyboard.Modifiers == ModifierKeys.Control)
          {
            // new windows open in undocked region if control is pressed
            atWindow.Location = ToolPlacement.Floating;
          }
          else
          {
            atWindow.RemoveTransparency = false;
          }
        }
        
        if (!newWindow)
        {
          // set atWindow as per toolLayoutProperties.
          if (atWindow.DataContext is IViewModel)
          {
            IViewModel viewModel = atWindow.DataContext as IViewModel;

            viewModel.ToolLayoutProperties.CanCollapse = toolLayoutProperties.CanCollapse;
            viewModel.ToolLayoutProperties.CollapsedHeight = toolLayoutProperties.CollapsedHeight;
            viewModel.ToolLayoutProperties.ContractName = toolLayoutProperties.ContractName;
            viewModel.ToolLayoutProperties.DockingIndex = toolLayoutProperties.DockingIndex;
            viewModel.ToolLayoutProperties.IsCollapsed = toolLayoutProperties.IsCollapsed;
            viewModel.ToolLayoutProperties.IsFloating = toolLayoutProperties.IsFloating;
            viewModel.ToolLayoutProperties.IsLinked = toolLayoutProperties.IsLinked;
            viewModel.ToolLayoutProperties.IsMaximized = toolLayoutProperties.IsMaximized;
            viewModel.ToolLayoutProperties.IsMinimized = toolLayoutProperties.IsMinimized;
            viewModel.ToolLayoutProperties.Location = toolLayoutProperties.Location;
            viewModel.ToolLayoutProperties.ToolContext = toolLayoutProperties.ToolContext.Clone();
            viewModel.ToolLayoutProperties.ToolPosition = toolLayoutProperties.ToolPosition;
            viewModel.ToolLayoutProperties.ToolSize = toolLayoutProperties.ToolSize;
            viewModel.ToolLayoutProperties.MinimumSize = toolLayoutProperties.MinimumSize;
            viewModel.ToolLayoutProperties.ZIndex = toolLayoutProperties.ZIndex;
            viewModel.ToolLayoutProperties.FocusState = ToolFocusState.Focused;
          }

          atWindow.ToolSize = toolLayoutProperties.ToolSize;
          atWindow.Position = toolLayoutProperties.ToolPosition;
          atWindow.IsMaximized = toolLayoutProperties.IsMaximized;
          atWindow.IsMinimized = toolLayoutProperties.IsMinimized;
          atWindow.IsCollapsed = toolLayoutProperties.IsCollapsed;
          atWindow.CollapsedHeight = toolLayoutProperties.CollapsedHeight;
          atWindow.ZIndex = toolLayoutProperties.ZIndex;
          atWindow.Location = toolLayoutProperties.Location;
          atWindow.DockingIndex = toolLayoutProperties.DockingIndex;
          atWindow.MinimumSize = toolLayoutProperties.MinimumSize;

          if (atWindow.IsMaximized)
          {
            atWindow.RestoreSize = toolLayoutProperties.ToolSize;
            atWindow.RestorePosition = toolLayoutProperties.ToolPosition;
            if (atWindow.Location == ToolPlacement.Chart)
            {
              atWindow.Position = new Point(0, 0);
            }
          }
          if (atWindow.IsCollapsed)
          {
            atWindow.RestoreSize = toolLayoutProperties.ToolSize;
          }
        }
        else
        {
          if (controlProperties != null)
          {
            // set atWindow size to new window size
            atWindow.ToolSize = controlProperties.InitialSize;
          }
        }

        if (atWindow.DataContext is IViewModel)
        {
          IViewModel viewModel = atWindow.DataContext as IViewModel;
          atWindow.IsLinked = viewModel.ToolLayoutProperties.IsLinked;
          atWindow.CollapsedHeight = viewModel.ToolLayoutProperties.CollapsedHeight;
          atWindow.IsCollapsed = viewModel.ToolLayoutProperties.IsCollapsed;
        }

        if (double.IsNaN(atWindow.ToolSize.Height))
        {
          atWindow.HasDynamicHeight = true;
        }
        
        if (newWindow && atWindow.DataContext is IViewModel)
        {
          IViewModel viewModelProperties = atWindow.DataContext as IViewModel;

          if (controlProperties != null &&
              (controlProperties.ContractName == "BrowserHost" || controlProperties.ContractName == "SimpleBrowserHost"))
          {
            // only main window should allow docking
            viewModelProperties.ToolLayoutProperties.Location = ToolPlacement.Floating;
          }
          else if (Keyboard.Modifiers == ModifierKeys.Control)
          {
            // new windows open in undocked region if control is pressed
            viewModelProperties.ToolLayoutProperties.Location = ToolPlacement.Floating;
          }
          else
          {
            viewModelProperties.ToolLayoutProperties.Location = ToolPlacement.Chart;
          }

          if (controlProperties != null)
          {
            viewModelProperties.ToolLayoutProperties.CanCollapse = controlProperties.CanCollapse;
            viewModelProperties.ToolLayoutProperties.ContractName = controlProperties.ContractName;
            viewModelProperties.ToolLayoutProperties.CollapsedHeight = controlProperties.CollapsedHeight;
          }
        }

        if (atWindow.ToolLayoutProperties != null)
        {
          atWindow.ToolLayoutProperties.DirtyFlag = newWindow;
          atWindow.ToolLayoutProperties.ToolContext = atWindow.ToolLayoutProperties.ToolContext ?? new Context();
        }

        // Handlers were removed on Closed, so they are re-attached for the reused window.
        atWindow.PropertyChanged += OnPropertyChanged;
        atWindow.Closing += OnWindowClosing;
        atWindow.Closed += OnWindowClosed;

        try
        {
          // remove it from the ReUsedWindowList if a window recovered from recycled state is captured here.
          if (toolLayoutProperties != null)  // a layout is being loaded
            if (_reusedWindowList.Contains(atWindow))
              _reusedWindowList.Remove(atWindow);

          // unhide the window from recycled state, make sure if we are not minimized that the visibility is correctly set
          if (!atWindow.IsMinimized && atWindow.Visibility == Visibility.Collapsed)
            atWindow.Visibility = Visibility.Visible;

          // Replays the minimize completion so a restored minimized window ends in its minimized
          // presentation.
          if (atWindow.IsMinimized)
            atWindow.OnMinimizeAnimationCompleted(atWindow, new EventArgs());

          _windowList.Add(atWindow);
          _toolHost.AddWindow(atWindow, newWindow, true);
        }
        catch (Exception applicationException)
        {
          Logger.Value.Error("Error showing window for: " + control.ToString(), applicationException);
          ViewLocator.RemoveView(control);
        }
      }
    }
    
    private void OnWindowClosing(object sender, CancelEventArgs eventArgs)
    {
      if (sender is ATWindow)
      {
        ATWindow atWindow = sender as ATWindow;
        if (atWindow.Content != null && atWindow.Content is UserControl)
        {
          // query if its ok to close
          bool canClose = true;
          UserControl userControl = atWindow.Content as UserControl;
          if (userControl != null && userControl.DataContext != null && userControl.DataContext is IViewModel)
          {
            IViewModel viewModel = userControl.DataContext as IViewModel;
            // The view is consulted only for a user close. During deactivation canClose stays true,
            // so the close proceeds as long as the view locator releases the control.
            if (!_deactivateInProgress)
            { 
              // set flag to indicate layout is dirty
              Properties.DirtyFlag = true;
              // inform child window and pass result of CanDeactivate().
              canClose = viewModel.CanDeactivate();
            }

            // The window is hidden and dropped from the live list only once the view agrees, so it
            // no longer counts in a saved layout.
            if (canClose)
            {
              atWindow.Visibility = Visibility.Collapsed;
              _windowList.Remove(atWindow);
            }
            
            if (!_deactivateInProgress)
            {
              // set flag to indicate layout is dirty
              Properties.DirtyFlag = true;
            }
          }
          // Either a veto from the view or a failed removal from the view locator keeps the window
          // open. A window whose content is not an IViewModel is closed only through the locator.
          if (!canClose || !ViewLocator.RemoveView(userControl))
          {
            eventArgs.Cancel = true; // general cancel for not being able to remove from view locator
          }
        }
      }
    }
    
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only these geometry and state changes mark the layout dirty. Other property notifications
      // are ignored.
      if ("IsMaximized".Equals(e.PropertyName) ||
          "IsFloating".Equals(e.PropertyName) ||
          "IsMinimized".Equals(e.PropertyName) ||
          "ToolSize".Equals(e.PropertyName) ||
          "Position".Equals(e.PropertyName))
      {
        Properties.DirtyFlag = true;
      }
    }
    
    private void OnWindowClosed(object sender, EventArgs e)
    {
      ATWindow atWindow = sender as ATWindow;
      if (atWindow != null)
      {
        // Closing may already have removed it. Remove on an absent item is a no-op in List.
        _windowList.Remove(atWindow);
        // Handlers are detached so a recycled or closed window never fires into this layout again.
        atWindow.PropertyChanged -= OnPropertyChanged;
        atWindow.Closing -= OnWindowClosing;
        atWindow.Closed -= OnWindowClosed;
      }
    }
    
    private ATWindow FindContentPane(UserControl control)
    {
      ATWindow foundPane = null;
      if (control != null)
      {
        // The live list is searched first, then windows being revived from recycling. The recycled
        // list itself is never searched here.
        foundPane = _windowList.Where(a => a.Content == control).FirstOrDefault();

        // if not found, search the recycled pane list.
        if (foundPane == null && _reusedWindowList.Count > 0)
        {
          foundPane = _reusedWindowList.Where(a => a.Content == control).FirstOrDefault();
        }
      }
      return foundPane;
    }

    #endregion ILayout:Internal Methods

    #region ILayout:Interface Methods

    public void ActivateUIComponent(UserControl uc)
    {
      ATWindow atWindow = FindContentPane(uc);
      if (atWindow != null)
      {
        // If window is recoverable from "recycled" state, it is still alive but resides in the "recycle" list.
        bool recoveredWindow = false;

        // remove it from the ReUsedWindowList if a window recovered from recycled state is captured here.
        if (_reusedWindowList.Contains(atWindow))
        {
          _reusedWindowList.Remove(atWindow);
          recoveredWindow = true;
        }

        // Minimized, not yet loaded and normal each need a different animation, and only one is
        // played.
        if (atWindow.IsMinimized)
        {
          // Play unminimize animation.
          atWindow.GoToVisualState(ATWindow.AnimationStates.RestoreMinimize);
          _toolHost.BringWindowToView(atWindow);
          _toolHost.BringWindowToFront(atWindow);
        }
        else if (!atWindow.IsLoaded)
        {
          // Play launch animation.
          atWindow.GoToVisualState(ATWindow.AnimationStates.Open);
        }
        else
        {
          _toolHost.BringWindowToView(atWindow);
          if (atWindow.Location == ToolPlacement.DockedLeft ||
              atWindow.Location == ToolPlacement.DockedRight)
            _toolHost.ExpandSideBar(atWindow.Location);
          else if (atWindow.Location == ToolPlacement.Chart)
          {
            _toolHost.BringWindowToFront(atWindow);
            atWindow.Focus();
          }

          // determine if another activation animation is needed
          bool needsActivation = true;

          // A revived window has just played its revive animation, so it only takes focus.
          if (recoveredWindow)
          {
            atWindow.Focus();
            needsActivation = false;
          }
          else if (atWindow.Location == ToolPlacement.Floating && atWindow.DataContext != null)
          {
            IViewModel viewModel = atWindow.DataContext as IViewModel;
            if (viewModel != null && viewModel.ToolLayoutProperties != null)
            {
              // Browser hosts float in their own top-level window, and focusing it is enough to
              // raise it.
              if (viewModel.ToolLayoutProperties.ContractName.Equals("BrowserHost") ||
                  viewModel.ToolLayoutProperties.ContractName.Equals("SimpleBrowserHost"))
              {
                // set focus to this window instead
                atWindow.Focus();
                needsActivation = false;
              }
            }
          }

          if (needsActivation)
          {
            atWindow.GoToVisualState(ATWindow.AnimationStates.Reactivate);
          }
        }

        // set focus to this window instead
        atWindow.FocusContent();
      }
    }

    public bool? AddModalDialog(UserControl uc, IControlProperties properties)
    {
      return false;
    }

    public void AddUIControl(UserControl uc, IControlProperties controlProperties, ToolProperties toolLayoutProperties = null)
    {
      // Only the live list is checked. A control in the revival list still goes through
      // CreateContentWindow, which reuses its window.
      bool containsControl = _windowList.Select(e => e.Content).Contains(uc);
      if (!containsControl)
      {
        CreateContentWindow(uc, controlProperties, toolLayoutProperties);
      }
    }

    public bool ArrangeUIComponents(int style)
    {
      return false;
    }

    public void ActivateLayout()
    {
      if (GlobalPreferences != null)
      {
        _toolHost.SideBarPreference = GlobalPreferences.SideBarPreference;
        // Unsubscribe first so repeated activations never attach the handler twice.
        GlobalPreferences.PropertyChanged -= OnGlobalPreferencesChanged;
        GlobalPreferences.PropertyChanged += OnGlobalPreferencesChanged;
      }

      // The host raises the same property names as windows, so one handler marks the layout dirty
      // for both.
      _toolHost.PropertyChanged -= OnPropertyChanged;
      _toolHost.PropertyChanged += OnPropertyChanged;
      _toolHost.IsLeftSideBarCollapsed = Properties.IsLeftSideBarCollapsed;
      _toolHost.IsRightSideBarCollapsed = Properties.IsRightSideBarCollapsed;
      _toolHost.ShowSideBar();
      _toolHost.Deactivating = false;
    }

    public bool DeactivateLayout()
    {
      // Event handlers are detached before the save so that property changes caused by tear-down
      // are not tracked as layout edits.
      _toolHost.Deactivating = true;
      if (GlobalPreferences != null)
      {
        GlobalPreferences.PropertyChanged -= OnGlobalPreferencesChanged;
      }
      _toolHost.PropertyChanged -= OnPropertyChanged;

      // While set, OnWindowClosing skips CanDeactivate and the dirty marking, so closing every
      // window below neither asks each view nor re-dirties the layout after it was cleared.
      _deactivateInProgress = true;
      try
      {
        // validate
        bool saveAll = GlobalPreferences.AutoSaveLayout;
        // A clean layout never prompts. Auto-save can still force a save even if the user answers
        // no, since saveAll starts from AutoSaveLayout and is only ever raised to true.
        if (Properties.DirtyFlag && GlobalPreferences.PromptSaveLayout)
        {
          // check if we should save layout
          if (PromptToSaveLayout())
          {
            saveAll = true;
          }
        }

        // save preferences
        if (saveAll)
        {
          SaveLayout();
        }

        // Cleared before closing windows so the close events cannot leave the layout marked dirty
        // for the next activation.
        Properties.DirtyFlag = false;

        // close all windows;
        if (_windowList.Count > 0)
        {
          // do close window
          List<ATWindow> closeList = new List<ATWindow>(_windowList);
          closeList.ForEach(win => _toolHost.CloseWindow(win));
          closeList.Clear();
          closeList = null;
        }
      }
      finally
      {
        // Reset in finally so a failing save or close cannot leave later user closes bypassing
        // CanDeactivate.
        _deactivateInProgress = false;
      }

      return true;
    }
    
    private bool PromptToSaveLayout()
    {
      bool isYes = false;

      var promptLayoutSaveWindow = ClassFactory.CreateInstance<ATModalWindow>("PromptSavePreferencesView");
      promptLayoutSaveWindow.Closed += (sender, evt) =>
                                       {
                                         if (promptLayoutSaveWindow.DialogResult != null)
                                           if (promptLayoutSaveWindow.DialogResult.Value)
                                             isYes = true;
                                       };
      promptLayoutSaveWindow.ShowDialog();

      return isYes;
    }

    public void DeleteUIComponent(UserControl uc)
    {
      // find atWindow containing usercontrol
      ATWindow atWindow = FindContentPane(uc);
      if (atWindow != null)
      {
        _toolHost.CloseWindow(atWindow);
      }
    }

    public UIElement Layout
    {
      get { return _toolHost; }
    }

    public LayoutProperties Properties { get; set; }

    public void SaveLayout()
    {
      SaveLayoutAs(Properties.Name);
    }

    public LayoutProperties SaveLayoutAs(string name)
    {
      LayoutProperties layoutProperties = UpdateLayoutProperties();

      // check if we need to do a save layout properties
      bool isSaveAs = !name.Equals(layoutProperties.Name);
      if (!isSaveAs || (isSaveAs && GlobalPreferences != null && GlobalPreferences.AutoSaveLayout))
      {
        // The snapshot's dirty state is copied over Properties, so the check below sees the
        // combined window and layout flag from the snapshot.
        layoutProperties.CopyTo(Properties);

        if (Properties.DirtyFlag)
        {
          // Storage is reached only through the request object against the imported service.
          // Nothing is written when the flag is false.
          Request<LayoutProperties, bool> request = new Request<LayoutProperties, bool>(Properties);
          request.Invoke(StorageService);
          Properties.DirtyFlag = false;
        }
      }

      if (!isSaveAs)
      {
        return Properties;
      }

      // On save-as the returned copy is always marked custom and non-default, under the new name
      // and clean, even if nothing was written.
      layoutProperties.IsDefault = false;
      layoutProperties.IsCustom = true;
      layoutProperties.Name = name;
      layoutProperties.DirtyFlag = false; // reset dirty flag on save as
      return layoutProperties;
    }

    private LayoutProperties UpdateLayoutProperties()
    {
      LayoutProperties layoutProperties = new LayoutProperties();
      Properties.CopyTo(layoutProperties);

      layoutProperties.ExtendedProperties = string.Empty;
      layoutProperties.Context = GlobalContext.Clone();
      layoutProperties.Type = GetType().FullName;
      layoutProperties.IsLeftSideBarCollapsed = _toolHost.LeftSideBar.IsCollapsed;
      layoutProperties.IsRightSideBarCollapsed = _toolHost.RightSideBar.IsCollapsed;

      // build content list
      layoutProperties.Contents.Clear();
      foreach (ATWindow window in _windowList)
      {
        if (window.Content != null && window.Content is UserControl && ((UserControl) window.Content).DataContext != null)
        {
          IViewModel viewModel = ((UserControl) window.Content).DataContext as IViewModel;
          if (viewModel != null)
          {
            viewModel.SavingToolInLayout();
          }
        }

        // The layout stays dirty if it already was or if any window was. The flag is OR-ed across
        // windows, so any changed window in the list keeps the snapshot dirty.
        layoutProperties.DirtyFlag = layoutProperties.DirtyFlag || window.ToolLayoutProperties.DirtyFlag || Properties.DirtyFlag;
        // Clearing the window flag here happens before any save is known to succeed, so a window
        // counts as saved once it has been gathered into a snapshot.
        window.ToolLayoutProperties.DirtyFlag = false;

        // The clone is what gets stored. Position and z-index edits below change only the clone,
        // never the live window's properties.
        ToolProperties toolProperties = window.ToolLayoutProperties.Clone();

        // When we save the positions and sizes of windows we need to set them to the restore size and position if the
        // window is maximized or collapsed, otherwise the session that opens a new desktop will have the window maximized
        // at size 0,0 before opening.
        
        // Add absolute positions for windows in docked panels if controls are undocked
        if (window.Location == ToolPlacement.Chart)
        {
          // A maximized chart window's Position is forced to 0,0 on restore, so the pre-maximize
          // RestorePosition is what must be saved.
          if (window.IsMaximized)
            toolProperties.ToolPosition = _toolHost.GetAbsolutePosition(window.RestorePosition);
          else
            toolProperties.ToolPosition = _toolHost.GetAbsolutePosition(window.Position);
        }
        else if (window.Location == ToolPlacement.DockedLeft || window.Location == ToolPlacement.DockedRight)
        {
          // Docked windows keep their saved position and get a z-index translated for undocked
          // use, so undocking after a reload stacks them sensibly.
          toolProperties.ZIndex = _toolHost.GetUnDockedZIndex(window.ToolLayoutProperties.ZIndex);
        }
        else if (window.Location == ToolPlacement.Floating)
        {
          // Floating windows live in their own top-level window, so their screen coordinates come
          // from that window rather than the host canvas.
          toolProperties.ToolPosition = new Point(window.FloatingWindow.Left, window.FloatingWindow.Top);
        }

        layoutProperties.Contents.Add(toolProperties);
      }
      return layoutProperties;
    }
    
    /// <summary>
    /// given a minimumsize, return a new size same size or default minimumSize if its 0
    /// </summary>
    /// <param name="minimumSize"></param>
    /// <returns></returns>
    private static Size GetMinimumSize(Size minimumSize)
    {
      // Zero or NaN becomes the default. Size 0x250 gives 100x250, and a NaN width gives width
      // 100.
      double height = minimumSize.Height == 0 || double.IsNaN(minimumSize.Height) ? DefaultMinimumSize : minimumSize.Height;
      double width = minimumSize.Width == 0 || double.IsNaN(minimumSize.Width) ? DefaultMinimumSize : minimumSize.Width;
      return new Size(width, height);
    }
    #endregion ILayout:Interface Methods

    #endregion

    private void OnGlobalPreferencesChanged(object sender, PropertyChangedEventArgs e)
    {
      if ("SideBarPreference".Equals(e.PropertyName))
      {
        _toolHost.SideBarPreference = GlobalPreferences.SideBarPreference;
        _toolHost.ShowSideBar();
        _toolHost.ExpandSideBar(ToolPlacement.DockedLeft);
        _toolHost.ExpandSideBar(ToolPlacement.DockedRight);
      }
      else if ("ZoomLevel".Equals(e.PropertyName))
      {
        _toolHost.ZoomLevelChanged(GlobalPreferences.ZoomLevel);
      }
      else if ("ThemePreference".Equals(e.PropertyName))
      {
        // Theme changes are passed to the view locator with a null view.
        ViewLocator.RemoveView(null);
      }
    }
  }
}
