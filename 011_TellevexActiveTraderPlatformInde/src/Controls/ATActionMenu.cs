/*
 * A content control that, when left-clicked, runs an optional opening command, optionally makes
 * its enclosing grid row the only selected row, and then pops up a context menu. On the first
 * click it builds a fresh RadContextMenu by copying chosen properties and items from the
 * ActionMenu template. It adds a corner-style chooser behavior and, if asked, an Opened trigger to
 * that menu, then expands it. Later clicks expand the same built menu again. OnApplyTemplate finds
 * the parent grid and row for selection, and unloading detaches the behaviors from the built menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

using MenuItem = System.Windows.Controls.MenuItem;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Animation;
using Tellevex.Kali.CommonUI.Util;
using System.Windows.Data;
using GalaSoft.MvvmLight.Command;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
  public class ATActionMenu : ContentControl {
    
    public ATActionMenu() {
      DefaultStyleKey = typeof(ATActionMenu);
      // Row selection is on unless turned off. This is a plain CLR property, so it can be set as a
      // value but not bound.
      RowSelectionEnabled = true;
    }

    /// <summary>
    /// The assigned menu is only a template and is never shown. It must be set before the first
    /// click, because that click reads its properties and its items.
    /// </summary>
    public static readonly DependencyProperty ActionMenuProperty =
      DependencyProperty.Register("ActionMenu", typeof(RadContextMenu), typeof(ATActionMenu),null);

    public RadContextMenu ActionMenu {
      get {
        return (RadContextMenu)GetValue(ActionMenuProperty);
      }
      set {
        SetValue(ActionMenuProperty, value);
      }
    }

    public bool RowSelectionEnabled { get; set; }

    public static readonly DependencyProperty OpeningCommandProperty =
      DependencyProperty.Register("OpeningCommand", typeof(ICommand), typeof(ATActionMenu), new PropertyMetadata(null));

    public ICommand OpeningCommand {
      get {
        return (ICommand)GetValue(OpeningCommandProperty);
      }
      set {
        SetValue(OpeningCommandProperty, value);
      }
    }

    public static readonly DependencyProperty OpeningCommandParameterProperty =
      DependencyProperty.Register("OpeningCommandParameter", typeof(object), typeof(ATActionMenu), new PropertyMetadata(null));

    public object OpeningCommandParameter {
      get {
        return GetValue(OpeningCommandParameterProperty);
      }
      set {
        SetValue(OpeningCommandParameterProperty, value);
      }
    }

    /// <summary>
    /// This is read only on the first click, when the menu is built. Changing it afterwards has no
    /// effect on the menu already built.
    /// </summary>
    public static readonly DependencyProperty AddOptionChainSelectedItemTriggerProperty =
     DependencyProperty.Register("AddOptionChainSelectedItemTrigger", typeof(bool), typeof(ATActionMenu), new PropertyMetadata(false));

    public bool AddOptionChainSelectedItemTrigger {
      get {
        return (bool)GetValue(AddOptionChainSelectedItemTriggerProperty);
      }
      set {
        SetValue(AddOptionChainSelectedItemTriggerProperty, value);
      }
    }

    /// <summary>
    /// Like the trigger flag, this counts only when the menu is first built. When true, the
    /// behavior also gets the no-icon border style.
    /// </summary>
    public static readonly DependencyProperty AddNoIconBorderStyleProperty =
     DependencyProperty.Register("AddNoIconBorderStyle", typeof(bool), typeof(ATActionMenu), new PropertyMetadata(false));

		public bool AddNoIconBorderStyle {
			get {
				return (bool)GetValue(AddNoIconBorderStyleProperty);
			}
			set {
				SetValue(AddNoIconBorderStyleProperty, value);
			}
		}
      

    public override void OnApplyTemplate() {
      base.OnApplyTemplate();

      // The handler removes itself when it runs, so each template application adds exactly one
      // subscription.
      Unloaded += new RoutedEventHandler(OnATActionMenuUnloaded);
      // Both lookups stay null when the control is not inside a RadGridView row, and then row
      // selection is skipped on click.
      _parentGrid = UIExtensions.FindParent<Telerik.Windows.Controls.RadGridView>(this);
      _parentRow = UIExtensions.FindParent<Telerik.Windows.Controls.GridView.GridViewRow>(this);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {

      // Marking the event handled first keeps the click from being processed by handlers further
      // up, such as the row's own selection logic.
      e.Handled = true;

      base.OnMouseLeftButtonDown(e);

      // The command runs on every click, before the menu opens, including clicks that reuse the
      // already built menu.
      if ((null != OpeningCommand)) {
        OpeningCommand.Execute(OpeningCommandParameter);
      }
      if (null != _parentRow && null != _parentGrid) {
        // Clearing the whole selection first leaves only this row selected, so the menu acts on
        // one row.
        if (RowSelectionEnabled) {
          _parentGrid.UnselectAll();
          _parentRow.IsSelected = true;
        }
      }

			// The menu is built only once per control instance. After that, each click just
			// expands it through its automation peer.
			if (_menuCreated) {
        var peer = new RadContextMenuAutomationPeer(_actionMenuDisplayed);
				peer.Expand();
        return;
      }

      // A new menu is built rather than showing the template itself. An element can have only one
      // logical parent, so the template's items must be cloned rather than reused.
      _actionMenuDisplayed = new RadContextMenu();
			// A null selector removes the open and close animations.
			AnimationManager.SetAnimationSelector(_actionMenuDisplayed, null);
			RadContextMenu.SetContextMenu(this, _actionMenuDisplayed);
      _actionMenuDisplayed.CopyValue(ActionMenu, RadContextMenu.PlacementProperty);
      _actionMenuDisplayed.CopyValue(ActionMenu, RadContextMenu.StaysOpenProperty);
      _actionMenuDisplayed.CopyValue(ActionMenu, StyleProperty);
      _actionMenuDisplayed.CopyValue(ActionMenu, RadContextMenu.VerticalOffsetProperty);
      _actionMenuDisplayed.CopyValue(ActionMenu, RadContextMenu.EventNameProperty);
			// Nested items are copied recursively through CopyRadMenuItem.
			if (ActionMenu.HasItems) {
				CopyMenuItems(_actionMenuDisplayed, ActionMenu.Items);			  
			}

      ActionMenuChooserBehavior behavior = new ActionMenuChooserBehavior();

      behavior.TopLeftStyle = Application.Current.Resources["RadActionMenuTopLeftStyle"] as Style;
      behavior.TopRightStyle = Application.Current.Resources["RadActionMenuTopRightStyle"] as Style;
      behavior.BottomLeftStyle = Application.Current.Resources["RadActionMenuBottomLeftStyle"] as Style;
      behavior.BottomRightStyle = Application.Current.Resources["RadActionMenuBottomRightStyle"] as Style;
      
  	  if (AddNoIconBorderStyle) {
    	 behavior.NoIconBorderStyle = Application.Current.Resources["RadActionMenuBottomNoIconBorderStyle"] as Style;
  	  }

      // The behavior gets all four corner styles. Top-left is the preferred opening direction.
      behavior.PreferredMenuDirection = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors.MenuDirection.PopsFromTopLeft; 
      
      var behaviors = Interaction.GetBehaviors(_actionMenuDisplayed);
      behaviors.Add(behavior);


			if (AddOptionChainSelectedItemTrigger) {
				// The binding has no source, so SelectItemCommand is resolved against the data
				// context seen by the trigger action. The Opened event args are passed to that
				// command.
				Binding cmdBinding = new Binding();
				cmdBinding.Path = new PropertyPath("SelectItemCommand");
				EventToCommand evtCmd = new EventToCommand();
        BindingOperations.SetBinding(evtCmd, EventToCommand.CommandProperty, cmdBinding);
      
				evtCmd.PassEventArgsToCommand = true;
				System.Windows.Interactivity.EventTrigger eventTrigger = new System.Windows.Interactivity.EventTrigger();
				eventTrigger.EventName = "Opened";
        eventTrigger.Actions.Add(evtCmd);
				var triggers = Interaction.GetTriggers(_actionMenuDisplayed);
				triggers.Add(eventTrigger);
			}
			// The flag is set before the menu expands, so any later click takes the reuse path
			// above.
			_menuCreated = true;
      var menuPeer = new RadContextMenuAutomationPeer(_actionMenuDisplayed);
			menuPeer.Expand();
    }

    void OnATActionMenuUnloaded(object sender, RoutedEventArgs e) {

      Unloaded -= new RoutedEventHandler(OnATActionMenuUnloaded);

      // Only behaviors are detached here. The built menu and the flag are kept, so a later click
      // still reuses the same menu.
      if (_menuCreated)
      {
          if (null != _actionMenuDisplayed)
          {
              var behaviors = Interaction.GetBehaviors(_actionMenuDisplayed);
              if (null != behaviors && behaviors.Count > 0)
              {
                  foreach (var b in behaviors)
                  {                      
                      b.Detach();
                  }
              }
          }
      }
    }

    /// <summary>
    /// Each top-level item is cast to RadMenuItem by the foreach, so any other item type throws.
    /// Nested items of other types are skipped instead.
    /// </summary>
    private static void CopyMenuItems(RadContextMenu menu, ItemCollection originalCollection){
		  foreach(RadMenuItem item in originalCollection) {
			  RadMenuItem newItem = CopyRadMenuItem(item);
        menu.Items.Add(newItem);
	}
    }

       private static void CopyNestedMenuItems(RadMenuItem menuItem, ItemCollection originalCollection){
		  foreach(object item in originalCollection) {
			  RadMenuItem radItem = item as RadMenuItem;
			  if(radItem != null) {
				  RadMenuItem newItem = CopyRadMenuItem(radItem);
				  menuItem.Items.Add(newItem);
			  }	
		  }
    }

		/// <summary>
		/// Only the listed properties are copied, so anything else on the source item, such as
		/// event handlers, is not carried over. For example, an item with two RadMenuItem children
		/// yields a new item with two cloned children, each copied by this same method.
		/// </summary>
		private static RadMenuItem CopyRadMenuItem(RadMenuItem menuItem){
		  RadMenuItem newItem = new RadMenuItem();

		  newItem.CopyValue(menuItem, HeaderedItemsControl.HeaderProperty);
			newItem.CopyValue(menuItem, RadMenuItem.StaysOpenOnClickProperty);
			newItem.CopyValue(menuItem, FrameworkElement.TagProperty);
			newItem.CopyValue(menuItem, RadMenuItem.CommandProperty);
			newItem.CopyValue(menuItem, RadMenuItem.CommandParameterProperty);
			newItem.CopyValue(menuItem, RadMenuItem.IsSeparatorProperty);
			newItem.CopyValue(menuItem, UIElement.VisibilityProperty);
			newItem.CopyValue(menuItem, HeaderedItemsControl.HeaderTemplateProperty);
			newItem.CopyValue(menuItem, ItemsControl.ItemsSourceProperty);
			newItem.CopyValue(menuItem, ItemsControl.ItemContainerStyleProperty);

			if (menuItem.HasItems) {
				CopyNestedMenuItems(newItem, menuItem.Items);
			}

			return newItem;
		}

    /// <summary>
    /// This is the menu actually shown. It is created on the first click and kept for the life of
    /// the control.
    /// </summary>
    private RadContextMenu _actionMenuDisplayed;
    private Boolean _menuCreated = false;
    private Telerik.Windows.Controls.RadGridView _parentGrid;
		private Telerik.Windows.Controls.GridView.GridViewRow _parentRow;
  }
}
