/*
 * A WPF ticker tile control that shows four corner texts and picks a Gain or Loss visual state by
 * parsing BottomLeftText as a float. It also runs a right-click command and keeps a shared context
 * menu pointed at its own DataContext. The constructor gets a view model from a locator and
 * subscribes to its item-clear event, which unsubscribes itself and calls CleanUp. OnApplyTemplate
 * captures the two template context menus and sets _isLoaded. CleanUp does nothing until that flag
 * is set; it then detaches the menus' behaviors, clears both commands and resets the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
   /// <summary>
   /// RefreshPercentChanges chooses between these two states of the IndexState group, and the
   /// control template must define both.
   /// </summary>
   [TemplateVisualState(Name = STATE_GAIN_NAME, GroupName = "IndexState")]
   [TemplateVisualState(Name = STATE_LOSS_NAME, GroupName = "IndexState")]
   public class SymbolTicker : Control
   {
      private const string STATE_GAIN_NAME = "Gain";
      private const string STATE_LOSS_NAME = "Loss";

      /// <summary>
      /// Set once in the constructor from the locator; later uses still check it for null.
      /// </summary>
      private IMarketBarViewModel _viewModel;
      /// <summary>
      /// Captured in OnApplyTemplate and read only by CleanUp, which detaches their behaviors; both
      /// stay null if the template lacks the named parts.
      /// </summary>
      private RadContextMenu _gridContextMenu = null;
      private RadContextMenu _symbolActionContextMenu = null;
      /// <summary>
      /// Set at the end of OnApplyTemplate and cleared by CleanUp, so CleanUp does nothing before a
      /// template is applied and nothing on a second call.
      /// </summary>
      private bool _isLoaded = false;

      /// <summary>
      /// Created on the first SetContextMenuCallbacks call and reused, so the same delegate
      /// instances are added to one menu and removed from the previous one.
      /// </summary>
      private RoutedEventHandler contextMenuOpenedHandler = null;
      private RoutedEventHandler contextMenuClosedHandler = null;

      public SymbolTicker()
      {
         this.DefaultStyleKey = typeof(SymbolTicker);
         _viewModel = new MarketBarViewModelLocator().ViewModel;
         // The handler removes this subscription before cleaning up, so a clear is handled once
         // per tile.
         _viewModel.MarketBarItemClear += new EventHandler<EventArgs>(OnMarketBarItemClear);
      }

      #region Dependency Property Metadata

      /// <summary>
      /// Only BottomLeftText gets a change callback, so only it can move the tile between Gain and
      /// Loss. Overriding DefaultStyleKey metadata makes the default theme style keyed by this type
      /// apply.
      /// </summary>
      static SymbolTicker()
      {
         BottomLeftTextProperty = DependencyProperty.Register("BottomLeftText", typeof(string), typeof(SymbolTicker), new PropertyMetadata(string.Empty, OnBottomLeftChanged));
         BottomRightTextProperty = DependencyProperty.Register("BottomRightText", typeof(string), typeof(SymbolTicker), new PropertyMetadata(string.Empty));
         TopLeftTextProperty = DependencyProperty.Register("TopLeftText", typeof(string), typeof(SymbolTicker), new PropertyMetadata(string.Empty));
         TopRightTextProperty = DependencyProperty.Register("TopRightText", typeof(string), typeof(SymbolTicker), new PropertyMetadata(string.Empty));
         IsActionMenuOpenProperty = DependencyProperty.Register("IsActionMenuOpen", typeof(bool), typeof(SymbolTicker), new PropertyMetadata(false));
         ClickProperty = DependencyProperty.Register("Click", typeof(ICommand), typeof(SymbolTicker), new PropertyMetadata(null));
         RightClickProperty = DependencyProperty.Register("RightClick", typeof(ICommand), typeof(SymbolTicker), new PropertyMetadata(null));
         IconVisibilityProperty = DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(SymbolTicker), new PropertyMetadata(Visibility.Visible));
         DefaultStyleKeyProperty.OverrideMetadata(typeof(SymbolTicker), new FrameworkPropertyMetadata(typeof(SymbolTicker)));

      }

      #endregion

      #region Dependency Property Events

      /// <summary>
      /// Re-evaluates the visual state whenever BottomLeftText changes, including values that
      /// arrive through bindings.
      /// </summary>
      protected static void OnBottomLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ((SymbolTicker)d).RefreshPercentChanges();
      }

      #endregion

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();
         // Visual states exist only once the template is applied, so a BottomLeftText set earlier
         // is re-applied here.
         this.RefreshPercentChanges();
         this.SizeChanged += new SizeChangedEventHandler(OnSymbolTickerSizeChanged);

         // The "grid" and "SymbolActionMenuIcon" parts are optional; a missing or wrongly typed
         // part leaves its menu field null.
         Grid grid = this.GetTemplateChild("grid") as Grid;

         // Context Menu
         if (grid != null)
         {
            _gridContextMenu = RadContextMenu.GetContextMenu(grid);
         }

         ContentControl SymbolActionMenu = this.GetTemplateChild("SymbolActionMenuIcon") as ContentControl;
         if (SymbolActionMenu != null)
            _symbolActionContextMenu = RadContextMenu.GetContextMenu(SymbolActionMenu);

         _isLoaded = true;
      }

      #region Context Menu

      /// <summary>
      /// Moves the Opened and Closed handlers from the old menu to the new one; either argument may
      /// be null.
      /// </summary>
      protected void SetContextMenuCallbacks(ContextMenu oldMenu, ContextMenu newMenu)
      {
         if (contextMenuOpenedHandler == null)
         {
            contextMenuOpenedHandler = new RoutedEventHandler(contextMenuOpened);
         }

         if (contextMenuClosedHandler == null)
         {
            contextMenuClosedHandler = new RoutedEventHandler(contextMenuClosed);
         }

         if (oldMenu != null)
         {
            oldMenu.Opened -= contextMenuOpenedHandler;
            oldMenu.Closed -= contextMenuClosedHandler;
         }

         if (newMenu != null)
         {
            newMenu.Opened += contextMenuOpenedHandler;
            newMenu.Closed += contextMenuClosedHandler;
         }
      }

      /// <summary>
      /// Builds the event args without running any constructor, then sets only the routed event and
      /// the source (this control); other fields keep their default values. A null event is
      /// ignored.
      /// </summary>
      protected void RaiseContextMenuEvent(RoutedEvent contextMenuEvent)
      {
         if (contextMenuEvent == null)
         {
            return;
         }

         ContextMenuEventArgs args = (ContextMenuEventArgs)System.Runtime.Serialization.FormatterServices.GetSafeUninitializedObject(typeof(ContextMenuEventArgs));
         args.RoutedEvent = contextMenuEvent;
         args.Source = this;
         RaiseEvent(args);
      }

      /// <summary>
      /// Turns the menu's Opened event into a ContextMenuOpening routed event raised from this
      /// control.
      /// </summary>
      private void contextMenuOpened(object sender, RoutedEventArgs e)
      {
         RaiseContextMenuEvent(ContextMenuService.ContextMenuOpeningEvent);
      }

      /// <summary>
      /// Turns the menu's Closed event into a ContextMenuClosing routed event raised from this
      /// control.
      /// </summary>
      private void contextMenuClosed(object sender, RoutedEventArgs e)
      {
         RaiseContextMenuEvent(ContextMenuService.ContextMenuClosingEvent);
      }

      /// <summary>
      /// Hands this tile's DataContext to the view model so the shared menu acts on this tile's
      /// item.
      /// </summary>
      public void SetContextMenu()
      {
         _viewModel.SetContextMenu(this.DataContext);
      }

      protected override void OnMouseDown(MouseButtonEventArgs e)
      {
         // The shared context menu is pointed at this tile's DataContext on every button press
         // while the action menu is closed, before base handling runs.
         if (_viewModel != null && !IsActionMenuOpen)
            this.SetContextMenu();

         base.OnMouseDown(e);
      }
      
      /// <summary>
      /// Base handling runs first. The command runs with a null parameter only when
      /// CanExecute(null) is true, and the shared menu is then retargeted as in OnMouseDown.
      /// </summary>
      protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
      {
         base.OnMouseRightButtonUp(e);

         if (RightClick != null && RightClick.CanExecute(null))
            RightClick.Execute(null);

         if (_viewModel != null && !IsActionMenuOpen)
            SetContextMenu();
      }

      #endregion

      #region Helper Methods

      /// <summary>
      /// Only a successful parse changes state. For example, "-0.45" gives Loss, while "0" and
      /// "1.2" give Gain. Empty (the default) or non-numeric text leaves the current state
      /// unchanged.
      /// </summary>
      protected void RefreshPercentChanges()
      {
         float percent = 0.0f;
         if (float.TryParse(this.BottomLeftText, out percent))
         {
            if (percent < 0)
               VisualStateManager.GoToState(this, STATE_LOSS_NAME, true);
            else
               VisualStateManager.GoToState(this, STATE_GAIN_NAME, true);
         }
      }


      #endregion

      #region Clean Up

      public void CleanUp()
      {
         if (_isLoaded)
         {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in OnApplyTemplate.
            this.SizeChanged -= new SizeChangedEventHandler(OnSymbolTickerSizeChanged);

            // Clean Behaviors
            if (_gridContextMenu != null)
            {
               // Each attached behavior is detached, but the behaviors are left in the collection.
               BehaviorCollection behaviors = Interaction.GetBehaviors(_gridContextMenu);
               if (behaviors != null && behaviors.Count > 0)
               {
                  foreach (var behavior in behaviors)
                  {
                     behavior.Detach();
                  }
               }
            }
            
            if (_symbolActionContextMenu != null)
            {
               BehaviorCollection behaviors = Interaction.GetBehaviors(_symbolActionContextMenu);
               if (behaviors != null && behaviors.Count > 0)
               {
                  foreach (var behavior in behaviors)
                  {
                     behavior.Detach();
                  }
               }

            }
            // Clearing both commands and the flag makes any later CleanUp call do nothing.
            Click = null;
            RightClick = null;
            _isLoaded = false;
         }
      }
      #endregion

      #region Event Handlers

      /// <summary>
      /// MinWidth only ever grows. For example, a widening from 80 to 120 sets MinWidth to 120, so
      /// a later layout pass cannot shrink the tile below 120.
      /// </summary>
      private void OnSymbolTickerSizeChanged(object sender, SizeChangedEventArgs e)
      {
         if (e.NewSize.Width > e.PreviousSize.Width)
         {
            MinWidth = e.NewSize.Width;
         }
      }

      /// <summary>
      /// Unsubscribes first, so the view model no longer calls this tile, then releases menus and
      /// commands.
      /// </summary>
      private void OnMarketBarItemClear(object sender, EventArgs e)
      {
         _viewModel.MarketBarItemClear -= new EventHandler<EventArgs>(OnMarketBarItemClear);
         CleanUp();
      }

      #endregion

      #region Properties

      #region BottomLeftText
      /// <summary>
      /// Holds the percent-change text that decides the Gain or Loss state.
      /// </summary>
      public static readonly DependencyProperty BottomLeftTextProperty;

      [System.ComponentModel.Category("Ticker Properties")]
      public string BottomLeftText
      {
         get { return (string)GetValue(BottomLeftTextProperty); }
         set { SetValue(BottomLeftTextProperty, value); }
      }
      #endregion

      #region BottomRightText
      public static readonly DependencyProperty BottomRightTextProperty;

      [System.ComponentModel.Category("Ticker Properties")]
      [System.ComponentModel.Description("The Bottom Right Text.")]
      public string BottomRightText
      {
         get { return (string)GetValue(BottomRightTextProperty); }
         set { SetValue(BottomRightTextProperty, value); }
      }
      #endregion

      #region TopLeftText
      public static readonly DependencyProperty TopLeftTextProperty;

      [System.ComponentModel.Category("Ticker Properties")]
      public string TopLeftText
      {
         get { return (string)GetValue(TopLeftTextProperty); }
         set { SetValue(TopLeftTextProperty, value); }
      }
      #endregion

      #region TopRightText
      public static readonly DependencyProperty TopRightTextProperty;

      [System.ComponentModel.Category("Ticker Properties")]
      public string TopRightText
      {
         get { return (string)GetValue(TopRightTextProperty); }
         set { SetValue(TopRightTextProperty, value); }
      }
      #endregion

      #region IsActionMenuOpen
      /// <summary>
      /// IsActionMenuOpen Dependency Property
      /// </summary>
      public static readonly DependencyProperty IsActionMenuOpenProperty;

      /// <summary>
      /// Gets or sets the IsActionMenuOpen property.  This dependency property 
      /// indicates whether or not our action menu is open.
      /// </summary>
      [System.ComponentModel.Description("IsActionMenuOpen Property")]
      [System.ComponentModel.Category("SymbolTicker Properties")]
      public bool IsActionMenuOpen
      {
         // When true, mouse presses leave the shared context menu's target unchanged.
         get { return (bool)GetValue(IsActionMenuOpenProperty); }
         set { SetValue(IsActionMenuOpenProperty, value); }
      }
      #endregion

      #region Click
      /// <summary>
      /// Click Dependency Property
      /// </summary>
      public static readonly DependencyProperty ClickProperty;

      /// <summary>
      /// This class never executes Click itself and only clears it in CleanUp.
      /// </summary>
      public ICommand Click
      {
         get { return (ICommand)GetValue(ClickProperty); }
         set { SetValue(ClickProperty, value); }
      }
      #endregion

      #region RightClick
      /// <summary>
      /// RightClick Dependency Property
      /// </summary>
      public static readonly DependencyProperty RightClickProperty;

      /// <summary>
      /// Executed in OnMouseRightButtonUp with a null parameter, and cleared in CleanUp.
      /// </summary>
      public ICommand RightClick
      {
         get { return (ICommand)GetValue(RightClickProperty); }
         set { SetValue(RightClickProperty, value); }
      }
      #endregion

      #region IconVisibility
      public static readonly DependencyProperty IconVisibilityProperty;

      /// <summary>
      /// Defaults to Visible; no logic in this class reads or changes it.
      /// </summary>
      public Visibility IconVisibility
      {
         get { return (Visibility)GetValue(IconVisibilityProperty); }
         set { SetValue(IconVisibilityProperty, value); }
      }
      #endregion
      #endregion
   }

}
